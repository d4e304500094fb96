using System;
using System.Drawing;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using NLog;
using Process = System.Diagnostics.Process;
using Priderix.Controls;

namespace Priderix.WebView
{
	/// <summary>
	/// Represents the main form for helper process.
	/// </summary>
	internal sealed class WebViewHelperForm : Form
	{
		/// <summary>
		/// Instance logger.
		/// </summary>
		private readonly static Logger _log = LogManager.GetLogger("Main");

		/// <summary>
		/// The service.
		/// </summary>
		private WebViewService _service;

		/// <summary>
		/// The WebView process arguments.
		/// </summary>
		private readonly WebViewProcessArgs _webViewProcessArgs;

		/// <summary>
		/// The parent process.
		/// </summary>
		private readonly Process _parentProcess;
		
		/// <summary>
		/// Initializes a new instance of the WebViewHelperForm class.
		/// </summary>
		/// <param name="webViewProcessArgs">The parsed command line arguments.</param>
		public WebViewHelperForm(WebViewProcessArgs webViewProcessArgs)
		{
			_webViewProcessArgs = webViewProcessArgs;
			_parentProcess = Process.GetProcessById(_webViewProcessArgs.ProcessId);
			// The handler is attached before raising is enabled so an exit right after enabling is
			// not missed. GetProcessById above throws if the parent is already gone.
			_parentProcess.Exited += OnParentProcessExited;
			_parentProcess.EnableRaisingEvents = true;

			var thread =
				new Thread(
					delegate()
					{
						try
						{
							_service = new WebViewService(_webViewProcessArgs.ChannelName, this);
							_service.Start();
						}
						catch (Exception exRun)
						{
							_log.FatalException("Failed to start service.", exRun);
						}
					});
			thread.Start();
			// Blocks until Start returns. A failure is only logged, so the form is still built,
			// with _service null or not opened.
			thread.Join();
		}

		/// <summary>
		/// Raises the System.Windows.Forms.Form.Closed event.
		/// </summary>
		/// <param name="e">A System.EventArgs that contains the event data.</param>
		protected override void OnClosed(EventArgs e)
		{
			// Stop errors are swallowed so base.OnClosed always runs.
			try
			{
				if (null != _service)
				{
					_service.Stop();
				}
			}
			catch (Exception)
			{
			}

			base.OnClosed(e);
		}

		/// <summary>
		/// Raises the Load event.
		/// </summary>
		/// <param name="e">An EventArgs that contains the event data.</param>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			WindowState = FormWindowState.Minimized;
			ShowInTaskbar = false;
			Visible = false;

			using (EventWaitHandle handle =
				Priderix.WebView.WebViewProcess.OpenReadyEvent(_webViewProcessArgs.ChannelName))
			{
				// Tells the parent the helper is up. This runs after the constructor has tried to
				// open the service endpoint.
				handle.Set();
			}
		}

		/// <summary>
		/// Handles ParentProcess.Exited event.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="e">The event data.</param>
		private void OnParentProcessExited(object sender, EventArgs e)
		{
			_log.Info("Parent process exited.");

			// Exited arrives on a thread-pool thread because no SynchronizingObject is set.
			Application.Exit();
		}

		private void InitializeComponent()
		{
			var resources = new System.ComponentModel.ComponentResourceManager(typeof(WebViewHelperForm));
			this.SuspendLayout();
			// 
			// WebViewHelperForm
			// 
			this.ClientSize = new Size(284, 261);
			this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
			this.Name = "WebViewHelperForm";
			this.ShowInTaskbar = false;
			this.WindowState = FormWindowState.Minimized;
			this.ResumeLayout(false);
		}
	}
}

using System;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using NLog;
using Xilium.CefGlue;
using WindowsPriderix;
using WindowsPriderix.Services;

namespace Priderix.WebView
{
	/// <summary>
	/// Contains static methods for helper.
	/// </summary>
	public static class WebViewProcess
	{
		/// <summary>
		/// Service base address.
		/// </summary>
		internal const string ServiceBaseAddress = "net.pipe://localhost/priderix/";

		/// <summary>
		/// Gets or sets the executable path.
		/// </summary>
		/// <value>The executable path.</value>
		public static string Path { get; set; }

		/// <summary>
		/// Gets or sets the profile path.
		/// </summary>
		public static string ProfilePath { get; set; }

		/// <summary>
		/// Gets or sets the proxy type.
		/// </summary>
		public static ProxyType ProxyType { get; set; }

		/// <summary>
		/// Gets or sets the proxy address to use when running in manual proxy mode.
		/// </summary>
		public static string ProxyAddress { get; set; }

		/// <summary>
		/// Gets or sets the proxy port to use when running in manual proxy mode.
		/// </summary>
		public static int ProxyPort { get; set; }

		/// <summary>
		/// Executable entry point.
		/// </summary>
		/// <param name="args">The command line arguments to be interpreted.</param>
		public static int Main(string[] args)
		{
			Logger log = null;
			try
			{
				// Load the CEF framework library 
				CefRuntime.Load();

				CefMainArgs cefMainArgs = new CefMainArgs(args);

				ProxyType proxyType = ProxyType.System;
				string proxyAddress = null;
				int proxyPort = 0;

				string proxySettingLogMessage;
				try
				{
					var proxyArgs = WebViewProcessArgs.Parse(args);
					proxyType = proxyArgs.ProxyType;
					proxyAddress = proxyArgs.ProxyAddress;
					proxyPort = proxyArgs.ProxyPort;
					proxySettingLogMessage = String.Format("Proxy set to {0} - {1}:{2}", proxyType, proxyAddress, proxyPort);
				}
				catch (Exception exception)
				{
					proxySettingLogMessage = String.Concat("Proxy error: ", exception);
				}

				CefApp cefApp = new PriderixCefApp(proxyType, proxyAddress, proxyPort);
				int result = CefRuntime.ExecuteProcess(cefMainArgs, cefApp);
				if (result != -1)
				{
					// The sub process is terminated when ExecuteProcess returns. //
					return result;
				}

				// This is the main browser process. //

				foreach (string arg in args)
				{
				  if (arg.StartsWith("--type=")) return -2;
				}

				var processArgs = WebViewProcessArgs.Parse(args);
				
				// Create profile directory
				string profileDirectory = System.IO.Path.Combine(
					Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), processArgs.ProfilePath);
				Directory.CreateDirectory(profileDirectory);

				// Setup logging
				LogHelper.Configure(System.IO.Path.Combine(profileDirectory, "helper.log"));

				log = LogManager.GetLogger("Main");
				log.Info("Priderix.Helper starting...");
				log.Info(proxySettingLogMessage);

				var cefSettings = new CefSettings
				{
					SingleProcess = false,
					MultiThreadedMessageLoop = false,
					#if !DEBUG
					LogFile = System.IO.Path.Combine(profileDirectory, "CEF.log"),
					LogSeverity = CefLogSeverity.Default,
					#endif
					CachePath = System.IO.Path.Combine(profileDirectory, "Cache"),
				};

				// Create IPC channel
				log.Trace("Establish IPC...");
				WebViewHandlerClient.Initialize(processArgs.ChannelName);
				WebViewHandlerClient.Current.Ping();

				CefRuntime.Initialize(cefMainArgs, cefSettings, cefApp);
				PriderixController.OpenMail = mailId => TryOpenMail(mailId, log);

				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);
				Application.Idle += (s, e) => { CefRuntime.DoMessageLoopWork(); };

				using (WebViewHelperForm form = new WebViewHelperForm(processArgs))
				{
					Application.Run(form);
				}

				log.Trace("Shutting down...");
				CefRuntime.Shutdown();

				return 0;
			}
			catch (Exception exception)
			{
				if (null != log) log.FatalException("Unknown error.", exception);
				return -1;
			}
		}

		/// <summary>
		/// Gets the handle name.
		/// </summary>
		/// <param name="name">The event name.</param>
		/// <returns>The full handle name.</returns>
		private static string GetReadyHandleName(string name)
		{
			return "Priderix" + name;
		}

		/// <summary>
		/// Creates ready event.
		/// </summary>
		/// <param name="name">The event name.</param>
		/// <returns>Created EventWaitHandle.</returns>
		internal static EventWaitHandle CreateReadyEvent(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException("name");
			}

			name = GetReadyHandleName(name);

			// Create a security object that grants modify access to the current user.
			var security = new EventWaitHandleSecurity();
			security.AddAccessRule(
				new EventWaitHandleAccessRule(
					WindowsIdentity.GetCurrent().User,
					EventWaitHandleRights.Modify,
					AccessControlType.Allow));

			bool createdNew;
			var handle = new EventWaitHandle(false, EventResetMode.ManualReset, name, out createdNew, security);
			if (!createdNew)
			{
				throw new InvalidOperationException("Handle already created.");
			}

			return handle;
		}

		/// <summary>
		/// Opens ready event.
		/// </summary>
		/// <param name="name">The event name.</param>
		/// <returns>Opened EventWaitHandle.</returns>
		internal static EventWaitHandle OpenReadyEvent(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException("name");
			}

			name = GetReadyHandleName(name);
			return EventWaitHandle.OpenExisting(name, EventWaitHandleRights.Modify);
		}

		/// <summary>
		/// Applies standard binding configuration.
		/// </summary>
		/// <param name="binding">The NetNamedPipeBinding to configure.</param>
		/// <returns>The configured NetNamedPipeBinding.</returns>
		internal static NetNamedPipeBinding ConfigureBinding(NetNamedPipeBinding binding)
		{
			binding.Security.Mode = NetNamedPipeSecurityMode.None;
			binding.TransactionFlow = false;
			binding.TransferMode = TransferMode.Buffered;
			return binding;
		}

		/// <summary>
		/// Outlook integration.
		/// </summary>
		/// <param name="outlookId">The mail identifier.</param>
		/// <param name="logger">The logger.</param>
		private static void TryOpenMail(string outlookId, Logger logger)
		{
			try
			{
				if (System.Diagnostics.Process.GetProcessesByName("outlook.exe").Length == 0 &&
										System.Diagnostics.Process.GetProcessesByName("outlook").Length == 0)
				{
					System.Diagnostics.Process.Start("outlook.exe");
				}
				ProcessConnectivity.Instance.Write(outlookId);
			}
			catch (Exception ex)
			{
				if (null != logger)
				{
					logger.ErrorException("Error while trying to go to outlook", ex);
				}
			}
		}
	}
}

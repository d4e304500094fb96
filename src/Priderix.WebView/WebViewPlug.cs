using System;
using NLog;
using System.Windows.Forms;
using Xilium.CefGlue;
using Xilium.CefGlue.WindowsForms;
using System.Runtime.InteropServices;
using Priderix.Controls;
using WindowsPriderix.Services;
using WindowsPriderix.Services.BrowserServices;

namespace Priderix.WebView
{
	/// <summary>
	/// Represents WebView Plug.
	/// </summary>
	public class WebViewPlug : WebViewBase
	{
		/// <summary>
		/// Instance logger.
		/// </summary>
		private static Logger _logger = LogManager.GetLogger("WebViewPlug");

		/// <summary>
		/// The socket identifier.
		/// </summary>
		private readonly Guid _socketId;

		/// <summary>
		/// The WebView.
		/// </summary>
		private WebControlEx _webView;

		/// <summary>
		/// Initializes a new instance of the WebViewPlug class.
		/// </summary>
		/// <param name="socketId">The socket identifier.</param>
		public WebViewPlug(Guid socketId)
		{
			_socketId = socketId;
			
			SetStyle(
					ControlStyles.ContainerControl
					| ControlStyles.Opaque
					| ControlStyles.ResizeRedraw
					| ControlStyles.FixedWidth
					| ControlStyles.FixedHeight
					| ControlStyles.StandardDoubleClick
					| ControlStyles.StandardClick
					| ControlStyles.UserMouse
					| ControlStyles.SupportsTransparentBackColor
					| ControlStyles.CacheText
					| ControlStyles.EnableNotifyMessage
					| ControlStyles.DoubleBuffer
					| ControlStyles.OptimizedDoubleBuffer
					| ControlStyles.UseTextForAccessibility,
					false);
			// AllPaintingInWmPaint makes the control ignore WM_ERASEBKGND and is meant to be
			// paired with UserPaint, as here.
			SetStyle(ControlStyles.UserPaint | ControlStyles.Selectable | ControlStyles.AllPaintingInWmPaint, true);

			// Selectable, but kept out of the tab order.
			TabStop = false;

			// Dock is None, so the web control is not stretched to the plug's bounds.
			_webView = new WebControlEx { Dock = DockStyle.None, HandledExternalLinks = new HardcodedExternalLinkHandlingConfiguration().GetHandledUrls()};
			// Subscribed before any handle exists, so events from browser creation onward are not
			// missed. Each handler forwards to WebViewHandlerClient.Current, keyed by SocketId.
			_webView.BrowserCreated += _webView_BrowserCreated;
			_webView.BrowserDomReady += _webView_BrowserDomReady;
			_webView.BrowserBeginNavigation += _webView_BrowserBeginNavigation;
			_webView.BrowserTitleReceived += _webView_BrowserTitleReceived;
			// The guard skips boxing the Guid and building the message when tracing is off.
			if (_logger.IsTraceEnabled) _logger.Trace("Created: SocketId={0}", socketId);

		}

		/// <summary>
		/// Gets the socket identifier.
		/// </summary>
		internal Guid SocketId { get { return _socketId; } }

		/// <summary>
		/// Gets the WebView.
		/// </summary>
		public WebControlEx WebView { get { return _webView; } }

		/// <summary>
		/// Gets the control to plug in remote control.
		/// </summary>
		public Control PluggedControl
		{
			get { return _webView; }
		}

		/// <summary>
		/// Raises the System.Windows.Forms.Control.HandleCreated event.
		/// </summary>
		/// <param name="e">A System.EventArgs that contains the event data.</param>
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);

			if (_logger.IsTraceEnabled) _logger.Trace("Handle created: SocketId={0}", _socketId);

			// The web control is created only once the plug has its own window handle.
			_webView.CreateControl();
		}

		/// <summary>
		/// Handles BrowserCreated event.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="e">The event data.</param>
		void _webView_BrowserCreated(object sender, EventArgs e)
		{
			// Passes the web control's native window handle out, tagged with SocketId so the
			// receiving side can find its socket.
			WebViewHandlerClient.Current.OnPlugCreated(SocketId, _webView.Handle);
		}

		/// <summary>
		/// Handles BrowserDomReady event.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="e">The event data.</param>
		void _webView_BrowserDomReady(object sender, EventArgs e)
		{
			// new Uri throws UriFormatException if Address is not an absolute URI.
			WebViewHandlerClient.Current.OnDomReady(SocketId, new Uri(_webView.Address));
		}

		/// <summary>
		/// Handles BrowserBeginNavigation event.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="e">The event data.</param>
		void _webView_BrowserBeginNavigation(object sender, BrowserBeginNavigationEventArgs e)
		{
			WebViewHandlerClient.Current.OnBeginNavigation(SocketId, e.Url.ToString(), e.FrameName);
		}

		/// <summary>
		/// Handles BrowserTitleReceived event.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="e">The event data.</param>
		void _webView_BrowserTitleReceived(object sender, BrowserTitleChangedEventArgs e)
		{
			WebViewHandlerClient.Current.OnTitleReceived(SocketId, e.Title);
		}
	}
}

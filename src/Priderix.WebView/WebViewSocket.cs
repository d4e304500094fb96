using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using NLog;
using Priderix.Controls;

namespace Priderix.WebView
{
	/// <summary>
	/// Represents WebView Socket: shows one view of the helper process inside the parent program.
	/// </summary>
	public class WebViewSocket : Control
	{
		/// <summary>
		/// Instance logger.
		/// </summary>
		private static Logger _logger = LogManager.GetLogger("WebViewSocket");

		/// <summary>
		/// How long the helper may take to get ready, in milliseconds.
		/// </summary>
		private const int ReadyTimeout = 30000;

		/// <summary>
		/// The synchronization root.
		/// </summary>
		private static readonly object SyncRoot = new object();

		/// <summary>
		/// True, once the helper has been started (or has failed to start).
		/// </summary>
		private static bool _helperStarted;

		/// <summary>
		/// The service handler that receives the helper's events.
		/// </summary>
		private static WebViewServiceHandler _handler;

		/// <summary>
		/// The helper's service, or null if the helper could not be started.
		/// </summary>
		private static IWebViewService _service;

		/// <summary>
		/// The socket identifier.
		/// </summary>
		private readonly Guid _socketId = Guid.NewGuid();

		/// <summary>
		/// The start URL.
		/// </summary>
		private readonly Uri _startUrl;

		/// <summary>
		/// The handle of the plugged control.
		/// </summary>
		private IntPtr _pluggedControlHandle;

		/// <summary>
		/// Initializes a new instance of the WebViewSocket class.
		/// </summary>
		/// <param name="startUrl">The start URL.</param>
		public WebViewSocket(Uri startUrl)
		{
			// The handler is registered in the constructor, before any handle exists, so the
			// handler knows this socket id before OnHandleCreated asks the helper for its view.
			_startUrl = startUrl;
			WebViewServiceHandler.Register(this);
			if (_logger.IsTraceEnabled) _logger.Trace("Created: SocketId={0}", _socketId);
		}

		/// <summary>
		/// Gets the socket identifier.
		/// </summary>
		internal Guid SocketId { get { return _socketId; } }

		/// <summary>
		/// Gets the source of the last loaded page.
		/// </summary>
		public Uri Source { get; private set; }

		/// <summary>
		/// Occurs when a page is loaded.
		/// </summary>
		public event EventHandler DomReady;

		/// <summary>
		/// Occurs before each navigation.
		/// </summary>
		public event EventHandler<BrowserBeginNavigationEventArgs> BeginNavigation;

		/// <summary>
		/// Occurs when the page's title is received.
		/// </summary>
		public event EventHandler<BrowserTitleChangedEventArgs> TitleReceived;

		/// <summary>
		/// Loads the specified URL.
		/// </summary>
		/// <param name="url">The URL to be loaded.</param>
		public void LoadURL(Uri url)
		{
			if (_logger.IsTraceEnabled) _logger.Trace("LoadURL: SocketId={0}, URL={1}", _socketId, url);
			Call(service => service.LoadURL(_socketId, url));
		}

		/// <summary>
		/// Goes back in the view's history.
		/// </summary>
		public void GoBack()
		{
			if (_logger.IsTraceEnabled) _logger.Trace("GoBack: SocketId={0}", _socketId);
			Call(service => service.GoBack(_socketId));
		}

		/// <summary>
		/// Goes forward in the view's history.
		/// </summary>
		public void GoForward()
		{
			if (_logger.IsTraceEnabled) _logger.Trace("GoForward: SocketId={0}", _socketId);
			Call(service => service.GoForward(_socketId));
		}

		/// <summary>
		/// Reloads the view.
		/// </summary>
		public void Reload()
		{
			if (_logger.IsTraceEnabled) _logger.Trace("Reload: SocketId={0}", _socketId);
			Call(service => service.Reload(_socketId));
		}

		/// <summary>
		/// Executes JavaScript in the view.
		/// </summary>
		/// <param name="js">The JavaScript to execute.</param>
		/// <param name="args">The arguments, if any.</param>
		public void ExecuteJS(string js, params object[] args)
		{
			if (_logger.IsTraceEnabled) _logger.Trace("ExecuteJS: SocketId={0}, JS={1}, args=[{2}]", _socketId, js, args != null ? string.Join(", ", args) : null);
			Call(service => service.ExecuteJS(_socketId, js, args));
		}

		/// <summary>
		/// Sets the zoom level of the view.
		/// </summary>
		/// <param name="zoomLevel">The zoom level.</param>
		public void SetZoomlevel(double zoomLevel)
		{
			if (_logger.IsTraceEnabled) _logger.Trace("SetZoomlevel: SocketId={0}, ZoomLevel={1}", _socketId, zoomLevel);
			Call(service => service.SetZoomlevel(_socketId, zoomLevel));
		}

		/// <summary>
		/// Embeds the plugged control.
		/// </summary>
		/// <param name="pluggedControlHandle">The window handle of the plugged control.</param>
		internal void OnPlugCreated(IntPtr pluggedControlHandle)
		{
			// Helper events arrive off the UI thread; window calls and event handlers must run on
			// the thread that owns the socket's handle.
			RunOnUIThread(delegate
				{
					_pluggedControlHandle = pluggedControlHandle;
					// Makes the helper process's window a child of this control, so it is drawn
					// and clipped inside the socket.
					SetParent(pluggedControlHandle, Handle);
					// Sized at once, because OnResize fits the plugged control only after the
					// handle has been stored.
					FitPluggedControl();
				});
		}

		/// <summary>
		/// Raises DomReady event.
		/// </summary>
		/// <param name="source">The source.</param>
		internal void OnDomReady(Uri source)
		{
			RunOnUIThread(delegate
				{
					Source = source;
					DomReady?.Invoke(this, EventArgs.Empty);
				});
		}

		/// <summary>
		/// Raises BeginNavigation event.
		/// </summary>
		/// <param name="url">The URL.</param>
		/// <param name="frameName">The frame name.</param>
		internal void OnBeginNavigation(string url, string frameName)
		{
			RunOnUIThread(() => BeginNavigation?.Invoke(this, new BrowserBeginNavigationEventArgs(url, frameName)));
		}

		/// <summary>
		/// Raises TitleReceived event.
		/// </summary>
		/// <param name="title">The title.</param>
		internal void OnTitleReceived(string title)
		{
			RunOnUIThread(() => TitleReceived?.Invoke(this, new BrowserTitleChangedEventArgs(title)));
		}

		/// <summary>
		/// Asks the helper for the view, once the handle exists.
		/// </summary>
		/// <param name="e">An EventArgs that contains the event data.</param>
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			Call(service => service.CreateWebView(_socketId, _startUrl));
		}

		/// <summary>
		/// Keeps the plugged control at the socket's size.
		/// </summary>
		/// <param name="e">An EventArgs that contains the event data.</param>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			// Before the plug arrives there is nothing to move; the size at that moment is applied
			// when the plug is created.
			if (_pluggedControlHandle != IntPtr.Zero) FitPluggedControl();
		}

		/// <summary>
		/// Passes focus to the view.
		/// </summary>
		/// <param name="e">An EventArgs that contains the event data.</param>
		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			// Each call is wrapped on its own, so if PostFocus fails it is logged and SetFocus is
			// still attempted.
			Call(service => service.PostFocus(_socketId, true));
			Call(service => service.SetFocus(_socketId));
		}

		/// <summary>
		/// Tells the view that focus is lost.
		/// </summary>
		/// <param name="e">An EventArgs that contains the event data.</param>
		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			Call(service => service.PostFocus(_socketId, false));
		}

		/// <summary>
		/// Calls the helper's service, if the helper runs.
		/// </summary>
		/// <param name="call">The call.</param>
		private static void Call(Action<IWebViewService> call)
		{
			// Every failure is logged and swallowed, so the public methods never throw because of
			// the helper. When the helper could not start, they do nothing.
			try
			{
				var service = GetService();
				if (service != null) call(service);
			}
			catch (Exception ex)
			{
				_logger.ErrorException("Call to WebView helper failed.", ex);
			}
		}

		/// <summary>
		/// Gets the helper's service; the first call starts the helper.
		/// </summary>
		/// <returns>The service, or null if the helper could not be started.</returns>
		private static IWebViewService GetService()
		{
			// Only one helper serves all sockets. StartHelper runs under the lock, so other
			// callers wait as long as it takes, up to ReadyTimeout (30 s) plus connecting.
			lock (SyncRoot)
			{
				if (!_helperStarted)
				{
					// Set before the attempt, so a failed start is never retried: _service stays
					// null, and every later Call is a no-op for the life of the process.
					_helperStarted = true;
					try
					{
						_service = StartHelper();
					}
					catch (Exception ex)
					{
						_logger.ErrorException("Failed to start WebView helper; the view stays empty.", ex);
					}
				}
				return _service;
			}
		}

		/// <summary>
		/// Starts the helper process and connects to its service.
		/// </summary>
		/// <returns>The service.</returns>
		private static IWebViewService StartHelper()
		{
			// A fresh name per start, as 32 hex digits with no hyphens. The handler, the ready
			// event and the service address all use it.
			string channelName = Guid.NewGuid().ToString("N");
			_handler = new WebViewServiceHandler(channelName);
			// The parent's handler is started before the helper is launched, so it is already
			// running when the helper first calls back.
			_handler.Start();

			// The event exists before Process.Start, so a signal from a helper that gets ready
			// quickly is not lost.
			using (EventWaitHandle ready = WebViewProcess.CreateReadyEvent(channelName))
			{
				var args = new WebViewProcessArgs
					{
						ProcessId = Process.GetCurrentProcess().Id,
						ChannelName = channelName,
						ProfilePath = WebViewProcess.ProfilePath,
						ProxyType = WebViewProcess.ProxyType,
						ProxyAddress = WebViewProcess.ProxyAddress,
						ProxyPort = WebViewProcess.ProxyPort
					};
				_logger.Info("Starting {0} {1}", WebViewProcess.Path, args);
				Process.Start(WebViewProcess.Path, args.ToString());
				// A timeout throws, and GetService catches it, leaving _service null.
				if (!ready.WaitOne(ReadyTimeout))
				{
					throw new TimeoutException("WebView helper is not ready.");
				}
			}

			// The helper's service must listen at the base address plus "s/" plus the channel
			// name, e.g. base + "s/" + "3f2a…".
			var channelFactory = new ChannelFactory<IWebViewService>(
				WebViewProcess.ConfigureBinding(new NetNamedPipeBinding()),
				new EndpointAddress(WebViewProcess.ServiceBaseAddress + "s/" + channelName));
			var service = channelFactory.CreateChannel();
			((IServiceChannel)service).Open();
			// A round trip here means a broken channel fails inside GetService, where it is logged
			// once, and not on the first real call.
			service.Ping();
			return service;
		}

		/// <summary>
		/// Runs the action on the socket's UI thread.
		/// </summary>
		/// <param name="action">The action.</param>
		private void RunOnUIThread(Action action)
		{
			// BeginInvoke returns before the action runs, and it throws if the socket has no
			// handle. Failures inside the action are logged and do not reach the message loop.
			BeginInvoke((Action)delegate
				{
					try
					{
						action();
					}
					catch (Exception ex)
					{
						_logger.ErrorException("WebView socket event failed.", ex);
					}
				});
		}

		/// <summary>
		/// Sizes the plugged control to the socket.
		/// </summary>
		private void FitPluggedControl()
		{
			// After SetParent the coordinates are relative to the socket's client area, so (0, 0,
			// Width, Height) fills the socket.
			MoveWindow(_pluggedControlHandle, 0, 0, Width, Height, true);
		}

		/// <summary>
		/// Changes the parent window of the specified child window.
		/// </summary>
		[DllImport("user32.dll", SetLastError = true)]
		private static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

		/// <summary>
		/// Changes the position and dimensions of the specified window.
		/// </summary>
		[DllImport("user32.dll", SetLastError = true)]
		private static extern bool MoveWindow(IntPtr hWnd, int x, int y, int width, int height, bool repaint);
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using NLog;

namespace Priderix.WebView
{
	/// <summary>
	/// Serves as WCF service object for IWebViewServiceHandler
	/// </summary>
	[ServiceBehavior(
			InstanceContextMode = InstanceContextMode.Single,
			UseSynchronizationContext = false)]
	internal sealed class WebViewServiceHandler : IWebViewServiceHandler
	{
		/// <summary>
		/// Instance logger.
		/// </summary>
		private static Logger _logger = LogManager.GetLogger("WebViewServiceHandler");

		/// <summary>
		/// Contains sockets and IDs.
		/// </summary>
		private static Dictionary<Guid, WebViewSocket> _sockets = new Dictionary<Guid, WebViewSocket>();

		/// <summary>
		/// The channel name.
		/// </summary>
		private readonly string _channelName;

		/// <summary>
		/// The WCF host.
		/// </summary>
		private readonly ServiceHost _host;

		/// <summary>
		/// Adds socket to the dictionary.
		/// </summary>
		/// <param name="socket">The socket.</param>
		internal static void Register(WebViewSocket socket)
		{
			// The registry is static and shared by all handler instances, and this class never
			// removes entries. Add throws on a duplicate socket id.
			_sockets.Add(socket.SocketId, socket);
		}

		/// <summary>
		/// Initializes a new instance of the WebViewServiceHandler class.
		/// </summary>
		/// <param name="channelName">Name of WCF channel.</param>
		public WebViewServiceHandler(string channelName)
		{
			_channelName = channelName;
			// One object serves every call. ConcurrencyMode is not set, so WCF's default Single
			// applies. Calls run on WCF threads, not the UI thread.
			_host = new ServiceHost(this);
		}

		/// <summary>
		/// Starts the service.
		/// </summary>
		public void Start()
		{
			NetNamedPipeBinding binding = new NetNamedPipeBinding();
			WebViewProcess.ConfigureBinding(binding);
			_host.AddServiceEndpoint(
				typeof(IWebViewServiceHandler),
				binding,
				new Uri(WebViewProcess.ServiceBaseAddress + "c/" + _channelName));
			_host.Open();
		}

		/// <summary>
		/// Stops the service.
		/// </summary>
		public void Stop()
		{
			if (null != _host)
			{
				_host.Abort();
				// Abort drops pending calls; Close then finds the host already closed.
				_host.Close();
			}
		}

		/// <summary>
		/// Pings the service.
		/// </summary>
		public void Ping()
		{ }

		/// <summary>
		/// Receives a plug's web control window handle; the log writes it in hexadecimal.
		/// </summary>
		public void OnPlugCreated(Guid socketId, IntPtr pluggedControlHandle)
		{
			if (_logger.IsTraceEnabled) _logger.Trace("OnPlugCreated: SocketId={0}, PluggedControlHandle={1:X}", socketId, pluggedControlHandle);

			WebViewSocket socket;
			// Calls for an id with no registered socket are dropped silently, as in the handlers
			// below.
			if (_sockets.TryGetValue(socketId, out socket))
			{
				socket.OnPlugCreated(pluggedControlHandle);
			}
		}

		/// <summary>
		/// Handles BrowserReady event.
		/// </summary>
		/// <param name="socketId">The socket identifier.</param>
		/// <param name="source">The source.</param>
		public void OnDomReady(Guid socketId, Uri source)
		{
			if (_logger.IsTraceEnabled) _logger.Trace("OnDomReady: SocketId={0}", socketId);

			WebViewSocket socket;
			if (_sockets.TryGetValue(socketId, out socket))
			{
				socket.OnDomReady(source);
			}
		}

		/// <summary>
		/// Handles BrowserBeginNavigation event.
		/// </summary>
		/// <param name="socketId">The socket identifier.</param>
		/// <param name="url">The URL.</param>
		/// <param name="frameName">The frame name.</param>
		public void OnBeginNavigation(Guid socketId, string url, string frameName)
		{
			if (_logger.IsTraceEnabled) _logger.Trace("OnBeginNavigation: SocketId={0}, URL={1}, frameName={2}", socketId, url, frameName);

			WebViewSocket socket;
			if (_sockets.TryGetValue(socketId, out socket))
			{
				socket.OnBeginNavigation(url, frameName);
			}
		}

		public void OnTitleReceived(Guid socketId, string title)
		{
			if (_logger.IsTraceEnabled) _logger.Trace("OnTitleReceived: SocketId={0}, Title={1}", socketId, title);

			WebViewSocket socket;
			if (_sockets.TryGetValue(socketId, out socket))
			{
				socket.OnTitleReceived(title);
			}
		}
	}
}

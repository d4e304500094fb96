using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using NLog;
using Xilium.CefGlue.WindowsForms;

namespace Priderix.WebView
{
	/// <summary>
	/// Serves as WCF service object for IWebViewService
	/// </summary>
	[ServiceBehavior(
			InstanceContextMode = InstanceContextMode.Single,
			ConcurrencyMode = ConcurrencyMode.Single,
			UseSynchronizationContext = false)]
	internal sealed class WebViewService : IWebViewService
	{
		/// <summary>
		/// Instance logger.
		/// </summary>
		private static Logger _logger = LogManager.GetLogger("WebViewService");

		/// <summary>
		/// The channel name.
		/// </summary>
		private readonly string _channelName;

		/// <summary>
		/// The helper form.
		/// </summary>
		private readonly WebViewHelperForm _helperForm;

		/// <summary>
		/// The WCF host.
		/// </summary>
		private readonly ServiceHost _host;

		/// <summary>
		/// Contains IDs and plugs.
		/// </summary>
		private Dictionary<Guid, WebViewPlug> _plugs = new Dictionary<Guid, WebViewPlug>();

		/// <summary>
		/// Initializes a new instance of the WebViewService class.
		/// </summary>
		/// <param name="channelName">Name of WCF channel.</param>
		/// <param name="helperForm">The helper form.</param>
		public WebViewService(string channelName, WebViewHelperForm helperForm)
		{
			// An empty name is rejected too, since it forms part of the endpoint address.
			if (string.IsNullOrEmpty(channelName))
			{
				throw new ArgumentNullException("channelName");
			}
			if (helperForm == null)
			{
				throw new ArgumentNullException("controller");
			}

			_channelName = channelName;
			_helperForm = helperForm;

			// One object serves every call (InstanceContextMode.Single), and only one call runs at
			// a time (ConcurrencyMode.Single). UseSynchronizationContext is false, so calls run on
			// WCF threads, not the UI thread.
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
				typeof(IWebViewService),
				binding,
				new Uri(WebViewProcess.ServiceBaseAddress + "s/" + _channelName));
			// Throws if the address is taken or the host cannot open. The helper form's start
			// thread catches and logs that.
			_host.Open();
		}

		/// <summary>
		/// Stops the service.
		/// </summary>
		public void Stop()
		{
			if (null != _host)
			{
				// Abort drops pending calls instead of waiting; Close then finds the host already
				// closed.
				_host.Abort();
				_host.Close();
			}
		}

		/// <summary>
		/// Register the specified plug.
		/// </summary>
		/// <param name="plug">The WebViewPlug to register.</param>
		private void Register(WebViewPlug plug)
		{
			// Dictionary.Add throws ArgumentException on a duplicate socket id.
			_plugs.Add(plug.SocketId, plug);
		}

		/// <summary>
		/// Pings the service.
		/// </summary>
		public void Ping()
		{ }

		/// <summary>
		/// Creates web view.
		/// </summary>
		/// <param name="socketId">The socket identifier.</param>
		/// <param name="url">The start URL.</param>
		public void CreateWebView(Guid socketId, Uri url)
		{
			if (_logger.IsTraceEnabled) _logger.Trace("CreateWebView: SocketId={0}, URL={1}", socketId, url);
		  // A null URL starts the view on about:blank.
		  if(url == null) url = new Uri("about:blank");

			// Plug creation runs on the CEF UI thread, and this call returns before it does. Calls
			// for the socket that arrive earlier find no plug.
			UITask.Run(
				delegate
				{
					if (_logger.IsTraceEnabled) _logger.Trace("Creating WebViewPlug: SocketId={0}", socketId);
					WebViewPlug plug = new WebViewPlug(socketId);
					// StartUrl and Parent are set before CreateControl so the browser starts at
					// that URL inside the hidden helper form.
					plug.WebView.StartUrl = url.ToString();
					Register(plug);
					plug.Parent = _helperForm;
					plug.CreateControl();
				});
		}

		/// <summary>
		/// Executes goBack for the specified WebControl.
		/// </summary>
		/// <param name="socketId">The socket identifier.</param>
		public void GoBack(Guid socketId)
		{
			if (_logger.IsTraceEnabled) _logger.Trace("GoBack: SocketId={0}", socketId);

			WebViewPlug plug;
			// Unknown ids are ignored without error; the same holds in every method below.
			if (_plugs.TryGetValue(socketId, out plug))
			{
				plug.WebView.GoBack();
			}
		}

		/// <summary>
		/// Executes goForward for the specified WebControl.
		/// </summary>
		/// <param name="socketId">The socket identifier.</param>
		public void GoForward(Guid socketId)
		{
			if (_logger.IsTraceEnabled) _logger.Trace("GoForward: SocketId={0}", socketId);

			WebViewPlug plug;
			if (_plugs.TryGetValue(socketId, out plug))
			{
				plug.WebView.GoForward();
			}
		}

		/// <summary>
		/// Reloads the specified WebControl.
		/// </summary>
		/// <param name="socketId">The socket identifier.</param>
		public void Reload(Guid socketId)
		{
			if (_logger.IsTraceEnabled) _logger.Trace("Reload: SocketId={0}", socketId);

			WebViewPlug plug;
			if (_plugs.TryGetValue(socketId, out plug))
			{
				plug.WebView.Reload();
			}
		}

		/// <summary>
		/// Executes JavaScript in the specified WebControl.
		/// </summary>
		/// <param name="socketId">The socket identifier.</param>
		/// <param name="js">The JavaScript to execute.</param>
		/// <param name="args">The arguments, if any.</param>
		public void ExecuteJS(Guid socketId, String js, params object[] args)
		{
			if (_logger.IsTraceEnabled) _logger.Trace("ExecuteJS: SocketId={0}, JS={1}, args=[{2}]", socketId, js, args != null ? string.Join(", ", args) : null);
		  

			WebViewPlug plug;
			if (_plugs.TryGetValue(socketId, out plug))
			{
				plug.WebView.ExecuteJs(js, args);
			}
		}

		/// <summary>
		/// Loads the specified URL.
		/// </summary>
		/// <param name="socketId">The socket identifier.</param>
		/// <param name="url">The URL to be loaded.</param>
		public void LoadURL(Guid socketId, Uri url)
		{
			if (_logger.IsTraceEnabled) _logger.Trace("LoadURL: SocketId={0}, URL={1}", socketId, url);
			WebViewPlug plug;
			if (_plugs.TryGetValue(socketId, out plug))
			{
				// Unlike CreateWebView, a null url is not replaced here; ToString on it throws.
				plug.WebView.LoadURL(url.ToString());
			}
		}

		/// <summary>
		/// Posts focus event.
		/// </summary>
		/// <param name="socketId">The socket identifier.</param>
		/// <param name="focus">True, if focus gained; false if lost.</param>
		public void PostFocus(Guid socketId, Boolean focus)
		{
			if (_logger.IsTraceEnabled) _logger.Trace("PostFocus: SocketId={0}, Focus={1}", socketId, focus);
			WebViewPlug plug;
			if (_plugs.TryGetValue(socketId, out plug))
			{
				plug.WebView.Browser.GetHost().SendFocusEvent(focus);
			}
		}

    public void SetZoomlevel(Guid socketId, double zoomLevel)
    {
      if (_logger.IsTraceEnabled) _logger.Trace("SetZoomLevel: SocketId={0}, ZoomLevel={1}", socketId, zoomLevel);
      WebViewPlug plug;
      if (_plugs.TryGetValue(socketId, out plug))
      {
        plug.WebView.SetZoomLevel(zoomLevel);
      }
    }

		/// <summary>
		/// Sets focus on browser view.
		/// </summary>
		/// <param name="socketId">The socket identifier.</param>
		public void SetFocus(Guid socketId)
		{
			if (_logger.IsTraceEnabled) _logger.Trace("SetFocus: SocketId={0}", socketId);
			WebViewPlug plug;
			if (_plugs.TryGetValue(socketId, out plug))
			{
				plug.WebView.SetFocus();
			}
		}
	}
}

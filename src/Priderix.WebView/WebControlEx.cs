using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Web.Script.Serialization;
using NLog;
using WindowsPriderix;
using Xilium.CefGlue;
using Xilium.CefGlue.WindowsForms;

namespace Priderix.Controls
{
	/// <summary>
	/// Represents the Priderix web view, built on the CEF browser control.
	/// </summary>
	public class WebControlEx : CefWebBrowser
	{
		/// <summary>
		/// Instance logger.
		/// </summary>
		private static Logger _logger = LogManager.GetLogger("WebControlEx");

		/// <summary>
		/// The scheme of links to Outlook mails.
		/// </summary>
		private const string OutlookScheme = "outlook:";

		/// <summary>
		/// Initializes a new instance of the WebControlEx class.
		/// </summary>
		public WebControlEx()
		{
			// Turns the CEF events into this control's own events, with the control as sender.
			TitleChanged += (sender, e) => BrowserTitleReceived?.Invoke(this, new BrowserTitleChangedEventArgs(e.Title));
			LoadEnd += (sender, e) =>
				{
					// Subframes also raise LoadEnd; only the main frame marks the page as ready.
					if (e.Frame.IsMain) BrowserDomReady?.Invoke(this, EventArgs.Empty);
				};
		}

		/// <summary>
		/// Occurs when the main frame is loaded.
		/// </summary>
		public event EventHandler BrowserDomReady;

		/// <summary>
		/// Occurs before each navigation.
		/// </summary>
		public event EventHandler<BrowserBeginNavigationEventArgs> BrowserBeginNavigation;

		/// <summary>
		/// Occurs when the page's title is received.
		/// </summary>
		public event EventHandler<BrowserTitleChangedEventArgs> BrowserTitleReceived;

		/// <summary>
		/// Gets or sets the beginnings of the URLs that open in the system's browser.
		/// </summary>
		public IEnumerable<string> HandledExternalLinks { get; set; }

		/// <summary>
		/// Gets the address of the main frame.
		/// </summary>
		public string Address
		{
			// Until the browser exists, the address is the pending start URL.
			get { return Browser != null ? Browser.GetMainFrame().Url : StartUrl; }
		}

		/// <summary>
		/// Loads the specified URL.
		/// </summary>
		/// <param name="url">The URL.</param>
		public void LoadURL(string url)
		{
			if (_logger.IsTraceEnabled) _logger.Trace("LoadURL: {0}", url);
			// Before the browser is created, the URL only becomes the start URL. If called twice,
			// only the last URL is loaded.
			if (Browser == null) StartUrl = url;
			else Browser.GetMainFrame().LoadUrl(url);
		}

		/// <summary>
		/// Goes back in the history.
		/// </summary>
		public void GoBack()
		{
			if (_logger.IsTraceEnabled) _logger.Trace("GoBack");
			// Navigation commands are dropped while the browser is not yet created.
			Browser?.GoBack();
		}

		/// <summary>
		/// Goes forward in the history.
		/// </summary>
		public void GoForward()
		{
			if (_logger.IsTraceEnabled) _logger.Trace("GoForward");
			Browser?.GoForward();
		}

		/// <summary>
		/// Reloads the page.
		/// </summary>
		public void Reload()
		{
			if (_logger.IsTraceEnabled) _logger.Trace("Reload");
			Browser?.Reload();
		}

		/// <summary>
		/// Executes JavaScript: the function js with the arguments, or the script js when there are none.
		/// </summary>
		/// <param name="js">The function or script.</param>
		/// <param name="args">The arguments, if any.</param>
		public void ExecuteJs(string js, params object[] args)
		{
			// A null or empty array runs js unchanged as a script.
			if (args != null && args.Length > 0)
			{
				var serializer = new JavaScriptSerializer();
				// Each argument is serialized as JSON, so strings are quoted and escaped. For
				// example, "show" with "a" and 2 gives show("a",2).
				js = js + "(" + string.Join(",", args.Select(serializer.Serialize)) + ")";
			}
			if (_logger.IsTraceEnabled) _logger.Trace("ExecuteJs: {0}", js);
			// Address is the script's URL for error reports and 0 its start line. The script is
			// dropped if no browser exists.
			Browser?.GetMainFrame().ExecuteJavaScript(js, Address, 0);
		}

		/// <summary>
		/// Sets the zoom level.
		/// </summary>
		/// <param name="zoomLevel">The zoom level.</param>
		public void SetZoomLevel(double zoomLevel)
		{
			if (_logger.IsTraceEnabled) _logger.Trace("SetZoomLevel: {0}", zoomLevel);
			Browser?.GetHost().SetZoomLevel(zoomLevel);
		}

		/// <summary>
		/// Gives the browser the focus.
		/// </summary>
		public void SetFocus()
		{
			if (_logger.IsTraceEnabled) _logger.Trace("SetFocus");
			Browser?.GetHost().SetFocus(true);
		}

		/// <summary>
		/// Creates the client that handles requests.
		/// </summary>
		/// <returns>The client.</returns>
		protected override CefWebClient CreateWebClient()
		{
			// The client supplies the request handler that routes every navigation to
			// OnBeforeBrowse.
			return new WebClient(this);
		}

		/// <summary>
		/// Handles a navigation before it starts: mail links and external links leave the view.
		/// </summary>
		/// <param name="url">The URL.</param>
		/// <param name="frameName">The frame name.</param>
		/// <returns>True, if the navigation is cancelled.</returns>
		private bool OnBeforeBrowse(string url, string frameName)
		{
			if (_logger.IsTraceEnabled) _logger.Trace("OnBeforeBrowse: URL={0}, frameName={1}", url, frameName);

			// Raised for every navigation, including those cancelled below.
			BrowserBeginNavigation?.Invoke(this, new BrowserBeginNavigationEventArgs(url, frameName));
			// Checked before the external links, so mail links never open in the system's browser.
			// For example, "outlook:abc" passes "abc" to OpenMail. The navigation is cancelled
			// even when no OpenMail action is set.
			if (url.StartsWith(OutlookScheme, StringComparison.OrdinalIgnoreCase))
			{
				PriderixController.OpenMail?.Invoke(url.Substring(OutlookScheme.Length));
				return true;
			}
			// A null list means no URL opens externally.
			if (HandledExternalLinks != null && HandledExternalLinks.Any(link => url.StartsWith(link, StringComparison.OrdinalIgnoreCase)))
			{
				try
				{
					// Hands the URL to the shell, which opens it in the system's default browser.
					Process.Start(url);
				}
				catch (Exception ex)
				{
					_logger.ErrorException("Failed to open " + url, ex);
				}
				// Cancelled even when the start failed, so these pages never load in the view.
				return true;
			}
			return false;
		}

		/// <summary>
		/// Represents the client of WebControlEx.
		/// </summary>
		private sealed class WebClient : CefWebClient
		{
			/// <summary>
			/// The request handler.
			/// </summary>
			private readonly RequestHandler _requestHandler;

			/// <summary>
			/// Initializes a new instance of the WebClient class.
			/// </summary>
			/// <param name="core">The control.</param>
			public WebClient(WebControlEx core) : base(core)
			{
				_requestHandler = new RequestHandler(core);
			}

			/// <summary>
			/// Gets the request handler.
			/// </summary>
			protected override CefRequestHandler GetRequestHandler()
			{
				return _requestHandler;
			}
		}

		/// <summary>
		/// Represents the request handler of WebControlEx.
		/// </summary>
		private sealed class RequestHandler : CefRequestHandler
		{
			/// <summary>
			/// The control.
			/// </summary>
			private readonly WebControlEx _core;

			/// <summary>
			/// Initializes a new instance of the RequestHandler class.
			/// </summary>
			/// <param name="core">The control.</param>
			public RequestHandler(WebControlEx core)
			{
				_core = core;
			}

			/// <summary>
			/// Handles a navigation before it starts.
			/// </summary>
			protected override bool OnBeforeBrowse(CefBrowser browser, CefFrame frame, CefRequest request, bool userGesture, bool isRedirect)
			{
				// Returning true cancels the navigation in CEF. The frame's name is passed so
				// subframe navigations can be told apart.
				return _core.OnBeforeBrowse(request.Url, frame.Name);
			}
		}
	}

	/// <summary>
	/// Holds the data of BrowserBeginNavigation event.
	/// </summary>
	public sealed class BrowserBeginNavigationEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the BrowserBeginNavigationEventArgs class.
		/// </summary>
		/// <param name="url">The URL.</param>
		/// <param name="frameName">The frame name.</param>
		public BrowserBeginNavigationEventArgs(string url, string frameName)
		{
			Url = url;
			FrameName = frameName;
		}

		/// <summary>
		/// Gets the URL.
		/// </summary>
		public string Url { get; }

		/// <summary>
		/// Gets the frame name.
		/// </summary>
		public string FrameName { get; }
	}

	/// <summary>
	/// Holds the data of BrowserTitleReceived event.
	/// </summary>
	public sealed class BrowserTitleChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the BrowserTitleChangedEventArgs class.
		/// </summary>
		/// <param name="title">The title.</param>
		public BrowserTitleChangedEventArgs(string title)
		{
			Title = title;
		}

		/// <summary>
		/// Gets the title.
		/// </summary>
		public string Title { get; }
	}
}

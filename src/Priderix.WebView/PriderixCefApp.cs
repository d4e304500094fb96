using WindowsPriderix.Services;
using Xilium.CefGlue;

namespace Priderix.WebView
{
	/// <summary>
	/// Represents the CEF application: applies the proxy settings to CEF's command line.
	/// </summary>
	internal sealed class PriderixCefApp : CefApp
	{
		/// <summary>
		/// The proxy type.
		/// </summary>
		private readonly ProxyType _proxyType;

		/// <summary>
		/// The manual proxy address.
		/// </summary>
		private readonly string _proxyAddress;

		/// <summary>
		/// The manual proxy port.
		/// </summary>
		private readonly int _proxyPort;

		/// <summary>
		/// Initializes a new instance of the PriderixCefApp class.
		/// </summary>
		/// <param name="proxyType">The proxy type.</param>
		/// <param name="proxyAddress">The proxy address, in manual proxy mode.</param>
		/// <param name="proxyPort">The proxy port, in manual proxy mode.</param>
		public PriderixCefApp(ProxyType proxyType, string proxyAddress, int proxyPort)
		{
			_proxyType = proxyType;
			_proxyAddress = proxyAddress;
			_proxyPort = proxyPort;
		}

		/// <summary>
		/// Puts the manual proxy on the command line; the system's settings are CEF's default.
		/// </summary>
		/// <param name="processType">The process type.</param>
		/// <param name="commandLine">The command line.</param>
		protected override void OnBeforeCommandLineProcessing(string processType, CefCommandLine commandLine)
		{
			// Only manual mode needs a switch. With System, CEF's default already follows the
			// system's settings.
			if (_proxyType == ProxyType.Manual)
			{
				// The value is address and port joined by a colon. For example, "host" and 8080
				// give "host:8080".
				commandLine.AppendSwitch("proxy-server", _proxyAddress + ":" + _proxyPort);
			}
		}
	}
}

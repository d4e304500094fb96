using System;
using System.ServiceModel;

namespace Priderix.WebView
{
	/// <summary>
	/// The parent's service: events of the helper's views.
	/// </summary>
	[ServiceContract]
	internal interface IWebViewServiceHandler
	{
		/// <summary>
		/// Pings the service.
		/// </summary>
		[OperationContract]
		void Ping();

		/// <summary>
		/// Handles PlugCreated event.
		/// </summary>
		[OperationContract]
		void OnPlugCreated(Guid socketId, IntPtr pluggedControlHandle);

		/// <summary>
		/// Handles BrowserReady event.
		/// </summary>
		[OperationContract]
		void OnDomReady(Guid socketId, Uri source);

		/// <summary>
		/// Handles BrowserBeginNavigation event.
		/// </summary>
		[OperationContract]
		void OnBeginNavigation(Guid socketId, string url, string frameName);

		/// <summary>
		/// Handles TitleReceived event.
		/// </summary>
		[OperationContract]
		void OnTitleReceived(Guid socketId, string title);
	}
}

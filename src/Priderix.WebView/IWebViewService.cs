using System;
using System.ServiceModel;

namespace Priderix.WebView
{
	/// <summary>
	/// The helper's service: commands for its views.
	/// </summary>
	[ServiceContract]
	internal interface IWebViewService
	{
		/// <summary>
		/// Pings the service.
		/// </summary>
		[OperationContract]
		void Ping();

		/// <summary>
		/// Creates web view.
		/// </summary>
		[OperationContract]
		void CreateWebView(Guid socketId, Uri url);

		/// <summary>
		/// Goes back in the view's history.
		/// </summary>
		[OperationContract]
		void GoBack(Guid socketId);

		/// <summary>
		/// Goes forward in the view's history.
		/// </summary>
		[OperationContract]
		void GoForward(Guid socketId);

		/// <summary>
		/// Reloads the view.
		/// </summary>
		[OperationContract]
		void Reload(Guid socketId);

		/// <summary>
		/// Executes JavaScript in the view.
		/// </summary>
		[OperationContract]
		void ExecuteJS(Guid socketId, String js, params object[] args);

		/// <summary>
		/// Loads the specified URL.
		/// </summary>
		[OperationContract]
		void LoadURL(Guid socketId, Uri url);

		/// <summary>
		/// Posts focus event.
		/// </summary>
		[OperationContract]
		void PostFocus(Guid socketId, Boolean focus);

		/// <summary>
		/// Sets the zoom level.
		/// </summary>
		[OperationContract]
		void SetZoomlevel(Guid socketId, double zoomLevel);

		/// <summary>
		/// Sets focus on browser view.
		/// </summary>
		[OperationContract]
		void SetFocus(Guid socketId);
	}
}

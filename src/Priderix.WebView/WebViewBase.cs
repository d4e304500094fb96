using System.Windows.Forms;

namespace Priderix.WebView
{
	/// <summary>
	/// Base class for WebView used in Priderix.WebView process. This class is replaceable in Priderix.WebView.dll.
	/// </summary>
	public abstract class WebViewBase : Control
	{
	}
}

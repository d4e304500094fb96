using System.Collections.Generic;

namespace WindowsPriderix.Services.BrowserServices
{
	/// <summary>
	/// Holds the product's pages that open in the system's browser rather than in the view.
	/// </summary>
	public class HardcodedExternalLinkHandlingConfiguration
	{
		/// <summary>
		/// Gets the beginnings of the URLs that open outside the view.
		/// </summary>
		/// <returns>The handled URLs.</returns>
		public IEnumerable<string> GetHandledUrls()
		{
			// Matching is by prefix, ignoring case, so both schemes are listed and any URL
			// beginning with either leaves the view.
			return new[] { "http://win.priderix.com", "https://win.priderix.com" };
		}
	}
}

using System;

namespace WindowsPriderix
{
	/// <summary>
	/// Holds the actions that the Priderix page triggers in the host program.
	/// </summary>
	public static class PriderixController
	{
		/// <summary>
		/// Gets or sets the action that opens the mail of the given identifier.
		/// </summary>
		public static Action<string> OpenMail { get; set; }
	}
}

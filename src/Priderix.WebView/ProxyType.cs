namespace WindowsPriderix.Services
{
	/// <summary>
	/// Specifies how the browser reaches the network.
	/// </summary>
	public enum ProxyType
	{
		/// <summary>
		/// The system's proxy settings.
		/// </summary>
		System = 0,

		/// <summary>
		/// The proxy address and port given by the user.
		/// </summary>
		Manual = 1
	}
}

using System;
using System.ServiceModel;

namespace Priderix.WebView
{
	/// <summary>
	/// Represents static client of IWebViewServiceHandler.
	/// </summary>
	internal static class WebViewHandlerClient
	{
		/// <summary>
		/// True, if class is initialized.
		/// </summary>
		private static bool _initialized;

		/// <summary>
		/// The channel name.
		/// </summary>
		private static string _channelName;

		/// <summary>
		/// The channel factory.
		/// </summary>
		private static ChannelFactory<IWebViewServiceHandler> _channelFactory;

		/// <summary>
		/// The current channel.
		/// </summary>
		private static IWebViewServiceHandler _channel;
		
		/// <summary>
		/// The synchronization root.
		/// </summary>
		private static object SyncRoot = new object();

		/// <summary>
		/// Initializes the WebViewServiceHandler class.
		/// </summary>
		/// <param name="channelName">Name of channel.</param>
		public static void Initialize(string channelName)
		{
			// Must be called before Current. Nothing is connected here; the factory is made on
			// first access.
			_channelName = channelName;
			_initialized = true;
		}

		/// <summary>
		/// Gets current channel.
		/// </summary>
		public static IWebViewServiceHandler Current
		{
			get
			{
				if (!_initialized)
				{
					throw new InvalidOperationException(
						"WebViewHandlerClient is not initialized.");
				}

				// Creating the factory and replacing the channel happen under one lock, so callers
				// never see half-made state.
				lock (SyncRoot)
				{
					if (_channelFactory == null)
					{
						var binding = new NetNamedPipeBinding();
						WebViewProcess.ConfigureBinding(binding);
						_channelFactory =
							new ChannelFactory<IWebViewServiceHandler>(
								binding,
								new EndpointAddress(
									WebViewProcess.ServiceBaseAddress + "c/" + _channelName));
					}

					// Every access pings an open channel first and replaces a dead one, so each
					// call through Current costs an extra round trip.
					_channel = CheckChannel(_channel);
					return _channel;
				}
			}
		}

		/// <summary>
		/// Gets current channel, and open it is if necessary.
		/// </summary>
		/// <param name="channel">The channel to check.</param>
		/// <returns>Open IWebViewServiceHandler.</returns>
		private static IWebViewServiceHandler CheckChannel(IWebViewServiceHandler channel)
		{
			if (channel == null)
			{
				return CreateChannel();
			}

			var ichannel = (IServiceChannel)channel;
			if (ichannel.State == CommunicationState.Opened)
			{
				try
				{
					channel.Ping();
					return channel;
				}
				catch (CommunicationException)
				{
					return CreateChannel();
				}
			}

			// A channel that is no longer open cannot be reused and is replaced.
			ichannel.Abort();
			ichannel.Close();

			return CreateChannel();
		}

		/// <summary>
		/// Creates and starts a new channel.
		/// </summary>
		private static IWebViewServiceHandler CreateChannel()
		{
			var channel = _channelFactory.CreateChannel();
			((IServiceChannel)channel).Open();
			// The ping makes a missing parent fail here rather than on the first real call.
			channel.Ping();

			return channel;
		}
	}
}

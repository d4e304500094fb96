using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using NLog;

namespace WindowsPriderix.Services
{
	/// <summary>
	/// Carries texts (mail identifiers) from other processes to the Outlook add-in over a local named pipe.
	/// </summary>
	public sealed class ProcessConnectivity
	{
		/// <summary>
		/// The pipe name.
		/// </summary>
		private const string PipeName = "Priderix.OutlookAddin";

		/// <summary>
		/// How long a writer waits for the reader, in milliseconds.
		/// </summary>
		private const int ConnectTimeout = 5000;

		/// <summary>
		/// Instance logger.
		/// </summary>
		private static Logger _logger = LogManager.GetLogger("ProcessConnectivity");

		/// <summary>
		/// The reading thread.
		/// </summary>
		private Thread _reader;

		/// <summary>
		/// Gets the instance.
		/// </summary>
		public static ProcessConnectivity Instance { get; } = new ProcessConnectivity();

		/// <summary>
		/// Occurs when a text is read.
		/// </summary>
		public event EventHandler<DataRecivedEventArgs> DataRecived;

		/// <summary>
		/// Sends the text to the reader.
		/// </summary>
		/// <param name="text">The text.</param>
		public void Write(string text)
		{
			if (_logger.IsTraceEnabled) _logger.Trace("Write: {0}", text);

			// "." limits the connection to the local machine.
			using (var pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.Out))
			{
				// Throws if no reader accepts within 5000 ms; the caller has to handle that.
				pipe.Connect(ConnectTimeout);
				// Disposing the writer flushes the text and closes the pipe, which is what ends
				// the reader's ReadToEnd. So one connection carries one text.
				using (var writer = new StreamWriter(pipe))
				{
					writer.Write(text);
				}
			}
		}

		/// <summary>
		/// Starts reading in the background, once.
		/// </summary>
		public void StartRead()
		{
			if (_logger.IsTraceEnabled) _logger.Trace("StartRead");
			// Later calls do nothing; one reading thread per instance.
			if (_reader != null) return;

			// A background thread, so the endless loop does not keep the process alive at exit.
			_reader = new Thread(Read) { IsBackground = true, Name = "ProcessConnectivity" };
			_reader.Start();
		}

		/// <summary>
		/// Reads one text a connection, until a pipe can no longer be made.
		/// </summary>
		private void Read()
		{
			try
			{
				while (true)
				{
					// A fresh server pipe for each connection, disposed after its text, so the
					// next writer can connect.
					using (var pipe = new NamedPipeServerStream(PipeName, PipeDirection.In))
					{
						try
						{
							pipe.WaitForConnection();
							string text;
							using (var reader = new StreamReader(pipe))
							{
								text = reader.ReadToEnd();
							}
							// Raised on the reading thread, not the UI thread.
							DataRecived?.Invoke(this, new DataRecivedEventArgs(text));
						}
						catch (Exception ex)
						{
							// A failed connection is logged and the loop goes on with a new pipe.
							_logger.ErrorException("Reading a text failed.", ex);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Only a failure outside a single connection ends the loop, such as not being able
				// to create the pipe.
				_logger.ErrorException("Reading stopped.", ex);
			}
		}

		/// <summary>
		/// Holds a text that was read.
		/// </summary>
		public sealed class DataRecivedEventArgs : EventArgs
		{
			/// <summary>
			/// Initializes a new instance of the DataRecivedEventArgs class.
			/// </summary>
			/// <param name="data">The text.</param>
			public DataRecivedEventArgs(string data)
			{
				Data = data;
			}

			/// <summary>
			/// Gets the text.
			/// </summary>
			public string Data { get; }
		}
	}
}

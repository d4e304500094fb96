/*
 * Sets up NLog so that every logger's Info and higher messages go, through an asynchronous queue,
 * to one UTF-8 file whose directory is created if missing.
 */
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using NLog.Targets.Wrappers;

namespace Priderix.WebView
{
	/// <summary>
	/// Helper class for initialization logging.
	/// </summary>
	public static class LogHelper
	{
		/// <summary>
		/// Configures logging.
		/// </summary>
		/// <param name="logFileName">Name of the log file.</param>
		public static void Configure(string logFileName)
		{
      var config = new LoggingConfiguration();
      var fileTarget = new FileTarget();
			config.AddTarget("file", fileTarget);
		  fileTarget.FileName = logFileName;
			fileTarget.Layout = "|${longdate}|${pad:padding=3:inner=${threadid}}|${pad:padding=-5:inner=${level:uppercase=true}}|${pad:padding=-14:inner=${logger}}|${message}${onexception:${newline}${exception:format=toString}}";
			fileTarget.KeepFileOpen = true;
			fileTarget.Encoding = System.Text.Encoding.UTF8;
			fileTarget.CreateDirs = true;

      // The queue holds up to 5000 entries; when it is full, Block makes the logging caller wait
      // rather than drop messages.
      var asyncTarget = new AsyncTargetWrapper(fileTarget, 5000, AsyncTargetWrapperOverflowAction.Block);
		  // Trace and Debug messages from all loggers are discarded.
		  var rule = new LoggingRule("*", LogLevel.Info, asyncTarget);
			config.LoggingRules.Add(rule);
			LogManager.Configuration = config;
		}
	}
}

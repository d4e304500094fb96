using System;
using System.IO;
using NLog;
using Priderix.WebView;
using WindowsPriderix.Services.Contracts;

namespace WindowsPriderix.Services
{
    public class LoggingService : ILoggingService
    {
        private readonly Logger _logger;

        public LoggingService(Type type)
        {
            if (LogManager.Configuration == null)
            {
                LogHelper.Configure(Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Priderix", type.Assembly.GetName().Name + ".log"));
            }
            _logger = LogManager.GetLogger(type.Name);
        }

        public void LogException(Exception exception, string message)
        {
            _logger.Error(exception, message);
        }

        public void Info(string message, params object[] args)
        {
            _logger.Info(message, args);
        }
    }
}

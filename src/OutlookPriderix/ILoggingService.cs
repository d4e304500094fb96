using System;

namespace WindowsPriderix.Services.Contracts
{
    public interface ILoggingService
    {
        void LogException(Exception exception, string message);

        void Info(string message, params object[] args);
    }
}

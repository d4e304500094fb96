/*
 * Static holder for the add-in's logger. Its static constructor also registers this assembly with
 * the error reporter and routes unhandled exceptions to NotifyException, and it runs once, on
 * first use of Helpers.
 */
using System;
using Priderix.WinForms;
using WindowsPriderix.Exceptions;
using WindowsPriderix.Services;
using WindowsPriderix.Services.Contracts;
using System.Reflection;

namespace OutlookPriderix
{
    internal static class Helpers
    {
        static Helpers()
        {
            // Logger is assigned before the exception handler is registered, because
            // NotifyException passes Logger along.
            Logger = new LoggingService(typeof (AddinModule));
            ErrorMessageReporter.RegistredSources.Add(new AssemblyReportSource(Assembly.GetExecutingAssembly()));
            UnhandledExceptionsReporter.AddIgnoredException(typeof(Exception), NotifyException);
            UnhandledExceptionsReporter.ExceptionHandlersRegistred = true;
        }

        /// <summary>
        /// Defers to the shared helper with this logger and hands its result back to the reporter.
        /// </summary>
        private static bool NotifyException(ExceptionDescription exd)
        {
            return HelperMethods.NotifyException(exd, Logger);
        }
        
        public static ILoggingService Logger { get; private set; }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using WindowsPriderix.Exceptions;
using WindowsPriderix.Services.Contracts;

namespace Priderix.WinForms
{
    /// <summary>
    /// Reports unhandled exceptions to the handlers added for their type, but only when the
    /// exception's stack passes through a registered assembly.
    /// </summary>
    public static class UnhandledExceptionsReporter
    {
        private static readonly List<KeyValuePair<Type, Func<ExceptionDescription, bool>>> _handlers = new List<KeyValuePair<Type, Func<ExceptionDescription, bool>>>();
        private static bool _registred;

        public static void AddIgnoredException(Type type, Func<ExceptionDescription, bool> handler)
        {
            _handlers.Add(new KeyValuePair<Type, Func<ExceptionDescription, bool>>(type, handler));
        }

        public static bool ExceptionHandlersRegistred
        {
            get { return _registred; }
            set
            {
                // Setting the same value again does nothing, so the events are never subscribed
                // twice and no exception is reported twice.
                if (value == _registred) return;
                _registred = value;
                if (value)
                {
                    AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
                    Application.ThreadException += OnThreadException;
                }
                else
                {
                    AppDomain.CurrentDomain.UnhandledException -= OnUnhandledException;
                    Application.ThreadException -= OnThreadException;
                }
            }
        }

        private static bool Report(Exception exception)
        {
            // With no registered sources, or none found in the stack, nothing is reported.
            if (!ErrorMessageReporter.RegistredSources.Any(source => source.IsSourceOf(exception))) return false;
            var description = new ExceptionDescription(exception);
            // Handlers match by type, derived types included. Any stops at the first handler that
            // returns true, so later ones are not called.
            return _handlers.Where(handler => handler.Key.IsInstanceOfType(exception)).Any(handler => handler.Value(description));
        }

        private static void OnThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Report(e.Exception);
        }

        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception; such objects are skipped.
            var exception = e.ExceptionObject as Exception;
            if (exception != null) Report(exception);
        }
    }

    public static class ErrorMessageReporter
    {
        public static readonly List<AssemblyReportSource> RegistredSources = new List<AssemblyReportSource>();
    }

    public class AssemblyReportSource
    {
        private readonly Assembly _assembly;

        public AssemblyReportSource(Assembly assembly)
        {
            _assembly = assembly;
        }

        public bool IsSourceOf(Exception exception)
        {
            var frames = new StackTrace(exception).GetFrames();
            // Frames whose method cannot be resolved are skipped rather than compared.
            return frames != null && frames.Any(frame => frame.GetMethod() != null && frame.GetMethod().DeclaringType.Assembly == _assembly);
        }
    }

    public static class HelperMethods
    {
        public static bool NotifyException(ExceptionDescription description, ILoggingService logger)
        {
            // Always returns true, so any handler added after this one for the same type is never
            // reached.
            logger.LogException(description.Exception, "Unhandled exception");
            return true;
        }
    }
}

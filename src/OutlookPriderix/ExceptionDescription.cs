using System;

namespace WindowsPriderix.Exceptions
{
    public class ExceptionDescription
    {
        public ExceptionDescription(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }
}

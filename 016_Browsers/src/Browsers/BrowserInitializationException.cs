/*
 * Exception that keeps its message in a private property only; the message is not passed to the
 * base Exception.
 */
using Dazzle;
using System;

namespace Browsers
{
    public class BrowserInitializationException : Exception
    {
        private string exceptionMsg { get; }

        public BrowserInitializationException(string msg)
        {
            exceptionMsg = msg;
        }
    }
}

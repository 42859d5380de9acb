/*
 * Event arguments carrying the failure message that onBrowserInitializationFailed handlers
 * receive.
 */
using System;

namespace Browsers
{
	public class InitializationError : EventArgs
    {
        public InitializationError(string msg)
        {
            ErrorString = msg;
        }
        public string ErrorString { get; set; }
    }
}

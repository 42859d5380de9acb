/*
 * COM-visible wrapper that forwards script calls, given by function name and arguments, to the
 * wrapped browser in either blocking or async form.
 */
using System.Windows.Controls;
using System.Windows;
using System.Runtime.InteropServices;

namespace Dazzle.Browsers
{
    [ComVisibleAttribute(true)]
    public class CallsToJavascript : ICallsToJavascript
    {
        private IGalretiaWebBrowser _browser;

        public CallsToJavascript(IGalretiaWebBrowser browser)
        {
            _browser = browser;
        }

        public void invokeScriptAsync(string name, params object[] args)
        {
            _browser.InvokeScriptAsync(name, args);
        }

        public void invokeScript(string name, params object[] args)
        { 
            _browser.InvokeScript(name, args);
        }
    }
}

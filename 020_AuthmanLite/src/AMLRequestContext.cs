/*
 * Holds one pending request and lets its caller wait for the reply. A blocking context gets only a
 * ManualResetEventSlim, and a non-blocking one gets only a TaskCompletionSource. GotResponse
 * releases whichever of the two exists, so Response must be set before it is called.
 */
using System.Threading;
using System.Threading.Tasks;

namespace AuthmanLite
{
    public class AMLRequestContext : IAMLRequestContext
    {
        public IAMLResponse Response { get; set; }
        public string Token { get; set; }
        public TaskCompletionSource<IAMLResponse> responseCompletion { get; private set; }
        private ManualResetEventSlim ev;

        public bool LoggedOnState { get; set; }

        public AMLRequestContext(bool blocking)
        {
            if (blocking)
            {
                ev = new ManualResetEventSlim();
            }
            
            else
            {
                responseCompletion = new TaskCompletionSource<IAMLResponse>();
            }
        }

        public void GotResponse()
        {
            ev?.Set();
            responseCompletion?.SetResult(Response);
        }

        public void WaitForResponse()
        {
            ev?.Wait();
        }

        /// <summary>
        /// Returns null for a blocking context, so only non-blocking contexts can be awaited
        /// through this method.
        /// </summary>
        public Task<IAMLResponse> WaitForResponseCompletion()
        {
            return responseCompletion?.Task;
        }
    }
}

using System.Threading.Tasks;

namespace AuthmanLite
{
    public interface IAMLRequestContext
    {
        IAMLResponse Response { get; set; }

        /// <summary>
        /// Completed when the matching reply arrives, so async waiters can resume.
        /// </summary>
        TaskCompletionSource<IAMLResponse> responseCompletion { get; }

        /// <summary> Gets or Sets a value indicating whether AML was in a logged on state while performing a particular operation. </summary>
        bool LoggedOnState { get; set; }

        /// <summary>
        /// Called once the reply for this context has been set.
        /// </summary>
        void GotResponse();

        void WaitForResponse();

        Task<IAMLResponse> WaitForResponseCompletion();
    }
}

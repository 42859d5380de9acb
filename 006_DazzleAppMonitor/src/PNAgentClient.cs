using Dazzle.BaseClassLibrary.Registry;
using Dazzle.Logger;
using Dazzle.Model;
using Dazzle.ResourceProvider;

namespace Dazzle.PNAgent
{
    /// <summary>
    /// A store on a legacy PNAgent site. The page's PNA requests are passed to it as they are.
    /// No PNAgent store type is built in this tree.
    /// </summary>
    public abstract class PNAgentClient : ProviderBase
    {
        protected PNAgentClient(IGlobalState mstate, IRegistryKey key, TraceModule tracer) : base(mstate, key, tracer)
        {
        }

        /// <summary>
        /// Sends a PNAgent request of the given type with the given POST body and returns the
        /// site's answer.
        /// </summary>
        public abstract string DoRequest(string requestType, string requestBody, bool allowAuthUI);
    }
}

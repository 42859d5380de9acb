using Dazzle.BaseClassLibrary.Registry;
using Dazzle.Logger;
using Dazzle.Model;
using Dazzle.ResourceProvider;

namespace Dazzle.PNAgent
{
    /// <summary>
    /// A store reached through the older agent protocol (its site answers agent requests for the
    /// page). No provider factory in this program makes one.
    /// </summary>
    public abstract class PNAgentClient : ProviderBase
    {
        protected PNAgentClient(IGlobalState mstate, IRegistryKey key, TraceModule tracer) : base(mstate, key, tracer)
        {
        }

        /// <summary>
        /// Sends one agent request of the type with the body; the site's answer.
        /// </summary>
        public abstract string DoRequest(string requestType, string requestBody, bool allowAuthUi);
    }
}

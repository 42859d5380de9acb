// Stand-in for the analytics service's event-hub sender. There is no event hub here: it keeps each
// store's event-hub endpoint and token as it is given them and sends nothing.
using System.Collections.Generic;

namespace Dazzle.BaseClassLibrary.Interop
{
    public interface IAnalyticsSrv
    {
        void UpdateToken(string serviceRecordId, string eventHubEndpoint, string eventHubToken);
    }

    public class AnalyticsSrv : IAnalyticsSrv
    {
        public readonly Dictionary<string, KeyValuePair<string, string>> Tokens = new Dictionary<string, KeyValuePair<string, string>>();

        public void UpdateToken(string serviceRecordId, string eventHubEndpoint, string eventHubToken)
        {
            Tokens[serviceRecordId] = new KeyValuePair<string, string>(eventHubEndpoint, eventHubToken);
        }
    }
}

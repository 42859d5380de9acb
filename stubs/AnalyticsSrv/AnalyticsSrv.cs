// Stand-in for the analytics service's event-hub sender. There is no event hub here: each store's
// event hub, as it is given its endpoint and token, and each event sent for the store are recorded
// in the store's file "<service record id>.events" under Obrotro/Analytics in the local application
// data ("hub <endpoint>", then "event <json>" per event; the token itself is not written). An event
// is sent only for a store whose hub is recorded; the answer says whether it was.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dazzle.BaseClassLibrary.Interop
{
    public interface IAnalyticsSrv
    {
        void UpdateToken(string serviceRecordId, string eventHubEndpoint, string eventHubToken);
    }

    public class AnalyticsSrv : IAnalyticsSrv
    {
        public readonly Dictionary<string, KeyValuePair<string, string>> Tokens = new Dictionary<string, KeyValuePair<string, string>>();

        public static string EventsFile(string serviceRecordId)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obrotro", "Analytics", serviceRecordId + ".events");
        }

        public void UpdateToken(string serviceRecordId, string eventHubEndpoint, string eventHubToken)
        {
            Tokens[serviceRecordId] = new KeyValuePair<string, string>(eventHubEndpoint, eventHubToken);
            Record(serviceRecordId, "hub " + eventHubEndpoint);
        }

        /// <summary>
        /// Sends an event (JSON) to the store's event hub; false when the store has none.
        /// </summary>
        public bool Send(string serviceRecordId, string analyticsEvent)
        {
            string file = EventsFile(serviceRecordId ?? "");
            if (!File.Exists(file) || !File.ReadLines(file).Any(l => l.StartsWith("hub ")))
                return false;
            Record(serviceRecordId, "event " + analyticsEvent);
            return true;
        }

        private static void Record(string serviceRecordId, string line)
        {
            string file = EventsFile(serviceRecordId ?? "");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.AppendAllText(file, line + Environment.NewLine);
        }
    }
}

/*
 * Keeps each provider's analytics token current. For each provider it loads the stored JSON
 * through ITokenProtector and checks whether that user's entry expires within a day. If it does,
 * it fetches a fresh XML ticket response from the provider and merges it into the stored JSON
 * under the user name. It then saves the result and passes the event hub endpoint and token to the
 * analytics service. It also deletes token files and logs session-termination events with store
 * properties.
 */
namespace Dazzle
{
    using Analytics;
    using Dazzle.BaseClassLibrary.Interop;
    using Dazzle.Logger;
    using Dazzle.Model;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;

    public class CASHelper : ICASHelper
    {
        /// <summary>
        /// Root element name of the ticket response, used both to read the status and to find the
        /// expiry inside each user's stored entry.
        /// </summary>
        public const string TicketResponse = "ticketresponse";
        /// <summary>
        /// Equals 86,400; a token with fewer seconds than this left is due for refresh.
        /// </summary>
        private const Int64 NUMBER_OF_SECONDS_IN_A_DAY = 24 * 3600;
        private readonly ITokenProtector tokenProtector;
        private readonly IAnalyticsSrv analyticsSrv_;

        public CASHelper(ITokenProtector tokenProtector, IAnalyticsSrv analyticsSrv)
        {
            this.tokenProtector = tokenProtector;
            this.analyticsSrv_ = analyticsSrv;
        }

        /// <summary>
        /// Stores the converted ticket under username, so one store holds several users: stored
        /// {alice:...} with username bob yields both keys, and a later call for alice replaces only
        /// hers. tokenInfo is non-null only on success, and that is the caller's signal to save.
        /// </summary>
        private string GetUpdatedJsonData(string storedJsonData, string xmlString, string username,  out TokenInfo tokenInfo)
        {
            try
            {
                XmlDocument ticketResponse = new XmlDocument();
                ticketResponse.LoadXml(xmlString);
                // An empty store starts a new object; otherwise other users' entries are carried
                // over.
                JObject retaineddata = storedJsonData == string.Empty ? new JObject() : JObject.Parse(storedJsonData);
                var JsonNodeFromTicketResponse = JObject.Parse(JsonConvert.SerializeXmlNode(ticketResponse));
                tokenInfo = null;
                // A non-success status returns the stored data unchanged and leaves tokenInfo
                // null, so the caller saves nothing.
                if (JsonNodeFromTicketResponse[TicketResponse]["@status"].ToString() != "success")
                {
                    return storedJsonData;
                }
                tokenInfo = JsonConvert.DeserializeObject<TokenInfo>(JsonNodeFromTicketResponse[TicketResponse].ToString());
                /*Hashmap with the username and the response that we get by Parsing xml input string */
                retaineddata[username] = JsonNodeFromTicketResponse;
                return retaineddata.ToString();
            }
            catch (Exception exp)
            {
                // Any parse or lookup failure returns an empty string with a null tokenInfo, which
                // the caller treats as no update.
                tokenInfo = null;
                Tracer.DServices.Trace("CAS - GetUpdatedJsonData : Exception with message {0}", exp.Message);
                return string.Empty;
            }
        }
        
        public void RefreshTokens(IList<IProvider> providersToRefresh)
        {
            // Providers are handled one at a time; only one whose stored data is empty or near
            // expiry is refreshed, and the rest are skipped.
            foreach (var p in providersToRefresh)
            {
                string tokenFromStore = tokenProtector.Retrieve(p.ConfigURL, p.ServiceRecordId);
                if (tokenFromStore == string.Empty || this.IsTokenAbsentorGoingToexpireInADay(tokenFromStore, p.UserName))
                {
                    var rawTokenData = p.GetAnalyticsServiceTokenInfo(false);
                    // An empty ticket response leaves nothing to merge, so the stored token stays
                    // as it is.
                    if (rawTokenData != string.Empty)
                    {
                        TokenInfo tokenInfo = null;
                        string jsonData = this.GetUpdatedJsonData(tokenFromStore, rawTokenData, p.UserName, out tokenInfo);
                        if (tokenInfo != null)
                        {
                            /* Save the retained data to token file */
                            tokenProtector.Save(p.ConfigURL, p.ServiceRecordId, jsonData);
                            // Runs after the save, so the analytics service and the token file
                            // hold the same ticket.
                            analyticsSrv_.UpdateToken(p.ServiceRecordId, tokenInfo.eventHubEndpoint, tokenInfo.eventHubToken);
                        }
                    }
                }
            }
        }

        public void DeleteToken(IList<IProvider> providers)
        {
            foreach (var p in providers)
            {
                // The single-provider overload catches its own errors, so one failed delete does
                // not stop the rest.
                DeleteToken(p);
            }
        }

        public void DeleteToken(IProvider provider)
        {
            try
            {
                // The path comes from the service record ID alone, so the config URL plays no part
                // in deletion.
                File.Delete(tokenProtector.GetFilePath(provider.ServiceRecordId));
            }
            catch (Exception ex)
            {
                Tracer.DServices.Trace("CASHelper Delete Exception : {0}", ex.Message);
            }  
        }

        /// <summary>
        /// Reads expiry as Unix seconds from the user's stored ticket: an expiry of now+3600 gives
        /// 3600 &lt; 86400, so the result is true. An unparsable expiry stays 0 and also gives
        /// true, and a missing key reaches the catch, which returns true.
        /// </summary>
        private bool IsTokenAbsentorGoingToexpireInADay(string jsonDataString, string username)
        {
            try
            {
                long currentTime = DateTimeOffset.Now.ToUnixTimeSeconds();
                long expiry = 0;
                long.TryParse(JObject.Parse(jsonDataString)[username][TicketResponse]["expiry"].ToString(), out expiry);
                return expiry - currentTime <  NUMBER_OF_SECONDS_IN_A_DAY;
            }
            catch (Exception)
            {
                /* Exception means that there is no 'username' in 'dataFromStore' hashmap */
                /* or  the 'ticketresponse' or 'expiry' entry was not found */
                return true;
            }
        }

        #region Report session cancellation

        public static void LogSessionCancellation(string serviceRecordId, string configURL, string userName)
        {
            CtxAnalytics analytics = CtxAnalytics.GetAnalytics();
            // Empty correlation ID and error code are passed, so the event carries at most the
            // store ID, URL and user name.
            AnalyticsProperty[] properties = GetAnalyticsProperties(serviceRecordId, configURL, userName, string.Empty, string.Empty);
            analytics.LogEventWithProperties(CtxAnalyticsConst.CATEGORY_SESSION, CtxAnalyticsConst.ACTION_TERMINATION, null, 0, properties, properties.Length, true);
        }

        /// <summary>
        /// Copies non-blank values into the array in dictionary order, then shrinks the array to
        /// the count kept: with an empty correlationId and errorCode, five slots become three.
        /// </summary>
        private static AnalyticsProperty[] GetAnalyticsProperties(string serviceRecordId, string configURL, string userName, string correlationId, string errorCode)
        {
            Dictionary<string, string> propertiesDictionary = new Dictionary<string, string>() {
                  { "store_id", serviceRecordId } ,
                      { "store_url", configURL },
                      { "store_username", userName },
                      { "correlationId", correlationId },
                      { "failureCode", errorCode }
            };

            int i = 0;
            AnalyticsProperty[] ctxProperties = new AnalyticsProperty[propertiesDictionary.Count];
            foreach (KeyValuePair<string, string> entry in propertiesDictionary)
            {
                if (!String.IsNullOrWhiteSpace(entry.Value))
                {
                    ctxProperties[i].propertyName = entry.Key;
                    ctxProperties[i].propertyValue = entry.Value;
                    i++;
                }
            }

            Array.Resize(ref ctxProperties, i);
            return ctxProperties;
        }
        #endregion
    }
}

/*
 * Manages a SignalR push-notification connection for a delivery-services provider and passes
 * incoming messages to a shared toast handler. CreatePushNotificationConnection first POSTs to the
 * hub URL plus "/events/negotiate", using customer, instance and user headers, through the
 * provider's token service to get a secondary token. It then connects with that token behind the
 * "ObrotroAuth " prefix. The toast handler is static, and the communication events are subscribed
 * only while it is still null, so only the first instance subscribes. CloseSignalRConnection
 * resets the public state and disconnects.
 */
using Dazzle.BaseClassLibrary.IWS;
using Dazzle.DeliveryServicesClient.DeliveryServices;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Logger;
using System;
using System.Threading.Tasks;

namespace Dazzle.DeliveryServicesClient
{
    public class PushNotificationHandler
    {
        private const string signalRConnectNegotiate = "/events/negotiate";
        private IDeliveryServicesProvider provider;
        public string ConnectionID { get; set; }
        public bool SignalRConnected = false;
        /// <summary>
        /// Static and shared by all instances. Being non-null also marks that the event
        /// subscriptions are already in place.
        /// </summary>
        public static PushNotificationController.IWSToastHandler PushNotificationandler { get; set; }

        public PushNotificationHandler( IDeliveryServicesProvider provider)
        {
            InitializeOtherComponents();
            this.provider = provider;
        }

        private void InitializeOtherComponents()
        {
            try
            {
                // Later instances skip this block, so incoming messages and close events are
                // delivered to the handlers of the first instance that got through here.
                if (PushNotificationandler == null)
                {
                    PushNotificationandler = PushNotificationController.IWSToastHandler.Instance;
                    GALRIZOPushNotificationCommunication.MessageReceived += SignalR_MessageReceived;
                    GALRIZOPushNotificationCommunication.SignalRConnectionclosed += GALRIZOPushNotificationCommunication_SignalRConnectionclosed;
                }
            }
            catch (Exception x)
            {
                // Errors are logged and swallowed. If the failure happens before the handler is
                // assigned, the next construction tries again.
                Tracer.DServices.Error(x, "Failed in PushNotification:");
            }
        }

        private void GALRIZOPushNotificationCommunication_SignalRConnectionclosed(object sender, EventArgs e)
        {
            Tracer.DServices.Trace("SignalR Connection Close completed.");
        }

        /// <summary>
        /// For an empty url, no request is sent and null is returned with secondaryToken left null.
        /// Otherwise secondaryToken is filled by reference from the token service.
        /// </summary>
        private DSWebResponse GetPushNotificationConnectionEndPoint(string url, string userId, out string secondaryToken)
        {
            Tracer.DServices.Trace("Inside GetPushNotificationConnectionEndPoint");
           secondaryToken = null;
            if (!string.IsNullOrEmpty(url))
            {
                url = url + signalRConnectNegotiate;
                var request = new DSWebRequest(new Uri(url));
                // The customer and instance ids come from the provider's properties. The user id
                // is the caller's argument.
                request.Headers.Add("Obrotro-CustomerId", provider.GetProperty(Config.propertyCustomerId));
                request.Headers.Add("Obrotro-InstanceId", provider.GetProperty(Config.propertyStoreGuid));
                request.Headers.Add("Obrotro-UserId", userId);
                request.Method = Dazzle.DeliveryServicesClient.DeliveryServices.HttpMethod.POST;
                return provider.GetServices<ITokenService>().SendReceiveWithToken(request, false, ref secondaryToken);
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Returns the connection id, or an empty string when the negotiate status is not OK, when
        /// connecting fails, or when any exception occurs. Failures are logged, not thrown.
        /// </summary>
        public async Task<string> CreatePushNotificationConnection(string userId, string SignalRHubConnectionEndPoint)
        {
            var connectionId =  string.Empty;
            try
            {
                string token = null;
                var response =  GetPushNotificationConnectionEndPoint(SignalRHubConnectionEndPoint, userId, out var secondaryToken);
                if (response.Status != System.Net.HttpStatusCode.OK)
                {
                    Tracer.DServices.Trace($"GetPushNotificationConnectionEndPoint status is {response.Status}");
                    return connectionId;
                }
                token = secondaryToken;
                // The connection expects the "ObrotroAuth " scheme prefix in front of the
                // secondary token.
                token = "ObrotroAuth " + token;
                connectionId = await CheckAndCreatePresistentConnection(SignalRHubConnectionEndPoint, token);
               
            }
            catch (Exception x)
            {
                Tracer.DServices.Trace("Exception occur while Getting PushNotification connection End Point  " + x.ToString());
            }
            return connectionId;
        }
        /// <summary>
        /// Any exception from ConnectAsync is logged and becomes an empty string, the same failure
        /// value the caller uses.
        /// </summary>
        private async Task<string> CheckAndCreatePresistentConnection(string url, string token)
        {
            try
            { 
                return await GALRIZOPushNotificationCommunication.ConnectAsync(url,token, provider.GetProperty(Config.propertyCustomerId), provider.GetProperty(Config.propertyStoreGuid));
            }
            catch (Exception x)
            {
                Tracer.DServices.Trace("Exception occur while createing the PushNotification connection " + x.ToString());
                return string.Empty;
            }
        }

        private void SignalR_MessageReceived(object sender, ListEventArgs e)
        {
            // NotificationReceived is async void, so this does not wait. The trace line runs once
            // the notification is dispatched, not once it has been shown.
            NotificationReceived(e.Data.ToString());
            Tracer.DServices.Trace("Push notification Message Received.");
        }

        /// <summary>
        /// Because the method is async void, an exception escaping it could not be observed by any
        /// caller. The catch keeps display failures to a log entry.
        /// </summary>
        private static async void NotificationReceived(string processMessage)
        {
            try
            {
              await PushNotificationandler.ShowNotification(processMessage);
            }
            catch (Exception x)
            {
                Tracer.DServices.Error(x, "Failed to show push notification:");
            }
        }

       /// <summary>
       /// The local state is cleared before the disconnect call.
       /// </summary>
       public void CloseSignalRConnection()
       {
            ConnectionID = string.Empty;
            SignalRConnected = false;
            GALRIZOPushNotificationCommunication.Disconnect();
        }
    }
}

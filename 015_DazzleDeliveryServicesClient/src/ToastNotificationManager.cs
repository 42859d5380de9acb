using Microsoft.Toolkit.Uwp.Notifications;
using PushNotificationController;

namespace Dazzle.DeliveryServicesClient
{
    /// <summary>
    /// Shows a store's inactivity warning (log-off coming) as a toast, once until the history is cleared.
    /// </summary>
    public class ToastNotificationManager
    {
        private readonly Provider provider;

        public ToastNotificationManager(Provider provider)
        {
            this.provider = provider;
        }

        public void ShowInactivityToastNotification()
        {
            string key = provider.GetStoreURL().Host + "/" + provider.FriendlyName;
            lock (InactivityToastHandler.Shown)
            {
                if (!InactivityToastHandler.Shown.Add(key))
                    return;
            }
            new ToastContentBuilder().AddText(provider.FriendlyName).Show();
        }
    }
}

// Stand-in for the push and inactivity toast handlers (Windows toasts): a pushed message
// ({"feedId":…,"actionUrl":…,"title":…,"body":…}) is shown through the toast stand-in, and a click on it
// is handed to IWSMessageHandlerBridge; the inactivity toasts shown are remembered per store until cleared.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Toolkit.Uwp.Notifications;
using Newtonsoft.Json.Linq;

namespace PushNotificationController
{
    public class PushNotificationArgs : EventArgs
    {
        public string FeedId { get; set; }
        public string ActionUrl { get; set; }
    }

    public class IWSToastHandler
    {
        public static IWSToastHandler Instance { get; } = new IWSToastHandler();

        public event EventHandler<PushNotificationArgs> IWSMessageHandlerBridge;

        public Task ShowNotification(string message)
        {
            JObject m = JObject.Parse(message);
            var args = new PushNotificationArgs { FeedId = (string)m["feedId"], ActionUrl = (string)m["actionUrl"] };
            new ToastContentBuilder().AddText((string)m["title"] ?? "").AddText((string)m["body"] ?? "")
                .AddButton(new ToastButton().SetContent("").AddArgument("feedId", args.FeedId ?? "")).Show();
            ToastNotificationManagerCompat.OnActivated += e => IWSMessageHandlerBridge?.Invoke(this, args);
            return Task.CompletedTask;
        }
    }

    public interface IInactivityToastHandler
    {
        void ClearInactivityToastHistory(string host, string storeName);
    }

    public class InactivityToastHandler : IInactivityToastHandler
    {
        public static InactivityToastHandler Instance { get; } = new InactivityToastHandler();

        /// <summary>
        /// Told the store host when the user answers an inactivity toast.
        /// </summary>
        public Action<string> OnInactivityHandler { get; set; }

        public static readonly HashSet<string> Shown = new HashSet<string>();

        public void ClearInactivityToastHistory(string host, string storeName)
        {
            lock (Shown)
                Shown.Remove(host + "/" + storeName);
        }
    }

    public static class GALRIZORegisterPushNotificationOnDazzleStartup
    {
        public static void Register()
        {
            ToastNotificationManagerCompat.OnActivated += e => { };
        }
    }
}

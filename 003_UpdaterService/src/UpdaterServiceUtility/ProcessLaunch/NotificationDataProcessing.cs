/*
 * Carries a notification through a process's command line as a single argument. The notification
 * is serialized to JSON, encoded as UTF-8 bytes and then as base64, so no spaces or quotes need
 * escaping. Decoding runs the same steps in reverse.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using UpdaterServiceUtility.Models;

namespace UpdaterServiceUtility.ProcessLaunch
{
    /// <summary>
    /// Packs notification data into one command-line argument (base64 of its JSON) and back.
    /// </summary>
    public static class NotificationDataProcessing
    {
        public static string EncodeNotificationData(string title, string message, string buttonText, ButtonAction buttonAction,
            bool isUpdateInstallInProgress, bool showKnowMoreButton, string knowMoreButtonText, ButtonAction knowMoreButtonAction)
        {
            // Only the know-more button's visibility comes from a parameter, inverted into
            // HideKnowMoreButton; HideOkOpencwaRebootButton keeps its default, false.
            var data = new NotificationData
            {
                Title = title,
                Message = message,
                ButtonText = buttonText,
                ButtonAction = buttonAction,
                KnowMoreButtonText = knowMoreButtonText,
                KnowMoreButtonAction = knowMoreButtonAction,
                IsUpdateInstallInProgress = isUpdateInstallInProgress,
                HideKnowMoreButton = !showKnowMoreButton
            };
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(data)));
        }

        /// <summary>
        /// Null when the argument is not encoded notification data.
        /// </summary>
        public static NotificationData DecodeNotificationData(string encodedData)
        {
            try
            {
                // Invalid base64 or invalid JSON throws and becomes null here, so every caller has
                // to check for null before using the result.
                return JsonConvert.DeserializeObject<NotificationData>(Encoding.UTF8.GetString(Convert.FromBase64String(encodedData)));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

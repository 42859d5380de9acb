/*
 * Builds Windows toast notifications from a NotificationData and handles the buttons the user
 * clicks on them. The constructor attaches one handler to
 * ToastNotificationManagerCompat.OnActivated. Each button built in ShowToastNotification carries
 * an "action" argument holding a ButtonAction name. The handler compares that text to decide
 * whether to launch the self-service app, restart the machine or open the plugin info executable.
 * While an update install is in progress, the toast shows only the title and a progress bar, so
 * there is nothing to click.
 */
using Microsoft.Toolkit.Uwp.Notifications;
using Newtonsoft.Json;
using UpdaterServiceUtility;
using UpdaterServiceUtility.Models;
using System;
using System.Diagnostics;
using System.IO;
using log4net;

namespace DradaDor
{

    /// <summary>
    /// This class is used to the send and display notifications.
    /// </summary>
    public class AutoUpdateNotification    {

        /// <summary>
        /// Used for application logging
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Constructor of the AutoUpdateNotification class.
        /// </summary>
        public AutoUpdateNotification()
        {
            //Register button handler event.
            RegisterEventHandler();
        }

        /// <summary>
        /// The method is used to register the method which will get called when toast notification button is clicked. 
        ///
        /// </summary>
        private void RegisterEventHandler()
        {
            // OnActivated is static, so every AutoUpdateNotification instance adds its own
            // handler, and all of them run on each click.
            try
            {
                // Toast button notification click evnet handler.
                ToastNotificationManagerCompat.OnActivated += toastArgs =>
                {
                    // Argument holds the key/value pairs that ShowToastNotification put on the
                    // button. An activation without an "action" key does nothing.
                    ToastArguments toastArguments = ToastArguments.Parse(toastArgs.Argument);


                    // Button click arguments.
                    if(toastArguments.Contains("action"))
                    {
                        // The button stored ButtonAction.ToString(), so each branch compares
                        // against an enum member name, ignoring case. Text that matches none of
                        // the three branches is ignored.
                        string action = toastArguments["action"];
                        // Paths are looked up through RegistryValues at click time rather than
                        // when the handler is registered.
                        RegistryValues registryValues = new();
                        
                        //OK button of Self-Service, will launch the self-service app with argument -showAppPicker
                        if (action.Equals(ButtonAction.OkSSP.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            // Checking that the file exists turns a missing install into a logged
                            // error instead of an exception inside the event handler.
                            string sspAppPath = Path.Combine(registryValues.GetIcaClientInstallationPath(), "SelfServicePlugin\\SelfService.exe");

                            if (File.Exists(sspAppPath))
                            {
                                // -showAppPicker is passed as the only command-line argument.
                                Process.Start(sspAppPath, "-showAppPicker");

                                Log.Debug($"SSP launched successfully from {sspAppPath} with arguments -showAppPicker.");
                            }
                            else
                            {
                                Log.Error($"SSP file path does not exist: {sspAppPath}.");
                            }
                        }
                        else if (action.Equals(ButtonAction.OkOpenGalrizoReboot.ToString(), StringComparison.OrdinalIgnoreCase))  //Reboot button handler.
                        {
                            // shutdown with /r /t 0 restarts the machine at once, with no
                            // countdown for the user to cancel.
                            Log.Debug("Rebooting now.");

                            // reboot machine.
                            Process.Start("shutdown", "/r /t 0");
                        }
                        else if (action.Equals(ButtonAction.KnowMorePluginInfo.ToString(), StringComparison.OrdinalIgnoreCase)) //KnowMore button handler.
                        {
                            // Both the executable and its working directory come from
                            // GetReceiverFolderPath, so the tool starts with that folder as its
                            // current directory.
                            string pluginInfoExePath = Path.Combine(registryValues.GetReceiverFolderPath(), "ObrotroWorkspacePluginInfo.exe");

                            if (File.Exists(pluginInfoExePath))
                            {
                                var process = new Process
                                {
                                    StartInfo =
                                    {
                                        FileName = pluginInfoExePath,
                                        WorkingDirectory = registryValues.GetReceiverFolderPath(),
                                    }
                                };

                                process.Start();

                                Log.Debug($"Plugin info exe launched successfully from {pluginInfoExePath}.");
                            }
                            else
                            {
                                Log.Error($"Plugin info exe file path does not exist: {pluginInfoExePath}.");
                            }
                        }

                        
                    }
                };
                
                Log.Debug("Toast notification button event handler wired up successfully.");

                // Make sure the notification is active state, so that we can capture the user interaction. 
                // Active state time is set to 2 seconds.
                System.Threading.Thread.Sleep(2000);
            }
            catch (Exception e)
            {
                // A failure is only logged and the constructor still returns. Toasts can then
                // still be shown, but their button clicks are not handled.
                Log.Error($"Register button event handler failed: {e}.");
            }
        }

        /// <summary>
        /// The method to display a toast notification.
        /// </summary>
        /// <param name="data">Notiication data.</param>
        public void ShowToastNotification(NotificationData data)
        {
            try
            {
                ToastContentBuilder toastContentBuilder = new();

                // The title is always the first text line. Message is added only when no install
                // is in progress.
                toastContentBuilder.AddText(data.Title);
                
                //If Auto Receiver Update install is triggered, show progressbar. 
                if(data.IsUpdateInstallInProgress)
                {
                    // The progress bar is indeterminate: the value is 0, isIndeterminate is true,
                    // and the title, value override and status strings are empty. No buttons are
                    // added in this branch.
                    toastContentBuilder.AddProgressBar(string.Empty, 0d, true, string.Empty, string.Empty);
                }
                else
                {
                    toastContentBuilder.AddText(data.Message);

                    // The primary button's action comes from data.ButtonAction, so the same button
                    // can carry OkSSP or OkOpenGalrizoReboot depending on the caller. Background
                    // activation routes the click to the OnActivated handler.
                    if (!data.HideOkOpencwaRebootButton)
                    {
                        toastContentBuilder.AddButton(new ToastButton()
                        .SetContent(data.ButtonText)
                        .AddArgument("action", data.ButtonAction.ToString())
                        .SetBackgroundActivation()
                        );
                    }
                    
                    // The second button follows the same pattern with KnowMoreButtonAction, so
                    // either button can be hidden on its own.
                    if(!data.HideKnowMoreButton)
                    {
                        toastContentBuilder.AddButton(new ToastButton()
                            .SetContent(data.KnowMoreButtonText)
                            .AddArgument("action", data.KnowMoreButtonAction.ToString())
                            .SetBackgroundActivation()
                            );
                    }
                }

                // Any failure while building or showing the toast is caught below and logged, so
                // it never reaches Main.
                toastContentBuilder.Show();

                Log.Debug("Notification shown successfully.");
            }
            catch (Exception e)
            {
                Log.Error($"Show toast notification failed: {e}.");
            }
        }
    }
}

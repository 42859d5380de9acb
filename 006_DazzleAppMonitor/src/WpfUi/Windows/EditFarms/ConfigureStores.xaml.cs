/*
 * Shows the configured stores in a modal WPF window and applies what the user does to them:
 * turning stores on or off, editing name, description and URL, adding a store and removing one.
 * The constructor fills AllStores through UpdateContents, which puts primary stores first, and
 * then selects the first entry. Turning stores on or off happens only in OK_Click. It first runs
 * DealWithDisabledStores, which may ask the user to confirm, and then picks a new current provider
 * if there is none or the current one was turned off. Remove_Click confirms the removal,
 * unsubscribes resources and clears stored configuration. It then removes the list entry in a
 * continuation that runs after the provider is deleted. The static ProviderUnderDeletion flag
 * keeps the Remove button off until that continuation finishes.
 */
using Dazzle.AppMonitor.Control;
using Dazzle.AppMonitor.Helper;
using Dazzle.AppMonitor.WpfUi.Windows.ResourceMessageBox;
using Dazzle.BrowserLauncher;
using Dazzle.CustomMessageBox;
using Dazzle.DeliveryServicesClient;
using Dazzle.Install;
using Dazzle.Logger;
using Dazzle.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dazzle.AppMonitor.WpfUi.Windows.EditFarms
{
    /// <summary>
    /// Interaction logic for ConfigureStores.xaml
    /// </summary>
    public partial class ConfigureStores : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Set to true during a Remove operation, as we lack another way
        /// of fully preventing a Remove operation on an unreachable provider.
        /// </summary>
        private static bool ProviderUnderDeletion = false;

        /// <summary>
        /// Dependency property behind AllowAddRemoveStores, false by default. The constructor sets
        /// it from Config.AllowAddStore. Because it is a dependency property, bindings see changes
        /// without going through PropertyChanged.
        /// </summary>
        public static readonly DependencyProperty AllowAddRemoveStoresProperty =
            DependencyProperty.Register(
                "AllowAddRemoveStores",
                typeof(bool),
                typeof(ConfigureStores),
                new UIPropertyMetadata(false)
            );
        
        /// <summary>
        /// Backs every app-config, registry and shared-config storage call in this window.
        /// SetConfigUtilsStub swaps it, so any swap must happen before Remove_Click,
        /// CleanStorageFromSharedConfig or Button_Click run.
        /// </summary>
        private IConfigUtilsStub _configUtilsStub = new ConfigUtilsStub();
        /// <summary>
        /// Backing list for AllStores. The remove continuation and Button_Click change this field
        /// directly, so those changes raise only the collection's own events, not PropertyChanged.
        /// </summary>
        private ObservableCollection<ConfigUiStore> _AllStores = new ObservableCollection<ConfigUiStore>();

        public void SetConfigUtilsStub(IConfigUtilsStub configUtilsStub)
        {
            _configUtilsStub = configUtilsStub;
        }

        /// <summary>
        /// Selects a row when it receives keyboard focus, so tabbing into the list also raises
        /// SelectionChanged and updates the Remove button. The sender must be a ListViewItem
        /// because of the cast.
        /// </summary>
        protected void SelectCurrentItem(object sender, KeyboardFocusChangedEventArgs e)
        {
            var item = (ListViewItem)sender;
            item.IsSelected = true;
        }

        /// <summary>
        /// Used only by Add_Click to start the add-account flow. It stays null until the end of the
        /// constructor.
        /// </summary>
        MainForm parent = null;
        /// <summary>
        /// Only used for store add/remove/update.
        /// </summary>
        public ConfigureStores(MainForm mainform)
        {
            // Set before InitializeComponent so that XAML bindings to AllStores and
            // AllowAddRemoveStores resolve against this window.
            this.DataContext = this;

            InitializeComponent();

            BrandingHelperUI.BrandingHelperUI.ApplyBranding(this, true, true);

            // Runs after InitializeComponent because named controls only exist after it. It must
            // run before SelectFirstItem, which does nothing while AllStores is empty.
            UpdateContents();

            _508ColorSetting();

            parent = mainform;

            // Any AllowAddStore value other than Never allows adding and removing stores.
            AllowAddRemoveStores = (Config.AllowAddStore != Dazzle.AllowAddStore.Never);

            SelectFirstItem();
        }

        //switch colors of the dialog elements according to 508
        public void _508ColorSetting()
        {
            // Copies the BottomButtons resource into this window's resources under the key
            // ButtomButton.
            this.Resources["ButtomButton"] = this.FindResource("BottomButtons");

            // High contrast is read from the WinForms SystemInformation class. In that mode the
            // list, buttons, borders and labels switch to the system window brushes so the dialog
            // follows the user's contrast theme.
            if (System.Windows.Forms.SystemInformation.HighContrast)
            {
                this.Resources["TextBlockStyle"] = this.FindResource("BlueDialogTitleTextBlockStyle_508");

                this.StoreList.Background = System.Windows.SystemColors.WindowBrush;
                this.StoreList.Foreground = System.Windows.SystemColors.WindowTextBrush;

                this.AddButton.Background = System.Windows.SystemColors.WindowBrush;
                this.RemoveButton.Background = System.Windows.SystemColors.WindowBrush;
                this.OkButton.Background = System.Windows.SystemColors.WindowBrush;

                this.StoreList.Background = System.Windows.SystemColors.WindowBrush;
                this.DialogBorder.Background = System.Windows.SystemColors.WindowBrush;

                this.Heading.Foreground = System.Windows.SystemColors.WindowTextBrush;
                this.BottomBorder.Background = System.Windows.SystemColors.WindowBrush;

                this.OkButton.Foreground = SystemColors.WindowTextBrush;

                this.AddLabel.Foreground = System.Windows.SystemColors.WindowTextBrush;
                this.RemoveLabel.Foreground = System.Windows.SystemColors.WindowTextBrush;
            }
            else
            {
                this.Resources["TextBlockStyle"] = this.FindResource("BlueDialogTitleTextBlockStyle");
            }
        }
        /// <summary>
        /// Static, so one value is shared by every instance of this window. It starts as false.
        /// </summary>
        internal static bool IsOpen { get; set; } = false;

        public bool AllowAddRemoveStores
        {
            get { return (bool)GetValue(AllowAddRemoveStoresProperty); }
            set { SetValue(AllowAddRemoveStoresProperty, value); }
        }
                        
        /// <summary>
        /// The setter raises PropertyChanged so the list rebinds when UpdateContents swaps in a
        /// whole new collection. Adding or removing items inside a collection is reported by
        /// ObservableCollection itself.
        /// </summary>
        public ObservableCollection<ConfigUiStore> AllStores
        {
            get { return this._AllStores; }
            set
            {
                this._AllStores = value;
                // Call OnPropertyChanged whenever the property is updated
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("AllStores"));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Set by DealWithDisabledStores in two cases: the current provider was turned off, or
            // a store was turned on while no current provider existed. Either case triggers the
            // promotion loop below.
            bool bCurrentProviderDisabled = false;

            // Stay open if the user cancelled disabling a store.
            if (DealWithDisabledStores(ref bCurrentProviderDisabled)) return;

            // With no current provider, count the enabled stores. Only when exactly one is enabled
            // and its StoreType is one of the two listed does it become current. For example, if
            // three stores are listed and one AuthmanControlled store is enabled, ChangeProvider
            // gets that provider; if two are enabled, nothing happens here.
            int enabledProviderCount = 0;
            ConfigUiStore enabled = null;
            if (Controller.State.CurrentProvider == null)
            {
                foreach (var store in AllStores)
                {
                    if (store.Enabled)
                    {
                        enabledProviderCount += 1;
                        enabled = store;
                    }
                }

                if (enabledProviderCount == 1 && ((enabled != null && (enabled.SourceProvider.StoreType == StoreType.StoreControlledByAuthmanAndDdcs
                    || enabled.SourceProvider.StoreType == StoreType.AuthmanControlled))))
                {
                    Controller.ChangeProvider(enabled.SourceProvider);
                }
            }

            // Promotion goes through every enabled store in list order, so ChangeProvider may be
            // called several times, once per enabled store. It is not called just for the first
            // one.
            if (bCurrentProviderDisabled || (Controller.State.CurrentProvider != null && !Controller.State.CurrentProvider.Enabled))
            {
                // promote another store to current provider.
                foreach (var store in AllStores)
                {
                    if (store.Enabled)
                    {
                        // When the controller already holds providers, the controller's own
                        // provider object with the same ID is passed, matched case-insensitively.
                        // Otherwise the store's SourceProvider is used, with IsMandatory cleared
                        // first.
                        if (Controller.State.Providers != null && Controller.State.Providers.Count > 0)
                        {
                            foreach (var _p in Controller.State.Providers)
                            {
                                if (string.Equals(store.SourceProvider.ID, _p.ID, StringComparison.OrdinalIgnoreCase))
                                {
                                    Controller.ChangeProvider(_p);
                                }
                            }
                        }
                        else
                        {
                            var _p = store.SourceProvider;
                            _p.Settings.IsMandatory = false;
                            Controller.ChangeProvider(_p);
                        }
                    }
                }
            }

            // The window closes whether or not a provider changed. The only way to stay open is a
            // cancel inside DealWithDisabledStores.
            Close();
        }

        private void UninstallResourcesFromRemovedStore(ConfigUiStore store)
        {
            // The trace block is named DealWithRemovedStores. ToList captures the lazily filtered
            // resources before unsubscribing starts changing their state.
            using (Tracer.Misc.Block("DealWithRemovedStores"))
            {
                var resources = GetSubscribedResources(store).ToList();

                foreach (var resource in resources)
                {
                    // Clears the user override on each resource's provider and then starts a
                    // background local unsubscribe. Remove_Click calls this before the provider
                    // itself is deleted.
                    resource.Provider.EnabledUserOverride = false;

                    SubscriptionsController.UnsubscribeLocallyInBackground(resource);
                }
            }
        }

        /// <summary>
        /// Enables and disables resources from any change store
        /// that has it's enabled setting changed.
        /// </summary>
        /// <returns>True if the user cancelled disabling a store.</returns>
        private bool DealWithDisabledStores(ref bool bCurrentProviderDisabled)
        {
            // Only stores whose Enabled value in the UI differs from their SourceProvider.Enabled
            // are processed; stores without a SourceProvider are skipped. The method returns at
            // the first cancelled disable, so stores earlier in the list have already been changed
            // and later ones are left as they are.
            using (Tracer.UI.Block("DealWithDisabledStores"))
            {
                foreach (ConfigUiStore store in AllStores)
                {
                    if (store.SourceProvider != null && store.Enabled != store.SourceProvider.Enabled)
                    {
                        // Taken before any state changes, so the same resource list drives both
                        // the dialog and the flag updates.
                        var associatedResources = GetSubscribedResources(store).ToList();

                        // Store subscriptions are changing
                        Action onStoreLogon = () => { Receiver.EnableAccount(store.SourceProvider.ServiceRecordId, true); };

                        if (store.Enabled)
                        {
                            // Turning a store on while no current provider exists tells OK_Click
                            // to promote an enabled store.
                            if (Controller.State.CurrentProvider == null)
                                bCurrentProviderDisabled = true;

                            // Enable farm
                            if (string.IsNullOrWhiteSpace(store.ServiceRecordID))
                            {
                                // If the store has no service record ID yet, a forced full refresh
                                // runs for this provider with the EnableStore intent. Its logon
                                // callback enables the account through
                                // SourceProvider.ServiceRecordId. Otherwise the account is enabled
                                // directly by ServiceRecordID.
                                Controller.Refresh(RefreshMode.ForceAll, CredUIMode.DoThrowExceptions, onStoreLogon, UserIntent.EnableStore, store.SourceProvider);
                            }
                            else
                            {
                                Receiver.EnableAccount(store.ServiceRecordID, true);
                            }

                            store.SourceProvider.EnabledUserOverride = true;

                            // Update the flag so that the subscription controller knows to subscribe them
                            foreach (Resource resource in associatedResources)
                            {
                                // Clearing the Disabled flag and turning file type associations
                                // back on lets the subscription controller subscribe these
                                // resources again.
                                ResourceSubscriptionStateUtils.ClearFlag(resource, SubscriptionState.Disabled);

                                InstallAPI.EnableFTA(resource);
                            }
                        }
                        else
                        {
                            // Disable farm
                            bool bDisableCanceled = false;
                            // Compares the current provider's ID with store.Id using ==, an exact,
                            // case-sensitive match. OK_Click matches IDs without regard to case.
                            bool bCurrentProvder = Controller.State.CurrentProvider != null
                                && Controller.State.CurrentProvider.ID == store.Id;

                            // shows new custom message box with toggle button 
                            // if associatedResources > Zero
                            if (associatedResources.Count > 0)
                            {
                                // The confirmation dialog appears only when the store has
                                // subscribed resources. A store with none is turned off without
                                // asking.
                                ResourceMessageBox.ResourceMessageBox _resourceBox
                                    = ResourceMessageBox.ResourceMessageBox.MakeRemovedDueToDisabledProvider(
                                                        this,
                                                        associatedResources,
                                                        store.StoreName,
                                                        bCurrentProvder);

                                _resourceBox.ShowDialog();
                                // Get dialog result
                                bool? result = _resourceBox.DialogResult;
                                // Any result other than true, including null when the window is
                                // simply closed, counts as a cancel.
                                if (!(result == true))
                                    bDisableCanceled = true;
                            }

                            if (!bDisableCanceled)
                            {
                                if (bCurrentProvder)
                                {
                                    // When the current provider is being turned off, the browser
                                    // is closed and the flag makes OK_Click promote another
                                    // enabled store.
                                    CtxBrowserHelper.ExitBrowser();

                                    bCurrentProviderDisabled = true;
                                }

                                foreach (var resource in associatedResources)
                                {
                                    // Each resource is marked Disabled, its file type associations
                                    // are turned off and it is unsubscribed in the background.
                                    // After that the account is turned off by ServiceRecordID and
                                    // the user override is cleared.
                                    ResourceSubscriptionStateUtils.SetFlag(resource, SubscriptionState.Disabled);

                                    InstallAPI.DisableFTA(resource);
                                    SubscriptionsController.UnsubscribeLocallyInBackground(resource);
                                }
                                Receiver.EnableAccount(store.ServiceRecordID, false);

                                store.SourceProvider.EnabledUserOverride = false;
                            }
                            else
                            {
                                // On cancel, the UI entry gets the provider's EnabledByAdmin and
                                // EnabledUserOverride values back, so the checkbox shows the old
                                // state. Returning true keeps the dialog open.
                                store.EnabledByAdmin = store.SourceProvider.EnabledByAdmin;
                                store.EnabledUserOverride = store.SourceProvider.EnabledUserOverride;

                                return true;
                            }
                        }
                    }
                }

                // Every changed store was applied without a cancel.
                return false;
            }
        }

        private void Cancel_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            // Closing here discards enable/disable toggles, because only OK_Click applies them.
            // Edits from Button_Click and removals from Remove_Click are already saved by the time
            // this runs.
            Close(); //close the dialog
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            // A running browser must be closed before adding. Any answer other than OK stops the
            // add and only writes a trace line.
            if (CtxBrowserHelper.IsBrowserRunning())
            {
                // Browser runnning, warn user and ask for close.
                if (MessageBoxProvider.Show(this,
                                    ConfigureStoresRes.Resource.BrowserCloseOnAddWarningTitle,
                                    ConfigureStoresRes.Resource.BrowserCloseWarningMessage,
                                    MessageBoxButton.OKCancel,
                                    MessageBoxImage.Warning) != MessageBoxResult.OK)
                {
                    Tracer.Misc.Trace("User prevented store add operation due to open browser windows.");
                    return;
                }

                // OK, close auth browser.
                CtxBrowserHelper.ExitBrowser();
            }

            // Hands off to the parent's add-account flow with the HideCheckbox argument. When
            // Config.ConfigAccountFromSelfService is set, this window then closes.
            parent.StartAddAccountFlow("HideCheckbox", MainForm.UserRequestedWindow.Store, false);
            if (Config.ConfigAccountFromSelfService)
                Close();
        }

        // Determine if the name that was entered is already in use
        private bool IsStoreNamePresent(IEquatable<string> storeName)
        {
            // The match uses storeName.Equals, so how names compare depends on the
            // IEquatable<string> passed in. A plain string compares ordinally and
            // case-sensitively.
            return AllStores.Any(f => storeName.Equals(f.StoreName));
        }

        private void Remove_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Get the selected store
            var store = CurrentStore;

            // Nothing to remove when no row is selected or the selected row is not a
            // ConfigUiStore.
            if (store == null)
                return;

            if (ConfirmRemoveStore(store))
            {
                // The flag is static, so it also covers other instances of this window. Together
                // with the disabled button it blocks a second removal until the continuation
                // clears it.
                ProviderUnderDeletion = true;
                RemoveButton.IsEnabled = !ProviderUnderDeletion;

                // Removing the primary store sends an account change notification before any
                // resources are unsubscribed.
                if (store.IsPrimary)
                {
                    SSOController.SendAccountChangeNotification();
                    Tracer.Misc.Trace("AccountChangeNotification called from Remove_Click button.");
                }

                UninstallResourcesFromRemovedStore(store);

                // Close the browser if the current provider is being removed.
                if (Controller.State.CurrentProvider != null && Controller.State.CurrentProvider.ID == store.Id)
                {
                    CtxBrowserHelper.ExitBrowser();
                }

                // Verify if current app config store is being removed
                var uriHost = new Uri(store.ConfigUrl);
                string storeConfigUrl = string.Format("{0}://{1}:{2}", uriHost.Scheme, uriHost.Host, uriHost.Port);
                // If this store is the active app-config store, app filtering is turned off and
                // the local app protection policies are cleared.
                if (_configUtilsStub.IsActiveAppConfigStore(storeConfigUrl))
                {
                    // Remove Application Protection configuration
                    SSPUtility.AppProtectionHelper.ConfigureAppFiltering(SSPUtility.AppProtectionHelper.EntryProtectAction.Disable);
                    SSPUtility.AppProtectionHelper.ClearLocalAppProtectionPolicies();
                }

                // Clear all associated data.
                CleanStorageFromSharedConfig(store);

                //last remove the store from the list.
                Action deleteStoreProviderContinuation = () => // to be invoked after the provider has been deleted
                {
                    // The list, selection and button are updated through the WPF dispatcher,
                    // because WPF controls may only be changed on their dispatcher thread.
                    Controller.SafeWpfDispatcherInvoke(() =>
                    {
                        // Remove the store entry and select a different one if this store was selected
                        SelectPreviousItem();
                        // SelectPreviousItem runs before Remove, while the store is still in the
                        // list. Its index is computed against the list as it was: with index 3
                        // selected, index 2 is selected next.
                        AllStores.Remove(store);

                            // Mark all Stores controlled as Free (non-MS)
                            if (store.IsPrimary && !Config.ConfiguredByMerchandisingServer)
                        {
                            // After the primary store is removed, and only when not configured by
                            // the merchandising server, stores marked True or MS
                            // (case-insensitive) are reset to False.
                            // PreventCurrentStoreFromBeingDeleted then stops protecting them.
                            foreach (var s in _AllStores)
                                {
                                    if (s.SourceProvider != null &&
                                        (string.Compare(s.SourceProvider.ConfiguredByAdministator, "True", true) == 0 ||
                                        string.Compare(s.SourceProvider.ConfiguredByAdministator, "MS", true) == 0))
                                {
                                    s.SourceProvider.ConfiguredByAdministator = "False";
                                }
                            }
                        }

                        // Reset current provider if deleted
                        // and choose alternate current provider if any is present.
                        Controller.SetCurrentProvider(false);

                        // Removing the primary store reloads and re-sorts the whole list from the
                        // controller.
                        if (store.IsPrimary)
                            UpdateContents();

                            ProviderUnderDeletion = false;
                            // Applies the same rule as StoreList_SelectionChanged, except that it
                            // tests for a non-empty list instead of a selected index.
                            RemoveButton.IsEnabled = (StoreList.Items.Count > 0 && !PreventCurrentStoreFromBeingDeleted && !ProviderUnderDeletion);
                    });
                };

                // A store without a SourceProvider has nothing to delete, so the continuation runs
                // at once.
                if (store.SourceProvider != null)
                {
                    // The continuation is passed to DeleteProvider and runs after the provider is
                    // deleted.
                    Controller.DeleteProvider(store.SourceProvider, deleteStoreProviderContinuation);
                }
                else
                {
                    deleteStoreProviderContinuation();
                }
            }
        }

        /// <summary>
        /// Deletes this store's entry from shared configuration storage. Cloud stores are found by
        /// their normalized URL. Other stores are found by the FTU URL held in the registry under
        /// their service record ID, or failing that by the default logon point. Any exception is
        /// only logged, so removing the store continues.
        /// </summary>
        private void CleanStorageFromSharedConfig(ConfigUiStore store)
        {
            try
            {
                Tracer.Misc.Trace("Clean storage from SharedConfig.");
                if (store.IsCloudAccount)
                {
                    var uriHost = new Uri(store.ConfigUrl);
                    string storeConfigUrl = string.Format("{0}://{1}:{2}", uriHost.Scheme, uriHost.Host, uriHost.Port);
                    Tracer.Misc.Trace("Cloud store URL {0}, normalized to: {1}", store.ConfigUrl, storeConfigUrl);
                    _configUtilsStub.DeleteStoreFromStorage(storeConfigUrl);
                }
                else
                {
                    string storedFtu = _configUtilsStub.GetFtuUrlBySrIdFromRegistry(store.ServiceRecordID);

                    // Store stored has FTU, delete it.
                    if (!string.IsNullOrWhiteSpace(storedFtu))
                    {
                        Tracer.Misc.Trace("Cleaning ftuUrl {0}", storedFtu);
                        _configUtilsStub.DeleteStoreFromStorage(storedFtu);
                    }
                    // No FTU, check if logon point by logonpointname matches any store in SharedConfig
                    else
                    {
                        string storedLp = _configUtilsStub.GetDefaultLogonPointBySrIdFromRegistry(store.ServiceRecordID);
                        if (!string.IsNullOrWhiteSpace(storedLp))
                        {
                            Tracer.Misc.Trace("Cleaning logon point {0}", storedLp);
                            _configUtilsStub.DeleteStoreFromStorage(storedLp);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // not a critical error. Log this without disturbing the customer.
                Tracer.Misc.Error(ex, "Error cleaning storage from store: {0}", store.Description);
            }
        }

        /// <summary>
        /// Public wrapper that lets callers outside this class run the private cleanup.
        /// </summary>
        public void CleanStorageFromSharedConfig_Exposed(ConfigUiStore store)
        {
            CleanStorageFromSharedConfig(store);
        }

        /// <summary>
        /// Returns true only on explicit confirmation. Without subscribed resources a Yes/No box
        /// shows the store name, with the browser warning appended when a browser is running. With
        /// resources, a ResourceMessageBox lists them, and only a DialogResult of true confirms.
        /// </summary>
        private bool ConfirmRemoveStore(ConfigUiStore store)
        {
            // current store is the current provider if the store's id is the same as current provider ID    
            bool bCurrentProvder = Controller.State.CurrentProvider != null && Controller.State.CurrentProvider.ID == store.Id;

            // get the list of subscribed resources
            var associatedResources = GetSubscribedResources(store).ToList();

            if (associatedResources.Count() == 0)
            {

                string message = string.Format(ConfigureStoresRes.Resource.ConfirmRemoveStore, store.StoreName);

                if (CtxBrowserHelper.IsBrowserRunning())
                {
                    message = message + ConfigureStoresRes.Resource.BrowserCloseWarningMessage;
                }

                // no subscriptions, just display standard remove dialog.
                if (MessageBoxProvider.Show(this,
                    message, MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                {
                    return false;
                }

                return true;
            }
            else
            {
                // shows new custom message box with toggle button if associatedResources > Zero
                ResourceMessageBox.ResourceMessageBox _resourceBox = ResourceMessageBox.ResourceMessageBox.MakeRemovedDueToRemovedProvider(
                                                                            this,
                                                                            associatedResources,
                                                                            store.StoreName, bCurrentProvder);

                _resourceBox.ShowDialog();
                // Get dialog result
                bool? result = _resourceBox.DialogResult;

                if (result == true) return true;

                return false;
            }
        }

        private void SelectPreviousItem()
        {
            // With no selection SelectedIndex is -1, so this gives -2 and falls back to the first
            // item. The same happens when index 0 is selected.
            int selectedIndex = StoreList.SelectedIndex - 1;

            if (selectedIndex >= 0)
            {
                StoreList.SelectedIndex = selectedIndex;
            }
            else
            {
                SelectFirstItem();
            }
        }

        private void StoreList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Remove is enabled only when a row is selected, the store is not protected and no
            // removal is still pending.
            RemoveButton.IsEnabled = (StoreList.SelectedIndex >= 0 && !PreventCurrentStoreFromBeingDeleted && !ProviderUnderDeletion);
        }

        private bool PreventCurrentStoreFromBeingDeleted
        {
            get
            {
                // Returns true when the selected store may not be deleted. Stores marked adm, gpfx
                // or cli (case-insensitive) are always protected.
                ConfigUiStore store = CurrentStore;

                if (store == null)
                    return false;

                // SCR 82409. Do not permit deletion of admin configured stores 
                // Bug 369902 - ADMIN-GPC/GPFX only store can be deleted from selfservice app.
                if (store.SourceProvider != null
                    && (string.Compare(store.SourceProvider.ConfiguredByAdministator, "adm", true) == 0
                    || string.Compare(store.SourceProvider.ConfiguredByAdministator, "gpfx", true) == 0
                    || string.Compare(store.SourceProvider.ConfiguredByAdministator, "cli", true) == 0))
                {
                    return true;
                }

                // Do not allow deletetion of auto GPO/MS enabled stores.
                if (store.SourceProvider != null)
                {
                    // For stores marked True or MS, the result is ConfiguredByMerchandisingServer
                    // OR not primary. For example, a primary store with that flag false gives
                    // false || false, so it can be deleted. A non-primary store gives true, so it
                    // is protected.
                    if (string.Compare(store.SourceProvider.ConfiguredByAdministator, "True", true) == 0
                        || string.Compare(store.SourceProvider.ConfiguredByAdministator, "MS", true) == 0)
                    {
                        // return false if MS built, apply rule to check if GPO or MS, current store delete is permitted
                        // only if configuredby MS
                        return (Config.ConfiguredByMerchandisingServer || !store.IsPrimary);
                    }
                }
                return false;
            }
        }

        private static IEnumerable<IResource> GetSubscribedResources(ConfigUiStore store)
        {
            // A store without a provider has no subscribed resources.
            IProvider provider = store.SourceProvider;
            if (provider == null)
                return new List<IResource>();

            // The Where query is lazy and reads Controller.State.Resources when enumerated, so
            // callers call ToList to fix the set. A resource counts when it is logically
            // subscribed and its provider ID exactly equals this store's.
            return Controller.State.Resources.Where(resource =>
                    SubscriptionStateUtils.IsLogicallySubscribed(resource.State) &&
                    resource.Provider != null && resource.Provider.ID == provider.ID);
        }

        private ConfigUiStore CurrentStore
        {
            // Null when nothing is selected or the selected item is not a ConfigUiStore.
            get { return StoreList.SelectedItem as ConfigUiStore; }
        }

        private void SelectFirstItem()
        {
            // Does nothing on an empty list. Otherwise it selects index 0, sets the matching item
            // and moves focus to the list.
            if (AllStores.Count > 0)
            {
                StoreList.SelectedIndex = 0;
                StoreList.SelectedItem = AllStores[StoreList.SelectedIndex];
                StoreList.Focus();
            }
        }

        /// <summary>
        /// Handles the double click and the Return key on a store entry of the StoreList control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Get the corresponding data item for the button clicked.
            var button = e.OriginalSource as FrameworkElement;

            // Also called from Key_Press with the key event, which is a RoutedEventArgs. The store
            // is read from the DataContext of the element that raised the event.
            if (button != null && button.DataContext != null)
            {
                ConfigUiStore store = button.DataContext as ConfigUiStore;

                if (store == null)
                    return;

                // Launch the store editing dialog
                var storeEditingDialog = new EditStore(this, store, AllStores);

                ///Do not allow edit of admin configured stores. Only name and description can be changed
                if ((Config.SelfServiceFlags & 1) != 0)
                {
                    // SourceProvider must be non-null here because it is read directly. The values
                    // ADM, CLI and SSPCLI are matched case-sensitively with ==.
                    if (store.SourceProvider.ConfiguredByAdministator == "ADM"
                        || store.SourceProvider.ConfiguredByAdministator == "CLI"
                        || store.SourceProvider.ConfiguredByAdministator == "SSPCLI")
                    {
                        storeEditingDialog.StoreNameTextBox.IsReadOnly = true;
                        storeEditingDialog.DescriptionTextBox.IsReadOnly = true;
                    }
                    else
                    {
                        // A store whose URL matches an entry from the app-config service is also
                        // locked. GetAppConfigStoreWithSameUrl gives a blank Key when there is no
                        // match.
                        var appConfigStores = _configUtilsStub.GetSitesFromAppConfigSvc();
                        if (appConfigStores.Count > 0)
                        {
                            // In this case we are only interested in resolving matching store
                            var appConfigStores2 = StoreConfig.GetAppConfigStoreWithSameUrl(appConfigStores, store);
                            if (!string.IsNullOrWhiteSpace(appConfigStores2.Key))
                            {
                                // Found store with same URL.
                                storeEditingDialog.StoreNameTextBox.IsReadOnly = true;
                                storeEditingDialog.DescriptionTextBox.IsReadOnly = true;
                            }
                        }
                    }
                }

                storeEditingDialog.ShowDialog();
                // Focus returns to the list after the modal editor closes.
                StoreList.Focus();

                var result = storeEditingDialog.DialogResult;

                if (result == true)
                {
                    // Update store info if anything changed
                    if ((store.StoreName != storeEditingDialog.StoreName) ||
                        (store.Description != storeEditingDialog.StoreDescription) ||
                        (store.ConfigUrl != storeEditingDialog.ConfigUrl)
                        )
                    {
                        // Changes are written back only after OK and only when name, description
                        // or URL changed. Assigning the store to its own index makes
                        // ObservableCollection report a replace, so the row redraws.
                        // StoreConfig.UpdateStore then saves the change at once, independent of
                        // OK_Click.
                        int selectIndex = _AllStores.IndexOf(store);

                        store.ConfigUrl = storeEditingDialog.ConfigUrl;
                        store.Description = storeEditingDialog.StoreDescription;
                        store.StoreName = storeEditingDialog.StoreName;
                        _AllStores[selectIndex] = store;

                        StoreConfig.UpdateStore(store, null);
                    }
                }
            }
        }

        private void Key_Press(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Return on a row does the same as clicking its button.
                this.Button_Click(sender, e);
            }
        }

        internal void UpdateContents()
        {
            // Sort order: when a is primary the result is -1 whatever b is. When only b is primary
            // the result is 1. Two non-primary stores are ordered by StoreName, so primaries go
            // before everything else.
            List<ConfigUiStore> list = Controller.getAllStores().ToList();
            list.Sort(delegate(ConfigUiStore a, ConfigUiStore b)
            {
                if (a == b)
                    return 0;
                if (!a.IsPrimary)
                {
                    if (b.IsPrimary)
                        return 1;
                    else
                        return a.StoreName.CompareTo(b.StoreName);
                }
                else
                {
                    return -1;
                }
            });

            // Enabled, name, description and URL are copied from old entries to new ones with the
            // same Id, so unapplied toggles and edits survive a reload. Old entries missing from
            // the new list are dropped. On first load the old list is the empty initial
            // collection, so nothing is copied.
            ObservableCollection<ConfigUiStore> oldStores = AllStores;
            AllStores = new ObservableCollection<ConfigUiStore>(list);
            if (oldStores != null)
            {
                foreach (var store in oldStores)
                {
                    var compareStore = AllStores.FirstOrDefault(x => x.Id == store.Id);

                    //if stores were in both lists update enabled/disabled status
                    if (compareStore != null)
                    {
                        compareStore.Enabled = store.Enabled;
                        compareStore.StoreName = store.StoreName;
                        compareStore.Description = store.Description;
                        compareStore.ConfigUrl = store.ConfigUrl;
                    }
                }
            }
        }
    }
}

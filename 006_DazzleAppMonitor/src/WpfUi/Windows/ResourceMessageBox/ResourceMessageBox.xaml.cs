/*
 * Builds a modal dialog that shows a titled message, an icon and a list of resources, with confirm
 * and cancel buttons and an optional check box. Each static factory fills a ResourceMessageBoxData
 * with resource strings and copies of the given resources, then passes it to the private
 * constructor. The constructor binds that data as the DataContext of MainPanel and either sets the
 * owner or centers the window on screen. The factory then sets the automation name of MyWindow
 * from the final title and message. The button handlers raise ConfirmClick or CancelClick before
 * setting DialogResult, and CheckBoxChecked can be read once the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Forms;
using Dazzle.BrowserLauncher;
using Dazzle.AppMonitor.WpfUi.Windows.CustomMessageBox;
using Dazzle.Model;
using BrandingHelper;

namespace Dazzle.AppMonitor.WpfUi.Windows.ResourceMessageBox
{
    /// <summary>
    /// Interaction logic for ResourceMessageBox.xaml
    /// </summary>
    public partial class ResourceMessageBox
    {
        /// <summary>
        /// Raised with this dialog as sender before DialogResult is set, so handlers run while the
        /// window is still open.
        /// </summary>
        public event RoutedEventHandler ConfirmClick;
        public event RoutedEventHandler CancelClick;

        /// <summary>
        /// Returns null when the check box is hidden or collapsed, and otherwise its IsChecked
        /// value. Callers can therefore tell "no check box shown" apart from "unchecked".
        /// </summary>
        public bool? CheckBoxChecked
        {
            get { return CheckBox.Visibility != Visibility.Visible ? (bool?) null : CheckBox.IsChecked; }
        }


        /// <summary>
        /// Must run after InitializeComponent, because FindResource and the named elements only
        /// exist once the XAML is loaded. FindResource throws if BottomButtons cannot be found.
        /// When Windows reports high contrast, every listed background takes the system window
        /// brush and text the window-text brush. These values are read once, at construction.
        /// </summary>
        public void _508settings()
        {
            // Bind the XAML to Style Control that has the custom List style.
            Resources["ButtomButton"] = FindResource("BottomButtons");

            // SystemInformation comes from Windows Forms, while SystemColors here is the WPF
            // class, whose brushes can be assigned directly.
            if (SystemInformation.HighContrast)
            {
                DialogBorder.Background = SystemColors.WindowBrush;
                Message.Foreground = SystemColors.WindowTextBrush;
                MessageTitle.Foreground = SystemColors.WindowTextBrush;
                CheckBox.Foreground = SystemColors.WindowTextBrush;
                BelowBorder.Background = SystemColors.WindowBrush;
                RemoveLabel.Foreground = SystemColors.WindowTextBrush;
                CancelButton.Foreground = SystemColors.WindowTextBrush;
                Bottom_Toggle_Expander.Foreground = SystemColors.WindowTextBrush;
                Bottom_Toggle_Expander.Background = SystemColors.WindowBrush;
                RemoveButton.Background = SystemColors.WindowBrush;
                CancelButton.Background = SystemColors.WindowBrush;
            }
        }

        /// <summary>
        /// Chains with no owner and an empty data object, so the window centers on screen and shows
        /// empty texts.
        /// </summary>
        public ResourceMessageBox()
            : this(null, new ResourceMessageBoxData())
        {
        }

        private ResourceMessageBox(Window owner, ResourceMessageBoxData data)
        {
            InitializeComponent();
            _508settings();

            // This check follows InitializeComponent and _508settings, so both still run when data
            // is null before the exception is thrown.
            if (data == null)
                throw new ArgumentNullException("data");

            MessageData = data;

            // Title is copied once rather than bound, so a later change to WindowTitle does not
            // update the title bar.
            Title = MessageData.WindowTitle;
            // Binding the panel to the data object lets its change notifications reach the UI,
            // including derived values such as ShowCheckBoxText and MessageIconSourceString.
            MainPanel.DataContext = MessageData;

            // SF-2473 The dialog is not centered according to the main window
            if (MessageData.WidthOverride != null)
                Width = MessageData.WidthOverride.Value;
            
            SetOwnerAndFallbackWindowLocation(owner);
        }

        /// <summary>
        /// A null owner, or one whose IsLoaded is false, leaves Owner unset and centers the dialog
        /// on screen instead. For example, a call made before the main window has loaded gives a
        /// screen-centered dialog.
        /// </summary>
        private void SetOwnerAndFallbackWindowLocation(Window owner)
        {
            if ((owner != null) && owner.IsLoaded)
            {
                // We set the owner first, before showing the dialog (so automation framework will bring up
                // the modal ResourceMessageBox, OK/Confirm/Cancel buttons, and the Owner/parent window in _disabled_ mode)
                Owner = owner;
            }
            else
            {
                // SF-2473: because centering the modal dialog window depends on its parent's position,
                // but we don't have a parent window to work with, we'll just need to center ourselves on the main screen
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            if (ConfirmClick != null)
                ConfirmClick(this, e);

            // Setting DialogResult closes a window shown with ShowDialog and makes ShowDialog
            // return true. On a window opened with Show, WPF throws InvalidOperationException
            // instead.
            DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            if (CancelClick != null)
                CancelClick(this, e);

            // Makes ShowDialog return false, after any CancelClick handlers have run.
            DialogResult = false;
        }

        /// <summary>
        /// Holds the data object given to the constructor. Each factory also keeps its own
        /// reference to that object, to build the automation name.
        /// </summary>
        private ResourceMessageBoxData MessageData { get; set; }

        /// <summary>
        /// The count is the only format argument of the title resource, so three updated resources
        /// format the title with 3. A null list throws at Count.
        /// </summary>
        public static ResourceMessageBox MakeUpdates(Window owner, IList<IResource> updated)
        {
            int count = updated.Count;
            // The list is copied into a new ObservableCollection, so later changes to the caller's
            // list do not reach the dialog.
            var data = new ResourceMessageBoxData
            {
                MessageTitle = string.Format(ResourceMessageBoxRes.Resource.UpdatesMessageTitle, count),
                Message = ResourceMessageBoxRes.Resource.UpdatesMessage,
                ConfirmText = ResourceMessageBoxRes.Resource.UpdatesConfirmText,
                ResourceListMessage = ResourceMessageBoxRes.Resource.UpdatesResourceListMessage,
                Resources = new System.Collections.ObjectModel.ObservableCollection<IResource>(updated),
                Resources2Visibility = Visibility.Collapsed,
                WindowTitle = BrandingHelper.BrandingHelper.BrandName,
                CancelText = ResourceMessageBoxRes.Resource.CancelButtonText,
                MessageIconType = MessageBoxIconType.Information
            };

            var msgBox = new ResourceMessageBox(owner, data);
            // The title and message are joined with two spaces. When Message is empty, as in
            // MakeApproved, the name simply ends in those spaces.
            string uiitemName = data.MessageTitle + "  " + data.Message;
            msgBox.MyWindow.SetValue(AutomationProperties.NameProperty, uiitemName);
            return msgBox;
        }


        /// <summary>
        /// Same layout as MakeUpdates but with a warning icon. Without showCheckBox, CheckBoxText
        /// stays null and ShowCheckBoxText is false.
        /// </summary>
        public static ResourceMessageBox MakeRemoved(Window owner, IList<IResource> removed, bool showCheckBox)
        {
            int count = removed.Count;
            var data = new ResourceMessageBoxData
            {
                MessageTitle = string.Format(ResourceMessageBoxRes.Resource.RemovedMessageTitle, count),
                Message = ResourceMessageBoxRes.Resource.RemovedMessage,
                ConfirmText = ResourceMessageBoxRes.Resource.RemovedConfirmText,
                ResourceListMessage = ResourceMessageBoxRes.Resource.RemovedResourceListMessage,
                Resources = new System.Collections.ObjectModel.ObservableCollection<IResource>(removed),
                Resources2Visibility = Visibility.Collapsed,
                WindowTitle = BrandingHelper.BrandingHelper.BrandName,
                CancelText = ResourceMessageBoxRes.Resource.CancelButtonText,
                MessageIconType = MessageBoxIconType.Warning
            };

            if (showCheckBox)
            {
                // Setting CheckBoxText also raises a change notice for ShowCheckBoxText, which is
                // derived from it.
                data.CheckBoxText = ResourceMessageBoxRes.Resource.OpenDazzleCheckBoxText;
            }

            var msgBox = new ResourceMessageBox(owner, data);
            string uiitemName = data.MessageTitle + "  " + data.Message;
            msgBox.MyWindow.SetValue(AutomationProperties.NameProperty, uiitemName);

            return msgBox;
        }

        /// <summary>
        /// Flags values combine, so a set holding both Add and Remove has the value 3.
        /// </summary>
        [Flags]
        private enum SyncScenario
        {
            None = 0x0,
            Add = 0x1,
            Remove = 0x2
        }

        /// <summary>
        /// Walks pendingSync up to twice, once per Any call. Add is set when a resource is not
        /// logically subscribed locally but is subscribed on the server; Remove is set for the
        /// reverse. An empty sequence returns None, and one resource of each kind returns Add |
        /// Remove.
        /// </summary>
        private static SyncScenario GetSyncScenario(IEnumerable<IResource> pendingSync)
        {
            SyncScenario syncScenario = SyncScenario.None;
            if (pendingSync.Any(r => !SubscriptionStateUtils.IsLogicallySubscribed(r.State) &&
                            ServerSubscriptionStateUtils.IsSubscribed(r.ServerState)))
            {
                syncScenario |= SyncScenario.Add;
            }

            if (pendingSync.Any(r => SubscriptionStateUtils.IsLogicallySubscribed(r.State) &&
                            !ServerSubscriptionStateUtils.IsSubscribed(r.ServerState)))
            {
                syncScenario |= SyncScenario.Remove;
            }

            return syncScenario;
        }

        /// <summary>
        /// The store name fills the title and the count fills the message. Count() and the
        /// collection copy each enumerate removed, so a lazy sequence is walked twice.
        /// </summary>
        public static ResourceMessageBox MakeRemovedDueToRemovedProvider(Window owner, IEnumerable<IResource> removed, string storeName, bool isActiveStore)
        {
            int count = removed.Count();
            var data = new ResourceMessageBoxData
            {
                MessageTitle = string.Format(ResourceMessageBoxRes.Resource.ProviderRemovedMessageTitle, storeName),
                Message = string.Format(ResourceMessageBoxRes.Resource.ProviderRemovedMessage, count),
                ConfirmText = ResourceMessageBoxRes.Resource.ProviderRemovedConfirmText,
                ResourceListMessage = ResourceMessageBoxRes.Resource.ProviderRemovedResourceListMessage,
                Resources = new System.Collections.ObjectModel.ObservableCollection<IResource>(removed),
                Resources2Visibility = Visibility.Collapsed,
                WindowTitle = BrandingHelper.BrandingHelper.BrandName,
                CancelText = ResourceMessageBoxRes.Resource.CancelButtonText,
                MessageIconType = MessageBoxIconType.Warning
            };
            /// If there is a Browser running and it is Active Store Application
            if(CtxBrowserHelper.IsBrowserRunning() && isActiveStore)
            {
                // The warning is prepended directly, with no separator, before the dialog is
                // built, so it also appears in the automation name.
                data.Message = ResourceMessageBoxRes.Resource.BrowserCloseWarningMessage + data.Message;
            }


            var msgBox = new ResourceMessageBox(owner, data);
            string uiitemName = data.MessageTitle + "  " + data.Message;
            msgBox.MyWindow.SetValue(AutomationProperties.NameProperty, uiitemName);
            return msgBox;
        }

        /// <summary>
        /// Same flow as MakeRemovedDueToRemovedProvider, using the disabled-provider strings.
        /// </summary>
        public static ResourceMessageBox MakeRemovedDueToDisabledProvider(Window owner, IEnumerable<IResource> removed, string storeName, bool isActiveStore)
        {
            int count = removed.Count();
            var data = new ResourceMessageBoxData
            {
                MessageTitle = string.Format(ResourceMessageBoxRes.Resource.ProviderDisabledMessageTitle, storeName),
                Message = string.Format(ResourceMessageBoxRes.Resource.ProviderDisabledMessage, count),
                ConfirmText = ResourceMessageBoxRes.Resource.ProviderDisabledConfirmText,
                ResourceListMessage = ResourceMessageBoxRes.Resource.ProviderDisabledResourceListMessage,
                Resources = new System.Collections.ObjectModel.ObservableCollection<IResource>(removed),
                Resources2Visibility = Visibility.Collapsed,
                WindowTitle = BrandingHelper.BrandingHelper.BrandName,
                CancelText = ResourceMessageBoxRes.Resource.CancelButtonText,
                MessageIconType = MessageBoxIconType.Warning
            };

            /// If there is a Browser running and it is Active Store Application
            if (CtxBrowserHelper.IsBrowserRunning() && isActiveStore)
            {
                data.Message = ResourceMessageBoxRes.Resource.BrowserCloseWarningMessage + data.Message;
            }

            var msgBox = new ResourceMessageBox(owner, data);
            string uiitemName = data.MessageTitle + "  " + data.Message;
            msgBox.MyWindow.SetValue(AutomationProperties.NameProperty, uiitemName);
            return msgBox;
        }

        /// <summary>
        /// No CancelText is set, so it stays null. The empty Message makes ShowMessageText false,
        /// and the 425 width is applied by the constructor.
        /// </summary>
        public static ResourceMessageBox MakeApproved(Window owner, IEnumerable<IResource> approved, bool showCheckBox)
        {
            var data = new ResourceMessageBoxData
            {
                MessageTitle = ResourceMessageBoxRes.Resource.ResourceMessageBox_MakeApproved_Your_app_requests_have_been_approved,
                Message = "",
                WidthOverride = 425,
                ConfirmText = ResourceMessageBoxRes.Resource.ResourceMessageBox_MakeApproved_Add_Now,
                ResourceListMessage = ResourceMessageBoxRes.Resource.ResourceMessageBox_MakeApproved_The_following_applications_are_now_approved,
                Resources = new System.Collections.ObjectModel.ObservableCollection<IResource>(approved),
                Resources2Visibility = Visibility.Collapsed,
                WindowTitle = BrandingHelper.BrandingHelper.BrandName,
                MessageIconType = MessageBoxIconType.Information
            };

            if (showCheckBox)
            {
                data.CheckBoxText = ResourceMessageBoxRes.Resource.ResourceMessageBox_OpenReceiverOption;
            }
            // we're basically just reusing updates here
            var msgBox = new ResourceMessageBox(owner, data);
            string uiitemName = data.MessageTitle + "  " + data.Message;
            msgBox.MyWindow.SetValue(AutomationProperties.NameProperty, uiitemName);
            return msgBox;
        }

        /// <summary>
        /// Uses the same layout as MakeApproved, with the denied strings and an OK confirm text.
        /// </summary>
        public static ResourceMessageBox MakeDenied(Window owner, IList<IResource> denied, bool showCheckBox)
        {
            var data = new ResourceMessageBoxData
            {
                MessageTitle = ResourceMessageBoxRes.Resource.ResourceMessageBox_MakeDenied_Your_app_requests_have_been_denied,
                Message = "",
                WidthOverride = 425,
                ConfirmText = ResourceMessageBoxRes.Resource.ResourceMessageBox_MakeDenied_OK,
                ResourceListMessage = ResourceMessageBoxRes.Resource.ResourceMessageBox_MakeDenied_The_following_applications_are_now_denied,
                Resources = new System.Collections.ObjectModel.ObservableCollection<IResource>(denied),
                Resources2Visibility = Visibility.Collapsed, 
                WindowTitle = BrandingHelper.BrandingHelper.BrandName,
                MessageIconType = MessageBoxIconType.Information
            };
            if (showCheckBox)
            {
                data.CheckBoxText = ResourceMessageBoxRes.Resource.ResourceMessageBox_OpenReceiverOption;
            }
            // we're basically just reusing updates here
            var msgBox = new ResourceMessageBox(owner, data);
            string uiitemName = data.MessageTitle + "  " + data.Message;
            msgBox.MyWindow.SetValue(AutomationProperties.NameProperty, uiitemName);
            return msgBox;
        }

		/// <summary>
		/// Check box text is always set here, and the second resource list is Hidden, so it keeps
		/// its layout space rather than being collapsed.
		/// </summary>
		public static ResourceMessageBox LaunchDisabledAppMakeEnabled(Window owner, IResource app, bool showCheckBox)
        {
            var data = new ResourceMessageBoxData
            {
                MessageTitle = ResourceMessageBoxRes.Resource.ResourceMessageBox_RunApp,
                Message = ResourceMessageBoxRes.Resource.ResourceMessageBox_RunApp_Message,
                WidthOverride = 450,
                CancelText = ResourceMessageBoxRes.Resource.CancelButtonText,
                ConfirmText = ResourceMessageBoxRes.Resource.OKButtonText,
                Resources2Visibility = Visibility.Hidden,
                WindowTitle = BrandingHelper.BrandingHelper.BrandName,
                MessageIconType = MessageBoxIconType.Information
            };
            data.CheckBoxText = ResourceMessageBoxRes.Resource.ResourceMessageBox_RunApp_CheckBoxMsg;
            
            // Nested member initializers run after the constructor has finished. They therefore
            // override whatever state the XAML gave the check box and the expander, starting the
            // check box unchecked and hiding the expander.
            var msgBox = new ResourceMessageBox(owner, data)
            {
                CheckBox = { IsChecked = false },
                Bottom_Toggle_Expander = {Visibility = Visibility.Hidden}
            };
            string uiitemName = data.MessageTitle + "  " + data.Message;
            msgBox.MyWindow.SetValue(AutomationProperties.NameProperty, uiitemName);
            return msgBox;
        }
    }
}

/*
 * A WPF control that hosts a settings menu and rebuilds its "switch store" submenu from the
 * controller's enabled top-level providers each time that submenu opens. showSettingsMenu counts
 * the enabled providers to decide whether the switch entry is visible at all, then opens the
 * settings submenu and focuses the container. Opening the submenu runs UpdateSelectStoreMenu,
 * which first removes only the items it added last time and then inserts fresh ones, so static
 * items stay in place. Clicking a generated item passes its provider to Controller.ChangeProvider,
 * unless the store's customer id equals the configured dummy id. The two keyboard-focus handlers
 * share one tooltip to show a focused item's tooltip during keyboard navigation.
 */
using Dazzle.AppMonitor.Control;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dazzle.Model;

namespace Dazzle.AppMonitor.WpfUi.UserControls
{
    /// <summary>
    /// Interaction logic for CustomPortalMenu.xaml
    /// </summary>
    public partial class CustomPortalMenu : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// One tooltip is shared by every menu item, so only one item's keyboard tooltip can be
        /// open at a time.
        /// </summary>
        readonly ToolTip MenuToolTipKbFocus = new ToolTip();
        /// <summary>
        /// Holds the items this control inserted into mnuSwitchStore, so the next rebuild removes
        /// only these and unhooks their Click handler.
        /// </summary>
        readonly List<MenuItem> _selectStoreMenuItems = new List<MenuItem>();

        public CustomPortalMenu()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Breaks open the keyboard focus tooltip
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MenuItem_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Items under the mouse already show their own tooltip, so this only acts during
            // keyboard navigation. An already open tooltip is left as it is until
            // LostKeyboardFocus closes it.
            if (!((UIElement)sender).IsMouseOver && !MenuToolTipKbFocus.IsOpen)
            {
                var menuItem = (MenuItem)sender; //Cast the sender object

                //Configure the tooltip for this particular menuitem
                MenuToolTipKbFocus.PlacementTarget = (UIElement)sender;
                MenuToolTipKbFocus.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
                MenuToolTipKbFocus.PlacementRectangle = new Rect(menuItem.ActualWidth, menuItem.ActualHeight, 0, 0); //Causes the opened tooltip to appear at the same level vertically as the menuitem
                MenuToolTipKbFocus.Content = menuItem.ToolTip; //Sets the content in the tooltip
                MenuToolTipKbFocus.IsOpen = true; //Opens the tooltip object                
            }
        }

        /// <summary>
        /// Closes the keyboard focus tooltip
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MenuItem_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (MenuToolTipKbFocus.IsOpen)
            {
                MenuToolTipKbFocus.IsOpen = false;
            }
        }

        private void SelectStoreSubmenuOpened(object sender, RoutedEventArgs args)
        {
            UpdateSelectStoreMenu();
        }

        private void UpdateSelectStoreMenu()
        {
            // The rebuild is skipped before the control has loaded, and the next opening of the
            // submenu rebuilds it.
            if (!IsLoaded)
                return;

            // Clearing the old generated items first prevents duplicates, and unhooking stops
            // discarded items from keeping a reference to this handler.
            foreach (var item in _selectStoreMenuItems)
            {
                mnuSwitchStore.Items.Remove(item);
                item.Click -= mnuSelectStore_Click;
            }
            _selectStoreMenuItems.Clear();

            var allStores = new List<IProvider>();
            foreach (var provider in ((IGlobalState)Controller.State).Providers)
            {
                // Don't show sub-providers
                if (provider.IsSubProviderOf == null && provider.Enabled)
                    allStores.Add(provider);
            }

            // The sort is descending, and each item is then inserted at index 0, so the final
            // order is ascending. For example, A, B, C sorts to C, B, A, and inserting each one at
            // the top yields A, B, C above the static items.
            allStores.Sort((x, y) => y.FriendlyName.CompareTo(x.FriendlyName));

            foreach (var store in allStores)
            {
                var menu = new MenuItem();
                menu.Header = store.FriendlyName;
                menu.DataContext = store;
                menu.IsCheckable = true;
                // The check mark is set only on the item whose provider Equals the controller's
                // current provider.
                menu.IsChecked = store.Equals(Controller.State.CurrentProvider);
                menu.Visibility = Visibility.Visible;
                menu.Click += mnuSelectStore_Click;
                mnuSwitchStore.Items.Insert(0, menu);
                _selectStoreMenuItems.Add(menu);
            }
        }

        private void mnuSelectStore_Click(object sender, RoutedEventArgs e)
        {
            // The clicked item's DataContext was set to its provider in UpdateSelectStoreMenu.
            var fe = e.Source as FrameworkElement;
            if (fe != null)
            {
                var p = fe.DataContext;
                var store = p as Dazzle.DeliveryServicesClient.Provider;
                // Only a DeliveryServicesClient.Provider is checked against the dummy customer id.
                // Other IProvider types go straight to ChangeProvider.
                if (store != null && store.GetProperty(Config.propertyCustomerId) == Config.dummyCustomerId)
                {
                    MessageBox.Show(
                        AMResource.StoreIsNotAvailable,
                        AMResource.StartMenuShortcutName,
                        MessageBoxButton.OK, MessageBoxImage.Warning);

                    return;
                }
                // If the DataContext is not an IProvider, this passes null.
                Controller.ChangeProvider(p as IProvider);
            }
        }

        internal void showSettingsMenu()
        {
            // This count includes enabled sub-providers, which the submenu itself leaves out.
            int numConfiguredStores = 0;
            foreach (IProvider p in ((IGlobalState)Controller.State).Providers)
                if (p.Enabled) numConfiguredStores++;
            // Resets each top-level settings item to the system menu colours before the menu is
            // shown.
            foreach (ItemsControl menuItem in SettingsMenu.Items)
            {
                menuItem.Background = System.Windows.SystemColors.MenuBrush;
                menuItem.Foreground = System.Windows.SystemColors.MenuTextBrush;
            }
            // The switch entry is shown only when more than one provider is enabled; otherwise it
            // is collapsed and takes no space.
            mnuSwitchStore.Visibility = numConfiguredStores > 1 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

            // Display the submenu items
            SettingsMenu.IsSubmenuOpen = true;
            MenuContainer.Focus();
        }
    }
}

/*
 * A modal dialog for one store. It fills its text boxes from the store and closes with
 * DialogResult true only when the trimmed name is non-empty and no other store uses it. Nothing
 * here writes to the store, so the caller reads the new values through the properties after
 * ShowDialog returns true.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Dazzle.AppMonitor.WpfUi.Windows.EditFarms
{
    /// <summary>
    /// Edits the name and description of one store of the Accounts dialog. The name must stay
    /// non-empty and unique among the stores.
    /// </summary>
    public partial class EditStore : Window
    {
        private readonly ConfigUiStore _store;
        private readonly ObservableCollection<ConfigUiStore> _allStores;

        /// <summary>
        /// allStores is only read, for the duplicate check, and must already contain store itself
        /// so that the store is skipped when compared against.
        /// </summary>
        public EditStore(ConfigureStores owner, ConfigUiStore store, ObservableCollection<ConfigUiStore> allStores)
        {
            InitializeComponent();
            Owner = owner;
            _store = store;
            _allStores = allStores;
            StoreNameTextBox.Text = store.StoreName;
            DescriptionTextBox.Text = store.Description;
            ConfigUrlTextBox.Text = store.ConfigUrl;
        }

        /// <summary>
        /// Only the name is trimmed, so "  North " is read and checked as "North", while the
        /// description and URL come back exactly as typed.
        /// </summary>
        public string StoreName { get { return StoreNameTextBox.Text.Trim(); } }

        public string StoreDescription { get { return DescriptionTextBox.Text; } }

        public string ConfigUrl { get { return ConfigUrlTextBox.Text; } }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // The comparison ignores case and skips the edited store, so keeping the store's own
            // name passes but renaming it to "north" fails when another store is "North".
            if (StoreName.Length == 0
                || _allStores.Any(s => s != _store && string.Equals(s.StoreName, StoreName, StringComparison.OrdinalIgnoreCase)))
            {
                StoreNameTextBox.Focus();
                return;
            }
            // Setting DialogResult closes the modal window. The failure path above returns without
            // setting it, which leaves the dialog open for correction.
            DialogResult = true;
        }
    }
}

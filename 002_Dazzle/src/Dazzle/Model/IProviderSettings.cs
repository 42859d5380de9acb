/*
 * Settings contract a store reads through IProvider.Settings; ProviderSettings is the
 * registry-backed implementation.
 */
using System;

namespace Dazzle.Model
{
    /// <summary>
    /// A store's settings from its service record's Properties key.
    /// </summary>
    public interface IProviderSettings
    {
        /// <summary>
        /// True once bound to a Properties key.
        /// </summary>
        bool IsLoaded { get; }
        /// <summary>
        /// Rebinds to another key path, and later values are read from the new path.
        /// </summary>
        void ReInit(string keyPath);
        bool HideStore { get; }
        bool UnsubscribeOnUninstall { get; }
        bool AutoReinstallModifiedApps { get; }
        bool SilentlyUninstallRemovedResources { get; }
        bool DontWarnOfRemovedResources { get; }
        bool DontCreateAddRemoveEntry { get; }
        /// <summary>
        /// The only settable member, for a value that lasts the session instead of coming from
        /// storage.
        /// </summary>
        bool IsMandatory { get; set; }
        bool TreatAsMandatory { get; }
        bool UseLegacyStore { get; }
        bool ConnectionLeasingEnabled { get; }
        bool PutShortcutsInStartMenu { get; }
        bool PutShortcutsOnDesktop { get; }
        /// <summary>
        /// Null where the value is unset, which the plain PutShortcutsOnDesktop folds into false.
        /// </summary>
        bool? PutShortcutsOnDesktopNullable { get; }
        bool UseCategoryAsStartMenuPath { get; }
        bool UseCategoryAsDesktopPath { get; }
        bool UseDifferentPathsforStartmenuAndDesktop { get; }
        string DesktopRoot { get; }
        string StartMenuRootUnderPrograms { get; }
        TimeSpan LaunchTimeout { get; }
    }
}

/*
 * Read-only view of the program's shared state, raising property-change notifications so that
 * views can bind to it. Stores and resources sit in observable collections. The Informed lists and
 * the Get queries pick out resources by their subscription situation. IWritableGlobalState adds
 * setters for the owner.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Dazzle.Model
{
    /// <summary>
    /// The program's shared state: the stores, their resources and what the UI is doing.
    /// </summary>
    public interface IGlobalState : INotifyPropertyChanged
    {
        /// <summary>
        /// When Dispatcher is not null, changes to these collections belong on that thread.
        /// </summary>
        ObservableCollection<IProvider> Providers { get; }
        ObservableCollection<IResource> Resources { get; }
        ObservableCollection<string> PlayListsDirectories { get; }
        /// <summary>
        /// The UI thread, or null when changes may be made on any thread.
        /// </summary>
        IDispatcher Dispatcher { get; }
        IPassthroughClientHelper PassthroughHelper { get; }
        IProvider CurrentProvider { get; }
        UIState CurrentUiState { get; }
        RefreshInProgress IsRefreshInProgress { get; }
        IProgressInfo GlobalProgress { get; }
        /// <summary>
        /// AllowUIPrompts has no setter, even in IWritableGlobalState. It is steered there through
        /// StartOverrideAllowUIPrompts and StopOverrideAllowUIPrompts.
        /// </summary>
        bool AllowUIPrompts { get; }
        bool IsAppPickerOpen { get; }
        bool SecondaryDialogOpen { get; }
        bool DownloadPaused { get; }
        bool HasDownloads { get; }
        bool Busy { get; }
        bool Initializing { get; }
        int DialogsVisible { get; }
        string InitialSearch { get; }
        bool StartInStore { get; }
        bool HasPrimaryAccount { get; }
        bool IsPrimaryAccountLoggedOn { get; }
        bool IsAtLeastOneAccountLoggedOn { get; }
        string PrimaryStoreName { get; }
        string LoggedOnUser { get; }
        bool EditStoreDialogClosed { get; }
        bool IsFTUFlowInProgress { get; }
        IList<IResource> InformedUpdates { get; }
        IList<IResource> InformedApprovals { get; }
        IList<IResource> InformedDenied { get; }
        IList<IResource> InformedDeletedOrRevoked { get; }
        IProvider GetProviderById(string pid);
        IProvider GetProviderByGuid(string guid);
        /// <summary>
        /// Takes a full RID as IResource defines it, not the ID within a provider.
        /// </summary>
        IResource GetResourceById(string rid);
        IList<IResource> GetResourcesSubscribedButRemovedFromProvider();
        IList<IResource> GetResourcesWithUpdatesAvailable();
        IList<IResource> GetApprovedResources();
        IList<IResource> GetDeniedResources();
        IList<IResource> GetRevokedResources();
        IEnumerable<IResource> GetSyncableResourcesExceptRevoked();
    }
}

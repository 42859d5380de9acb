/*
 * Read-write form of IGlobalState for the controller that owns it. Each new member hides the
 * getter-only one of the same name with a getter and a setter, so code holding only IGlobalState
 * cannot change the state. MainWindow and the AllowUIPrompts override exist only here.
 */
using System;

namespace Dazzle.Model
{
    /// <summary>
    /// The shared state as the controller that owns it sees it: settable.
    /// </summary>
    public interface IWritableGlobalState : IGlobalState, IDisposable
    {
        new IDispatcher Dispatcher { get; set; }
        new IPassthroughClientHelper PassthroughHelper { get; set; }
        new IProvider CurrentProvider { get; set; }
        new UIState CurrentUiState { get; set; }
        new RefreshInProgress IsRefreshInProgress { get; set; }
        new IProgressInfo GlobalProgress { get; set; }
        new bool SecondaryDialogOpen { get; set; }
        new bool DownloadPaused { get; set; }
        new bool HasDownloads { get; set; }
        new bool Busy { get; set; }
        new bool Initializing { get; set; }
        new int DialogsVisible { get; set; }
        new string InitialSearch { get; set; }
        new bool StartInStore { get; set; }
        new bool HasPrimaryAccount { get; set; }
        new bool IsPrimaryAccountLoggedOn { get; set; }
        new bool IsAtLeastOneAccountLoggedOn { get; set; }
        new string PrimaryStoreName { get; set; }
        new string LoggedOnUser { get; set; }
        new bool EditStoreDialogClosed { get; set; }
        new bool IsFTUFlowInProgress { get; set; }
        System.Windows.Window MainWindow { get; set; }
        /// <summary>
        /// AllowUIPrompts is read-only in both interfaces; these two calls are the only means this
        /// interface offers to influence it.
        /// </summary>
        void StartOverrideAllowUIPrompts();
        void StopOverrideAllowUIPrompts();
    }
}

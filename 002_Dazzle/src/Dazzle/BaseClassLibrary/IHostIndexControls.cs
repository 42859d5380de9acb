using System.Windows;

namespace Dazzle.BaseClassLibrary
{
    /// <summary>
    /// The app window as the web modules and the sign-in library see it: grids they put their
    /// browser views in, the view it shows and whether it is on screen.
    /// </summary>
    public interface IHostIndexControls
    {
        WindowVisibilityState WindowVisibilityState { get; set; }

        View CurrentView { get; set; }

        nint SspHandle { get; }

        void InitialiseViewProperties(UIElement element, Visibility webBrowserViewVisibility = Visibility.Visible, bool isZeroSizeWindow = false);

        void AddElementToGrid(UIElement element, Grids grid);

        void RemoveElementFromGrid(Grids grid);

        void StartTryOfflineBannerTimer();

        void UpdateStoreNameAndUrl(string refUri);

        void InitCLSyncController();
    }

    public class WindowVisibilityState
    {
        public bool IsOnScreen { get; set; }

        public bool ShouldActivate { get; set; }
    }

    /// <summary>
    /// What the app window shows.
    /// </summary>
    public enum View
    {
        SelfService,
        Loading,
        AuthmanliteLoginView
    }

    /// <summary>
    /// The grids of the app window that hold browser views.
    /// </summary>
    public enum Grids
    {
        UI,
        LogonPortal,
        CDFAMLWebview
    }
}

using System;
using System.Windows;

namespace Dazzle.BaseClassLibrary
{
    /// <summary>
    /// The views the main window can show.
    /// </summary>
    public enum View
    {
        Loading,
        Load,
        SelfService,
        Web,
        SignIn,
        SignInPage,
        SignInPageView,
        SignInToAccess,
        SignedOutView,
        AuthmanliteLoginView,
        CustomPortal,
        WindowExperience,
        WaitingForEmbeddingAccess,
        Error,
        ErrorView,
        FallbackError,
        Failure,
        SomethingWrong
    }

    /// <summary>
    /// The grids of the main window that web views and panels are put into.
    /// </summary>
    public enum Grids
    {
        WindowGrid,
        UI,
        Webview,
        WebModuleGrid,
        CustomPortalGrid,
        AMLLoginGrid,
        CDFAMLWebview,
        LogonPortal
    }

    /// <summary>
    /// How a sign-in page was left.
    /// </summary>
    public enum LoginPageAction
    {
        None,
        AuthSuccess,
        CloseButton,
        TryOfflineMode
    }

    /// <summary>
    /// Whether the main window is on screen and whether showing it should activate it.
    /// </summary>
    public class WindowVisibilityState
    {
        public bool IsOnScreen { get; set; }
        public bool ShouldActivate { get; set; }
    }

    /// <summary>
    /// The main window as the controllers of its embedded web views see it.
    /// </summary>
    public interface IHostIndexControls
    {
        View CurrentView { get; set; }
        WindowVisibilityState WindowVisibilityState { get; set; }
        IntPtr SspHandle { get; set; }
        bool ShowInTaskbar { get; set; }
        void InitialiseViewProperties(UIElement element, Visibility webBrowserViewVisibility = Visibility.Visible, bool isZeroSizeWindow = false);
        void AddElementToGrid(UIElement element, Grids grid);
        void RemoveElementFromGrid(Grids grid);
        void InitCLSyncController();
        void StartTryOfflineBannerTimer();
        void UpdateStoreNameAndUrl(string refUri);
    }
}

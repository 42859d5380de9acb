using System;
using System.Windows.Threading;
using Dazzle.Model;

namespace Dazzle.AppMonitor.WpfUi
{
    /// <summary>
    /// The view model of the native picker in the main window.
    /// </summary>
    public class RuntimeViewModel : BaseViewModel
    {
        private readonly Dispatcher _dispatcher;

        public RuntimeViewModel(IGlobalState mainState, Dispatcher dispatcher, WpfAppPicker window)
        {
            _dispatcher = dispatcher;
            MainState = mainState;
            Window = window;
            AllApplicationsCategory = new AllApplicationsCategory();
            FeaturedCategory = new FeaturedCategory();
            HomePageCategory = new DazzleHomePageCategory();
            StartMenuCategory = new StartMenuCategory();
        }

        /// <summary>
        /// Closes the app blade, the one pop-up the picker keeps open.
        /// </summary>
        public void ClearPopups()
        {
            HideBlade();
        }

        public void PrepareForClose()
        {
            ClearPopups();
            ClearSearch();
        }

        /// <summary>
        /// Rebuilds My Apps on the picker's thread, whichever thread asks.
        /// </summary>
        public void SafeRefreshMyAppsView()
        {
            _dispatcher.BeginInvoke(new Action(RefreshMyAppsView));
        }

        public void ClearSearch()
        {
            SearchText = "";
            SearchResultsFeaturedApps.Clear();
            SearchResultsOtherApps.Clear();
            SearchResultsState = ListState.ResourcesLoaded;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Dazzle.AppMonitor.Control;
using Dazzle.AppMonitor.Helper;
using Dazzle.Logger;
using Dazzle.Model;
using Dazzle.ResourceProvider;

namespace Dazzle.AppMonitor.WpfUi
{
    /// <summary>
    /// The view model of the native picker in the main window.
    /// </summary>
    public class RuntimeViewModel : BaseViewModel
    {
        private readonly Dispatcher _dispatcher;

        // The category last selected, unselected when another one is.
        private ResourceCategory _selected;

        // 1 while a rebuild is queued on the picker's thread.
        private int _refreshQueued;

        public RuntimeViewModel(IGlobalState mainState, Dispatcher dispatcher, WpfAppPicker window)
        {
            _dispatcher = dispatcher;
            MainState = mainState;
            Window = window;
            AllApplicationsCategory = new AllApplicationsCategory();
            FeaturedCategory = new FeaturedCategory();
            HomePageCategory = new DazzleHomePageCategory();
            StartMenuCategory = new StartMenuCategory();
            foreach (ResourceCategory category in new ResourceCategory[] { AllApplicationsCategory, FeaturedCategory, HomePageCategory, StartMenuCategory })
            {
                category.PropertyChanged += Category_PropertyChanged;
            }
            SetupDragAndDrop();
            // The picker shows the state as it is now and follows it: resources added or removed, and (below) each
            // resource's subscription state and display order.
            MainState.Resources.CollectionChanged += (sender, e) => SafeRefreshMyAppsView();
            SafeRefreshMyAppsView();
        }

        private void Resource_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "State" || e.PropertyName == "ServerState" || e.PropertyName == "DisplayOrder")
            {
                SafeRefreshMyAppsView();
            }
        }

        /// <summary>
        /// Fills what the picker shows from the program's state: the stores, the selected store's categories and
        /// resources, My Apps in their display order, and the search results.
        /// </summary>
        protected override void RefreshMyAppsView()
        {
            foreach (IResource resource in MainState.Resources)
            {
                resource.PropertyChanged -= Resource_PropertyChanged;
                resource.PropertyChanged += Resource_PropertyChanged;
            }
            Stores = new ObservableCollection<IUiProvider>(MainState.Providers.Select(p => new UiProvider(p)));
            // A store's categories list each parent path before its children ("A", "A\B").
            var root = new StoreTreeCategory();
            var tree = new Dictionary<string, StoreTreeCategory> { { "", root } };
            foreach (string path in MainState.Providers.Where(p => MainState.CurrentProvider == null || p == MainState.CurrentProvider).SelectMany(p => p.Categories).Distinct().OrderBy(c => c, StringComparer.Ordinal))
            {
                int cut = path.LastIndexOf('\\');
                var category = tree[path] = new StoreTreeCategory { Parent = tree[cut < 0 ? "" : path.Substring(0, cut)], Name = path.Substring(cut + 1), Path = path };
                category.Parent.Categories.Add(category);
                category.PropertyChanged += Category_PropertyChanged;
            }
            CategoriesTreeItems2 = root.Categories;
            ShowStoreResources();
            MyResources = new ObservableCollection<IResource>(MainState.Resources.Where(r => r.IsVisibleInMyAppsView()).OrderBy(r => r.DisplayOrder));
            StoreResourcesIsEmpty = StoreResources.Count == 0;
            MyResourcesIsEmpty = MyResources.Count == 0;
            UpdateHasRequests();
            Tracer.UI.Trace("RefreshMyAppsView stores={0} storeResources={1} myResources={2}", Stores.Count, StoreResources.Count, MyResources.Count);
        }

        /// <summary>
        /// The selected category's resources of the selected store, and the store's resources that match the search.
        /// </summary>
        private void ShowStoreResources()
        {
            var category = SelectedCategory as StoreTreeCategory;
            var storeResources = MainState.Resources.Where(r => r.IsVisibleInStoreView()).ToList();
            StoreResources = new ObservableCollection<IResource>(storeResources.Where(r => category == null || r.PublishedCategories.Any(c => (c + "\\").StartsWith(category.Path + "\\"))));
            SearchResultsFeaturedApps.Clear();
            SearchResultsOtherApps.Clear();
            foreach (IResource resource in storeResources.Where(r => SearchText != "" && r.FriendlyName.IndexOf(SearchText, StringComparison.CurrentCultureIgnoreCase) >= 0))
            {
                (resource.Recommended == RecommendedMode.Featured ? SearchResultsFeaturedApps : SearchResultsOtherApps).Add(resource);
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == SearchTextProperty)
            {
                ShowStoreResources();
            }
        }

        /// <summary>
        /// Selecting the start menu category shows My Apps alone; any other category opens the store's blade with its
        /// resources.
        /// </summary>
        private void Category_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var category = (ResourceCategory)sender;
            if (!category.IsSelected)
            {
                return;
            }
            if (_selected != null && _selected != category)
            {
                _selected.IsSelected = false;
            }
            _selected = category;
            SetSelectedCategory(category);
            if (category == StartMenuCategory)
            {
                HideBlade();
            }
            else
            {
                ShowStoreResources();
                OpenBlade();
            }
        }

        /// <summary>
        /// Moves a dropped My Apps resource to its place and keeps its display order. The dropped resource, and any
        /// resource before or after it that has no order or is out of order, get an order between their neighbours in
        /// the view, and those orders are saved.
        /// </summary>
        protected override void MoveResourceInView(IResource resource, IResource relativeTo, bool after)
        {
            int at = MyResources.IndexOf(resource);
            if (at < 0)
            {
                return;
            }
            MyResources.RemoveAt(at);
            int i = resource == relativeTo ? at : Math.Max(0, MyResources.IndexOf(relativeTo) + (after ? 1 : 0));
            MyResources.Insert(i, resource);
            OrderMarker before = OrderMarker.Zero;
            for (int k = 0; k < MyResources.Count; k++)
            {
                IResource r = MyResources[k];
                if (r == resource || r.DisplayOrder == null || r.DisplayOrder.CompareTo(before) <= 0)
                {
                    OrderMarker next = k + 1 < MyResources.Count ? MyResources[k + 1].DisplayOrder : null;
                    r.DisplayOrder = next != null && next.CompareTo(before) > 0 ? OrderMarker.Between(before, next) : before.Next;
                    Controller.SaveDisplayOrder(r);
                }
                before = r.DisplayOrder;
            }
        }

        protected override void UpdateHasRequests()
        {
            HaveRequests = MainState.Resources.Any(r => r.ServerState == ServerSubscriptionState.Pending);
        }

        /// <summary>
        /// Closes the app blade, the one pop-up the picker keeps open.
        /// </summary>
        public void ClearPopups()
        {
            HideBlade();
            StartMenuCategory.IsSelected = true;
        }

        public void PrepareForClose()
        {
            ClearPopups();
            ClearSearch();
        }

        /// <summary>
        /// Rebuilds My Apps on the picker's thread, whichever thread asks. One rebuild is queued at a time: the changes
        /// that ask before it runs (a sync's, a drop's) are all shown by it.
        /// </summary>
        public void SafeRefreshMyAppsView()
        {
            if (Interlocked.Exchange(ref _refreshQueued, 1) == 0)
            {
                _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    _refreshQueued = 0;
                    RefreshMyAppsView();
                }));
            }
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

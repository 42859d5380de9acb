using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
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
        }

        /// <summary>
        /// Fills what the picker shows from the program's state: the stores, the selected store's categories and
        /// resources, My Apps in their display order, and the search results.
        /// </summary>
        protected override void RefreshMyAppsView()
        {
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
        /// Moves a dropped My Apps resource to its place and keeps its display order.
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
            OrderMarker before = i > 0 ? MyResources[i - 1].DisplayOrder : null, next = i < MyResources.Count ? MyResources[i].DisplayOrder : null;
            resource.DisplayOrder = next != null ? OrderMarker.Between(before ?? OrderMarker.Zero, next) : before != null ? before.Next : resource.DisplayOrder;
            MyResources.Insert(i, resource);
            Controller.SaveDisplayOrder(resource);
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
        /// Rebuilds My Apps on the picker's thread, whichever thread asks.
        /// </summary>
        public void SafeRefreshMyAppsView()
        {
            _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(RefreshMyAppsView));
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

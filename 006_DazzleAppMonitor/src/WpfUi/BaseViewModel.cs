/*
 * Backs the WPF app picker screens with one view model that exposes dependency properties and
 * change-notifying properties for the store, my-apps and search result collections, category
 * selection, blade visibility and menu visibility. Menu visibility is derived from the global
 * state. User actions such as subscribe, launch, cancel download, reconnect and log on or off are
 * forwarded to the static Controller. Removal fades, the icon that flies from a tile to the
 * playlist panel, and drops onto that panel are driven here. The drop reaches virtual hooks that
 * subclasses override. Window must be assigned before any of these effects or DOM lookups run,
 * because they reach through Window.Root.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using Dazzle.Model;
using Dazzle.Credentials;
using Dazzle.ResourceProvider;
using Dazzle.Logger;
using Dazzle.LaunchUtils;
using Dazzle.AppMonitor.Control;
using Dazzle.AppMonitor.Helper;
using Image = System.Windows.Controls.Image;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
namespace Dazzle.AppMonitor.WpfUi
{
    /// <summary>
    /// The central WPF view model class. Dependency properties are declared in this class which are shared across all WPF user interfaces (but not across different application picker implementations)
    /// </summary>
    public class BaseViewModel : DependencyObject, INotifyPropertyChanged
    {
        /*
         * Dependency properties
         */

        public static readonly DependencyProperty SelectedAppProperty =
            DependencyProperty.Register("SelectedApp", typeof(IResource), typeof(BaseViewModel), new UIPropertyMetadata(null));

        /// <summary>
        /// Starts in the Apps view. Each change runs OnViewTypeChanged, which hands off to the
        /// instance's virtual OnViewChanged, so switching views collapses the blade by default.
        /// </summary>
        public static readonly DependencyProperty ViewTypeProperty =
            DependencyProperty.Register("ViewType", typeof(ViewType), typeof(BaseViewModel), new UIPropertyMetadata(ViewType.Apps, OnViewTypeChanged));

        public static readonly DependencyProperty AllowAddRemoveStoresProperty =
            DependencyProperty.Register("AllowAddRemoveStores", typeof(bool), typeof(BaseViewModel), new UIPropertyMetadata(false));


        public static readonly DependencyProperty AddAccountPanelEnableProperty =
            DependencyProperty.Register("AddAccountPanelEnable", typeof(bool), typeof(BaseViewModel), new UIPropertyMetadata(false));

        /// <summary>
        /// This is the only boolean panel flag here that starts enabled; the add-account panel and
        /// the store add/remove flag start false.
        /// </summary>
        public static readonly DependencyProperty OKPanelEnableProperty =
            DependencyProperty.Register("OKPanelEnable", typeof(bool), typeof(BaseViewModel), new UIPropertyMetadata(true));
    
        /// <summary>
        /// The default is an empty string, so an untouched search box reads as "" rather than null.
        /// </summary>
        public static readonly DependencyProperty SearchTextProperty =
            DependencyProperty.Register("SearchText", typeof(string), typeof(BaseViewModel), new UIPropertyMetadata(""));

        private bool _ShowSearchResults;
        /// <summary>
        /// Plain CLR property rather than a dependency property, so bindings learn of changes
        /// through PropertyChanged, which is raised only when the value actually changes.
        /// </summary>
        public bool ShowSearchResults
        {
            get { return _ShowSearchResults; }
            set
            {
                if (_ShowSearchResults != value)
                {
                    _ShowSearchResults = value;
                    OnPropertyChanged("ShowSearchResults");
                    // Only the switch to true has a side effect. Turning search results off leaves
                    // the blade as it is, so it does not reopen by itself.
                    if (_ShowSearchResults)
                    {
                        HideBlade(); // hide the app blade when we search
                    }
                }
            }
        }

        /// <summary>
        /// Setting StoreAppListVisibility to Visible fires OnStoreAppListVisibilityChanged, which
        /// starts the fade-in storyboard. WPF runs that callback only on a real change, so calling
        /// this while already open does not replay the fade.
        /// </summary>
        public void OpenBlade()
        {
            AppBladeVisibility = Visibility.Visible;
            StoreAppListVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Closes the blade and resets the remembered category to the start menu category.
        /// </summary>
        public void HideBlade()
        {
            AppBladeVisibility = Visibility.Collapsed;
            StoreAppListVisibility = Visibility.Collapsed;
            // The field is written directly instead of going through SetSelectedCategory, so no
            // SelectedCategory notification is raised here; bindings keep showing the old category
            // until some other change notifies them.
            _SelectedCategory = StartMenuCategory;
        }


        /// <summary>
        /// Popup menu
        /// </summary>
        public void ToggleBlade()
        {

            // Toggling only has an effect in the Apps view; in any other view type the call does
            // nothing.
            if (ViewType == ViewType.Apps)
            {
                if (AppBladeVisibility == Visibility.Visible)
                {
                    HideBlade();
                }
                else
                {
                    OpenBlade();
                }

            }
        }

        /// <summary>
        /// The constructor sets this to true, so the left view starts collapsed even though the
        /// registered default is false.
        /// </summary>
        public bool LeftViewCollapsed
        {
            get { return (bool)GetValue(LeftViewCollapsedProperty); }
            set { SetValue(LeftViewCollapsedProperty, value); }
        }

        public static readonly DependencyProperty LeftViewCollapsedProperty =
            DependencyProperty.Register("LeftViewCollapsed", typeof(bool), typeof(BaseViewModel), new UIPropertyMetadata(false));


        /// <summary>
        /// Read by the MyResourcesIsEmpty setter when it works out ShowNoAppBtn, so it should be
        /// set before MyResourcesIsEmpty for that result to be current.
        /// </summary>
        public bool StoreResourcesIsEmpty
        {
            get { return (bool)GetValue(StoreResourcesIsEmptyProperty); }
            set { SetValue(StoreResourcesIsEmptyProperty, value); }
        }

        public bool ShowNoAppBtn
        {
            get { return (bool)GetValue(ShowNoAppBtnProperty); }
            set { SetValue(ShowNoAppBtnProperty, value); }
        }

        public static readonly DependencyProperty ShowNoAppBtnProperty =
            DependencyProperty.Register("ShowNoAppBtn", typeof(bool), typeof(RuntimeViewModel), new UIPropertyMetadata(false));
        public static readonly DependencyProperty StoreResourcesIsEmptyProperty =
            DependencyProperty.Register("StoreResourcesIsEmpty", typeof(bool), typeof(RuntimeViewModel), new UIPropertyMetadata(false));   


        /// <summary>
        /// Setting this through the CLR setter also recomputes ShowNoAppBtn. A binding or direct
        /// SetValue on the dependency property skips that step.
        /// </summary>
        public bool MyResourcesIsEmpty
        {
            get { return (bool)GetValue(MyResourcesIsEmptyProperty); }
            set 
            { 
                SetValue(MyResourcesIsEmptyProperty, value);
                // The "no apps" button appears only when the store has resources but the user has
                // none. For example, StoreResourcesIsEmpty false and value true gives true; an
                // empty store gives false. A later change to StoreResourcesIsEmpty alone does not
                // recompute it.
                ShowNoAppBtn = !StoreResourcesIsEmpty && value;
            }
        }

        public static readonly DependencyProperty MyResourcesIsEmptyProperty =
            DependencyProperty.Register("MyResourcesIsEmpty", typeof(bool), typeof(RuntimeViewModel), new UIPropertyMetadata(false));   
        

        /// <summary>
        /// These private registrations are reached only through the public CLR wrappers further
        /// down, which get and set the values.
        /// </summary>
        private static readonly DependencyProperty DownloadOverallProgressProperty =
            DependencyProperty.Register("DownloadOverallProgress", typeof(int), typeof(RuntimeViewModel), new UIPropertyMetadata(0));

        private static readonly DependencyProperty FeaturedCategoryProperty =
            DependencyProperty.Register("FeaturedCategory", typeof(FeaturedCategory), typeof(RuntimeViewModel), new UIPropertyMetadata());

        private static readonly DependencyProperty HomePageCategoryProperty =
            DependencyProperty.Register("HomePageCategoryProperty", typeof(DazzleHomePageCategory), typeof(RuntimeViewModel), new UIPropertyMetadata());

        private static readonly DependencyProperty StartMenuCategoryProperty =
            DependencyProperty.Register("StartMenuCategory", typeof(StartMenuCategory), typeof(RuntimeViewModel), new UIPropertyMetadata());

        private static readonly DependencyProperty StoresProperty =
            DependencyProperty.Register("Stores", typeof(ObservableCollection<IUiProvider>), typeof(RuntimeViewModel), new UIPropertyMetadata());

        private static readonly DependencyProperty StoreResourcesProperty =
            DependencyProperty.Register("StoreResources", typeof(ObservableCollection<IResource>), typeof(RuntimeViewModel), new UIPropertyMetadata());

        private static readonly DependencyProperty MyResourcesProperty =
            DependencyProperty.Register("MyResources", typeof(ObservableCollection<IResource>), typeof(RuntimeViewModel), new UIPropertyMetadata());

        private static readonly DependencyProperty SearchResultsFeaturedAppsProperty =
            DependencyProperty.Register("SearchResultsFeaturedApps", typeof(ObservableCollection<IResource>), typeof(RuntimeViewModel), new UIPropertyMetadata());

        private static readonly DependencyProperty SearchResultsOtherAppsProperty =
            DependencyProperty.Register("SearchResultsOtherApps", typeof(ObservableCollection<IResource>), typeof(RuntimeViewModel), new UIPropertyMetadata());

        private static readonly ObservableCollection<IResource> _EmptyCollection = new ObservableCollection<IResource>();

        /// <summary>
        /// Holds two slots, filled in the constructor with containers over the featured and the
        /// other search results, so one list control shows featured hits first and then the rest.
        /// The containers keep the instances they were given, so replacing either search collection
        /// through its setter would leave this list on the old collection; add to and clear the
        /// existing ones instead.
        /// </summary>
        private readonly CompositeCollection m_searchResultsBoth = new CompositeCollection(2);

        private static readonly DependencyProperty SearchResultsStateProperty =
            DependencyProperty.Register("SearchResultsState", typeof(ListState), typeof(RuntimeViewModel), new UIPropertyMetadata());

        /// <summary>
        /// Starts collapsed and has no change callback; OpenBlade, HideBlade and ToggleBlade are
        /// the code paths here that change it.
        /// </summary>
        private static DependencyProperty AppBladeVisibilityProperty =
            DependencyProperty.Register("AppBladeVisibility", typeof(Visibility), typeof(BaseViewModel), new UIPropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Registered read-only, so outside code cannot set it through the dependency property; the
        /// StoreAppListVisibility wrapper below writes it with this key. Becoming Visible triggers
        /// the fade-in of the icons view.
        /// </summary>
        private static readonly DependencyPropertyKey StoreAppListVisiblityProperty =
            DependencyProperty.RegisterReadOnly("StoreAppListVisibility", typeof(Visibility), typeof(BaseViewModel), new UIPropertyMetadata(Visibility.Collapsed, OnStoreAppListVisibilityChanged));

        
        
        /*
         * Instance Data 
         */
        public readonly ObservableCollection<IResource> NewlyAdded = new ObservableCollection<IResource>();

        /// <summary>
        /// Both positions start at 120, so CategoryMouseposY reads 0 until the first set.
        /// </summary>
        private double _Mousepos = 120;
        private double _prevMousePos = 120;

        /// <summary>
        /// The getter reports the latest position less 120. The setter keeps the previous value for
        /// ClickCat: setting 300 gives a getter of 180 and keeps 120 as the previous value.
        /// </summary>
        public double CategoryMouseposY
        {
            get { return _Mousepos - 120; }
            set 
            {
                _prevMousePos = _Mousepos;
                _Mousepos = value;
            }

        }
        /// <summary>
        /// True when the last set changed the stored position. Setting 300 after 120 gives true;
        /// setting 300 again gives false, because both stored values are then 300.
        /// </summary>
        public bool ClickCat
        {
            get { 
                if (_Mousepos != _prevMousePos) 
                { 
                    return true; 
                } 
                else 
                { 
                    return false; 
                } 
            }
        }
        
        
        
        private static void OnViewTypeChanged(DependencyObject a, DependencyPropertyChangedEventArgs b)
        {
            BaseViewModel vm = a as BaseViewModel;
            if (vm != null)
            {
                vm.OnViewChanged();
            }
        }

        /// <summary>
        /// Plays the "FadeInIconsView" storyboard from the window's resources each time the list
        /// becomes Visible. Window and its Root must already be set, because they are dereferenced
        /// before the storyboard lookup.
        /// </summary>
        private static void OnStoreAppListVisibilityChanged(DependencyObject a, DependencyPropertyChangedEventArgs b)
        {
            BaseViewModel vm = a as BaseViewModel;
            if (vm != null && (Visibility)b.NewValue == Visibility.Visible)
            {
                var stb = (Storyboard)vm.Window.Root.Resources["FadeInIconsView"];
                if (stb != null)
                {
                    stb.Begin();
                }
            }
        }
        /// <summary>
        /// When the blade stops being Visible, marks the start menu category selected, so
        /// StartMenuCategory must be assigned by then.
        /// </summary>
        private static void OnBladeVisibilityChanged(DependencyObject a, DependencyPropertyChangedEventArgs b)
        {
            BaseViewModel vm = a as BaseViewModel;
            if (vm != null && (Visibility)b.NewValue != Visibility.Visible)
            {
                vm.StartMenuCategory.IsSelected = true;
            }
        }

        /// <summary>
        /// Empty hook for subclasses that keep a separate my-apps view to rebuild.
        /// </summary>
        protected virtual void RefreshMyAppsView()
        {
        }

        /// <summary>
        /// The getter reads through the public DependencyProperty of the read-only key, and the
        /// setter must use the key itself, because a read-only property cannot be set by its plain
        /// identifier.
        /// </summary>
        public Visibility StoreAppListVisibility
        {
            get { return (Visibility) GetValue(StoreAppListVisiblityProperty.DependencyProperty); }
            set { SetValue(StoreAppListVisiblityProperty, value); }
        }

        private ICollection _CategoriesTreeItems2;
        /// <summary>
        /// The protected setter raises PropertyChanged on every assignment, even when the same
        /// collection is assigned again.
        /// </summary>
        public ICollection CategoriesTreeItems2
        {
            get { return _CategoriesTreeItems2; }
            protected set
            {
                _CategoriesTreeItems2 = value;
                OnPropertyChanged("CategoriesTreeItems2");
            }
        }

        /// <summary>
        /// Default handling for a view change; subclasses that support more views override this.
        /// </summary>
        protected virtual void OnViewChanged()
        {
            // only the start menu view is supported
            HideBlade();

            StoreAppListVisibility = Visibility.Collapsed;
        }

        public bool HaveFeaturedApps
        {
            get { return (bool)GetValue(HaveFeaturedAppsProperty); }
            set { SetValue(HaveFeaturedAppsProperty, value); }
        }

        public static readonly DependencyProperty HaveFeaturedAppsProperty = DependencyProperty.Register("HaveFeaturedApps", typeof(bool), typeof(BaseViewModel), new UIPropertyMetadata(false));

        public bool HaveRequests
        {
            get { return (bool)GetValue(HaveRequestsProperty); }
            set { SetValue(HaveRequestsProperty, value); }
        }

        public static readonly DependencyProperty HaveRequestsProperty = DependencyProperty.Register("HaveRequests", typeof(bool), typeof(BaseViewModel), new UIPropertyMetadata(false));


        /// <summary>
        /// Do not call SelectedCategory = as an abstraction violation
        /// </summary>
        public ResourceCategory SelectedCategory
        {
            // Read-only on purpose; derived classes change it through SetSelectedCategory, which
            // raises the notification. HideBlade is the one place that resets the field quietly.
            get { return _SelectedCategory; }
        }

        // selected category tracking is per-GUI-page for a single view model
        private ResourceCategory _SelectedCategory;

        /// <summary>
        /// Raises PropertyChanged only when the reference actually changes, so assigning the
        /// current category again is silent.
        /// </summary>
        protected void SetSelectedCategory(ResourceCategory value)
        {
            if (_SelectedCategory != value)
            {
                _SelectedCategory = value;
                OnPropertyChanged("SelectedCategory");
            }
        }



        /// <summary>
        /// Called when the app picker is invoked. Refreshes the stores and selects the start menu category.
        /// </summary>
        public void ShowAppPicker()
        {
            // The UI state is set first. Then a passive refresh starts with credentials requested
            // only on demand, and its completion callback decides on a second refresh. Selecting
            // the start menu category at the end does not wait for either refresh.
            Controller.SetUIState(UIState.OpenAppPicker);

            Controller.Refresh(RefreshMode.Passive, CredUIMode.UserOnDemand, this.UserShowAPOnComplete, UserIntent.FirstRun);

            StartMenuCategory.IsSelected = true;
        }

        /// <summary>
        /// Completion callback of the first refresh. It does nothing when refresh on startup is
        /// suppressed by configuration.
        /// </summary>
        private void UserShowAPOnComplete()
        {
            if (!Config.SuppressRefreshOnStartup)
            {
                // Both branches start a diagnostic refresh and differ only in the credential mode:
                // an X1 store on a non-server OS asks only on demand, while every other case,
                // including no current provider, always prompts.
                if (Controller.State.CurrentProvider != null && Controller.State.CurrentProvider.StoreType == StoreType.X1 && (!NativeMethods.IsOS(NativeMethods.OS_ANYSERVER)))//When Native mode and if there are no subscribed apps, no need to show the credential prompt
                {
                    Tracer.UI.Trace("Current Provider {0} is X1 Capable. Don't Prompt for credentials", Controller.State.CurrentProvider.ID);
                    Controller.Refresh(RefreshMode.Diagnostic, CredUIMode.UserOnDemand, null, UserIntent.FirstRun);
                }
                else
                {
                    // recall refresh with a blocking animation (to avoid issues with favorits TWI-31811) - this may change in the future
                    Controller.Refresh(RefreshMode.Diagnostic, CredUIMode.AlwaysPrompt, null, UserIntent.FirstRun);
                }

            }
        }

        protected virtual void UpdateHasRequests()
        {
        }

        /// <summary>
        /// Forwards to the controller's subscribe call. Unlike Subscribe, it does not touch
        /// NewlyAdded.
        /// </summary>
        public void Request(IResource resource)
        {
            Controller.Subscribe(resource);
        }

        public void CancelRequest(IResource resource)
        {
            Controller.CancelRequest(resource);
        }

        /// <summary>
        /// Subscribes through the controller and then checks NewlyAdded against the resource's
        /// resulting state; the animate flag is not read here.
        /// </summary>
        public void Subscribe(IResource resource, bool animate)
        {
            Controller.Subscribe(resource);
            UpdateNewlyAdded(resource);
            }

        /// <summary>
        /// Drops the resource from NewlyAdded only when its state is neither subscribed nor
        /// subscribing. The removal fires CollectionChanged, which in turn notifies
        /// NewlyAddedCount.
        /// </summary>
        private void UpdateNewlyAdded(IResource resource)
        {
            if (!SubscriptionStateUtils.IsLogicallySubscribedOrSubscribing(resource.State) && NewlyAdded.Contains(resource))
            {
                NewlyAdded.Remove(resource);
            }
        }

        /// <summary>
        /// Only writes a trace message; no tree item is looked up or flashed.
        /// </summary>
        private void FlashCategory(object targetCategoryData)
        {
            // not supported in the new UI
            Dazzle.Logger.Tracer.UI.Trace("Couldn't flash the tree view item because no item was found bound to {0} in the tree view.");
        }

        /// <summary>
        /// After the controller unsubscribes, the same NewlyAdded check runs, so a resource that is
        /// now unsubscribed leaves the highlight list.
        /// </summary>
        public void UnSubscribe(IResource resource)
        {
            
            Controller.Unsubscribe(resource);
            UpdateNewlyAdded(resource);

        }
        
        /// <summary>
        /// Launches through the controller with an empty string and null as the remaining
        /// arguments.
        /// </summary>
        public void LaunchApp(IResource resource)
        {
            Controller.Launch(resource, "", null);
        }

        /// <summary>
        /// Any running provider operation is cancelled first. Then exactly one state branch runs,
        /// checked in this order: a pending update selection is only cleared, an in-progress
        /// subscribe is marked not subscribed, and a fully subscribed resource is unsubscribed. A
        /// resource in none of these states only has its progress cancelled.
        /// </summary>
        public void CancelDownload(IResource resource)
        {
            if (resource.Progress != null)
            {
                // cancel any in progress provider operation
                resource.Progress.Cancel();
            }
            if (SubscriptionStateUtils.UpdateIsSelected(resource.State))
            {
                // if it is only selected
                // then just unflag it
                ResourceSubscriptionStateUtils.ClearFlag(resource, SubscriptionState.UpdateSelected);
            }
            else if (SubscriptionStateUtils.IsSubscribing(resource.State))
            {
                // if it is in progress then mark it back to not subscribed
                ResourceSubscriptionStateUtils.MarkNotSubscribed(resource);
            }
            else if (SubscriptionStateUtils.IsLogicallySubscribed(resource.State))
            {
                // if it is subscribed then try to unsubscribe it
                Controller.Unsubscribe(resource);
            }
        }

        public        void Refresh()
        {
        }

        /// <summary>
        /// The controller is given the underlying provider that the UI wrapper holds, not the
        /// wrapper itself.
        /// </summary>
        public void RefreshProvider(IUiProvider provider)
        {
            Controller.UserRequestedRefreshStart(provider.Provider);
        }

        public void Reconnect()
        {
            // Reconnects the provider sessions, passing true and recording the action as a manual
            // user intent.
            Controller.ReconnectProvidersSessions(true, UserIntent.Manual);
        }

        public void Disconnect()
        {
            Controller.DisconnectProvidersSessions();
        }

        public void LogOff()
        {
            // A fresh GUID string is generated for every log-off call, so no two calls pass the
            // same value.
            Controller.InitiateLogOff(true, Guid.NewGuid().ToString());
        }

        public void LogOn()
        {
            Controller.LogOn(true);
        }


        public void DownloadErrorCancel(IResource resource)
        {
            Controller.ClearDownloadErrors(resource);
        }

        public void DownloadErrorRetry(IResource resource)
        {
            Controller.RetryDownload(resource);
        }

        public void DownloadUpdate(IResource resource)
        {
            Controller.MarkForUpdate(resource);
        }

        public void DownloadPlugin(IResource resource)
        {
            Controller.DownloadPluginForResource(resource);
        }

        /// <summary>
        /// Thin forwarder to the shared Extensions helper with the same arguments.
        /// </summary>
        private void WarnNoClient(bool onlySome, string clientTypes)
        {
            Extensions.WarnNoClient(onlySome, clientTypes);
        }


        #region Ui Element Helpers

        /// <summary>
        /// Fades the element's opacity to zero over one second, then collapses it and removes the
        /// resource from the current view. With no element, the removal happens at once with no
        /// animation.
        /// </summary>
        protected void CollapseResourceAnimation(UIElement container, IResource resource)
        {
            if (container == null)
            {
                // some shell views rely on a transient element being added to the DOM and being subject to bindings - for these views we can skip the animation
                RemoveResourceFromCurrentViewWhereRequired(resource);
                return;
            }

            // Only the target value of 0 is given, so the fade starts from whatever opacity the
            // element has when the clock is applied.
            DoubleAnimation animation = new DoubleAnimation(0.0, new Duration(new TimeSpan(0, 0, 1)));
            var sb = animation.CreateClock();

            // Declared as null first so the lambda can refer to itself and unsubscribe from the
            // clock once it has run.
            EventHandler removeResourceFromView = null;
            removeResourceFromView = (_, __) =>
                {
                    container.Visibility = Visibility.Collapsed;
                    RemoveResourceFromCurrentViewWhereRequired(resource);
                    GraphicsGlitchAvoider.ResumeEffects();
                    sb.Completed -= removeResourceFromView;
                };

            sb.Completed += removeResourceFromView;
            // Effects are suspended before the fade starts and resumed only in the completion
            // handler, so the two calls stay paired for each fade.
            GraphicsGlitchAvoider.SuspendEffects();
            container.ApplyAnimationClock(UIElement.OpacityProperty, sb);
        }

        /// <summary>
        /// Default removes nothing; views that show a resource list differing from the bound
        /// collection override this.
        /// </summary>
        protected virtual void RemoveResourceFromCurrentViewWhereRequired(IResource resource)
        {
            // for views where the two are different this needs to be overriden, but this works for list views
        }

        /// <summary>
        /// Called by the drag-and-drop completion with the resource to move, its neighbour or null,
        /// and whether to place it after that neighbour; the default does nothing.
        /// </summary>
        protected virtual void MoveResourceInView(IResource resource, IResource relativeTo, bool after)
        {
            // this isn't implemented for list view since the control logically only has one way of
            // ordering things and here we want a different ordering
            // therefore we need to look for the specific element in the DOM to do more
        }


        /// <summary>
        /// Finds the first AnimatedWrapPanel under the belt and returns its visual child at the
        /// resource's index in the default collection view of MyResources. This works only while
        /// the panel's children follow the same order as that view. The result is null when there
        /// is no panel or the resource is not in the view.
        /// </summary>
        protected FrameworkElement GetMyAppsResourceDomElement(IResource resource)
        {
            AnimatedWrapPanel view = (AnimatedWrapPanel)Window.Root.UserControl.Belt.GetChildrenByType(typeof(AnimatedWrapPanel)).FirstOrDefault();
            if (view != null)
            {
                // iterate through to find the item
                var index = ((ListCollectionView)CollectionViewSource.GetDefaultView(MyResources)).IndexOf(resource);
                if (index == -1)
                {
                    return null;
                }
                return (FrameworkElement)VisualTreeHelper.GetChild(view, index);
            }
            return null;
        }

        /// <summary>
        /// Asks the first VirtualizingTilePanel under the window root for the container it
        /// generated for the resource. The result is null when there is no panel or no container
        /// exists for the item, such as when virtualization has not created it.
        /// </summary>
        protected FrameworkElement GetStoreResourceDomElement(IResource resource)
        {
            FrameworkElement domelement = null;

            VirtualizingTilePanel vview = (VirtualizingTilePanel)Window.Root.GetChildrenByType(typeof(VirtualizingTilePanel)).FirstOrDefault();
            if (vview != null)
            {
                var container = vview.ItemContainerGenerator.GetItemContainerGeneratorForPanel(vview).ContainerFromItem(resource) as FrameworkElement;
                if (container != null)
                {
                    domelement = container;
                }
            }
            return domelement;
        }




        #endregion




        /// <summary>
        /// Disconnect is disabled only when workspace control is on and its reconnect mode is None;
        /// in every other configuration it can execute.
        /// </summary>
        public void CommandBinding_CanDisconnect(CanExecuteRoutedEventArgs e)
        {
            if (Config.SupportWorkspaceControl && Config.WorkspaceControlReconnectMode == WhenToReconnectEnum.None)
            {
                // if workspace control is enabled but "Reconnect" button never reconnects
                // the "Disconnect" and "Reconnect" buttons don't make sense
                // so don't provide them!
                e.CanExecute = false;
                return;
            }

            e.CanExecute = true;
            return;
        }

        /// <summary>
        /// True as soon as any provider still has the default LastRefreshStatus; otherwise the
        /// credential manager decides. A null provider list skips the first check.
        /// </summary>
        private static bool HaveAnyCredentials(IEnumerable<IProvider> providers)
        {
            if (providers != null && providers.Any(p => p.LastRefreshStatus == default(LastRefreshStatus)))
            {
                return true;
            }
            return CredManager.HasAnyCreds(true);
        }


        /// <summary>
        /// The collections are created before the search containers take them, so SearchResultsBoth
        /// wraps these exact instances. The handler on the static DummyProgressInfo singleton is
        /// attached for the life of that singleton's event, so this instance stays referenced by
        /// it.
        /// </summary>
        public BaseViewModel()
        {
            LeftViewCollapsed = true;
            StoreResources = new ObservableCollection<IResource>();
            MyResources = new ObservableCollection<IResource>();

            SearchResultsFeaturedApps = new ObservableCollection<IResource>();
            SearchResultsOtherApps = new ObservableCollection<IResource>();

            var featured = new CollectionContainer();
            var others = new CollectionContainer();
            featured.Collection = SearchResultsFeaturedApps;
            others.Collection = SearchResultsOtherApps;

            // Featured results are added first, so they come before the other results in the
            // combined list.
            SearchResultsBoth.Add(featured);
            SearchResultsBoth.Add(others);

            SearchResultsState = ListState.ResourcesLoaded;

            Stores = new ObservableCollection<IUiProvider>();

            DummyProgressInfo.Singleton.PropertyChanged += DummyProgressInfo_PropertyChanged;          
            NewlyAdded.CollectionChanged += NewlyAdded_CollectionChanged;

            // Adding and removing stores is allowed for every configured AllowAddStore value
            // except Never.
            AllowAddRemoveStores = Config.AllowAddStore != Dazzle.AllowAddStore.Never;

        }


        /// <summary>
        /// Access to HideStoreMenu from XAML. Used to hide File - Stores Menu
        /// </summary>
        private bool _HideStoreMenu;
        /// <summary>
        /// Read from configuration on every get and never raises PropertyChanged, so bindings see
        /// only the value at the time they read it.
        /// </summary>
        public bool HideEditStoresMenu
        {
            get
            {
                return Config.HideEditStoresDialog;
            }
        }
        /// <summary>
        /// The configuration setting wins. When it is true, the getter always returns true,
        /// whatever was set locally. The setter still stores the value and notifies, which matters
        /// only once the configuration is false.
        /// </summary>
        public bool HideStoreMenu
        {
            get
            {
                if (Config.HideStoreMenu)
                    return Config.HideStoreMenu;
                else
                    return _HideStoreMenu;
            }
            set
            {
                if (_HideStoreMenu != value)
                {
                    _HideStoreMenu = value;
                    OnPropertyChanged("HideStoreMenu");
                }
            }
        }



        /// <summary>
        /// Menu highlighter
        /// </summary>
        private void NewlyAdded_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // NewlyAddedCount is derived from NewlyAdded, so every add, remove or clear has to
            // announce it here.
            OnPropertyChanged("NewlyAddedCount");
        }

        /// <summary>
        /// Runs on any property change of the dummy progress singleton. Once it reports not in
        /// progress while in the Apps view, each newly added resource still pointing at the dummy
        /// gets the null progress object, and the list is cleared, which also notifies
        /// NewlyAddedCount.
        /// </summary>
        private void DummyProgressInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!Dazzle.Model.DummyProgressInfo.Singleton.InProgress && ViewType == ViewType.Apps)
            {
                foreach (IResource resource in NewlyAdded)
                {
                    if (resource.Progress == Dazzle.Model.DummyProgressInfo.Singleton)
                    {
                        resource.Progress = Dazzle.Model.NullProgressInfo.Singleton;
                    }
                }
                NewlyAdded.Clear();
            }
        }

        private bool _HasExactlyOneStore;

        /// <summary>
        /// Change-notifying flag set from outside; PropertyChanged fires only when the value
        /// differs.
        /// </summary>
        public bool HasExactlyOneStore
        {
            get
            {
                return _HasExactlyOneStore;
            }
            set
            {
                if (_HasExactlyOneStore != value)
                {
                    _HasExactlyOneStore = value;
                    OnPropertyChanged("HasExactlyOneStore");
                }
            }
        }


        private bool _HasGotoAssist;

        /// <summary>
        /// Same pattern as HasExactlyOneStore: stored locally and notified only on an actual
        /// change.
        /// </summary>
        public bool HasGotoAssist
        {
            get
            {
                return _HasGotoAssist;
            }
            set
            {
                if (_HasGotoAssist != value)
                {
                    _HasGotoAssist = value;
                    OnPropertyChanged("HasGotoAssist");
                }
            }
        }

        public int NewlyAddedCount
        {
            get
            {
                return NewlyAdded.Count;
            }
        }

        /// <summary>
        /// Needs to be assigned before the fade callback, the DOM lookups, drag setup and the fly
        /// animation run, because all of them dereference Window.Root.
        /// </summary>
        public WpfAppPicker Window
        {
            get;
            set;
        }

        /// <summary>
        /// Occurs when the logo icon is clicked
        /// </summary>
        public event EventHandler LogoClicked;

        /// <summary>
        /// Raises LogoClicked only when a handler is attached, with empty event args.
        /// </summary>
        public void OnLogoClicked()
        {
            if (LogoClicked != null)
            {
                LogoClicked(this, new EventArgs());
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name if anyone is listening; the computed
        /// visibility properties below are never announced through it by this class.
        /// </summary>
        protected void OnPropertyChanged(string s)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(s));
            }

        }
        


        public Visibility UsernameTextBlockVisibility
        {
            get
            {
                
			// Visible only when MainState has at least one provider and at least one account is
			// logged on; a null or empty provider list collapses it.
			if (MainState.Providers != null && MainState.Providers.Count > 0 && MainState.IsAtLeastOneAccountLoggedOn)
                {
                    return Visibility.Visible;                   
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public string UserNameTextBlockText
        {
            get
            {
                return MainState.LoggedOnUser;
            }
        }
        /// <summary>
        /// Counts enabled providers from the controller's global state rather than from MainState.
        /// It is visible when no account is logged on and at least one provider is enabled; for
        /// example, two enabled providers and nobody logged on gives Visible.
        /// </summary>
        public Visibility LogonTextBlockVisibility
        {
            get
            {
                int enabledCount = 0;
                foreach (var p in ((IGlobalState)Dazzle.AppMonitor.Control.Controller.State).Providers)
                {
                    if (p.Enabled)
                    {
                        enabledCount++;
                    }
                }
                if (!MainState.IsAtLeastOneAccountLoggedOn && enabledCount > 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }
        public Visibility MenuTextBlockVisibility
        {
            get
            {
                // The inverse of having providers: visible when the controller's provider list is
                // null or empty, collapsed once any provider exists.
                if (((IGlobalState)Dazzle.AppMonitor.Control.Controller.State).Providers != null && ((IGlobalState)Dazzle.AppMonitor.Control.Controller.State).Providers.Count > 0)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }

            }
        }

        /// <summary>
        /// Shown only when workspace control is supported by configuration.
        /// </summary>
        public Visibility ReconnectMenuItemVisiblity
        {
            get
            {
                if (Config.SupportWorkspaceControl)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Always visible; whether Disconnect can run is decided by CommandBinding_CanDisconnect
        /// instead.
        /// </summary>
        public Visibility DisconnectMenuItemVisiblity
        {
            get
            {
                return Visibility.Visible;
            }
        }

        public Visibility LogOnMenuItemVisiblity
        {
            get
            {
                // Visible only when a primary account exists, it is not logged on, and at least
                // one other account is logged on; any other combination collapses the item.
                if ((!MainState.HasPrimaryAccount) || (MainState.IsPrimaryAccountLoggedOn) || (!MainState.IsAtLeastOneAccountLoggedOn))
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public string LogonPrimaryMenuText
        {
            get
            {
                // Fills the localized menu text with the primary store's name.
                return String.Format(Dazzle.AppMonitor.WpfUi.WpfAppPickerRes.Resource.Menu_LogOnPrimary, MainState.PrimaryStoreName);
            }
        }

        public Visibility LogOffMenuItemVisiblity
        {
            get
            {
                if (MainState.IsAtLeastOneAccountLoggedOn)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        private IGlobalState _mainState;

        /// <summary>
        /// Central property to access the app picker state
        /// </summary>
        public IGlobalState MainState
        {
            get { return _mainState; }
            set
            {
                if (_mainState != value)
                {
                    _mainState = value;
                    OnPropertyChanged("MainState");
                }
            }
        }


        /// <summary>
        /// The current search text in the search box. Never null (empty string if no text entered).
        /// </summary>
        public string SearchText
        {
            get { return (string)GetValue(SearchTextProperty); }
            set { SetValue(SearchTextProperty, value); }
        }

        /// <summary>
        /// The currently selected app in the app/shell views
        /// </summary>
        public IResource SelectedApp
        {
            get { return (IResource)GetValue(SelectedAppProperty); }
            set { SetValue(SelectedAppProperty, value); }
        }

        public ViewType ViewType
        {
            get { return (ViewType)GetValue(ViewTypeProperty); }
            set { SetValue(ViewTypeProperty, value); }
        }

        public bool AllowAddRemoveStores
        {
            get { return (bool)GetValue(AllowAddRemoveStoresProperty); }
            set { SetValue(AllowAddRemoveStoresProperty, value); }
        }

        public bool AddAccountPanelEnable
        {
            get { return (bool)GetValue(AddAccountPanelEnableProperty); }
            set { SetValue(AddAccountPanelEnableProperty, value); }
        }

        public bool OKPanelEnable
        {
            get { return (bool)GetValue(OKPanelEnableProperty); }
            set { SetValue(OKPanelEnableProperty, value); }
        }

        /*
        * Category collections and the selected category
        */

        public AllApplicationsCategory AllApplicationsCategory { get; set; }

        public int DownloadOverallProgress
        {
            get { return (int)GetValue(DownloadOverallProgressProperty); }
            set { SetValue(DownloadOverallProgressProperty, value); }
        }

        public FeaturedCategory FeaturedCategory
        {
            get { return (FeaturedCategory)GetValue(FeaturedCategoryProperty); }
            set { SetValue(FeaturedCategoryProperty, value); }
        }

        public DazzleHomePageCategory HomePageCategory
        {
            get { return (DazzleHomePageCategory)GetValue(HomePageCategoryProperty); }
            set { SetValue(HomePageCategoryProperty, value); }
        }

        public StartMenuCategory StartMenuCategory
        {
            get { return (StartMenuCategory)GetValue(StartMenuCategoryProperty); }
            set { SetValue(StartMenuCategoryProperty, value); }
        }

        public ObservableCollection<IUiProvider> Stores
        {
            get { return (ObservableCollection<IUiProvider>)GetValue(StoresProperty); }
            set { SetValue(StoresProperty, value); }
        }

        
        /*
     * Content collections and the selected content
     */
        public ObservableCollection<IResource> StoreResources
        {
            get { return (ObservableCollection<IResource>)GetValue(StoreResourcesProperty); }
            set { SetValue(StoreResourcesProperty, value); }
        }

        public ObservableCollection<IResource> MyResources
        {
            get { return (ObservableCollection<IResource>)GetValue(MyResourcesProperty); }
            set { SetValue(MyResourcesProperty, value); }
        }

           /// <summary>
        /// Featured apps for the search results view
        /// </summary>
        public ObservableCollection<IResource> SearchResultsFeaturedApps
        {
            get { return (ObservableCollection<IResource>)GetValue(SearchResultsFeaturedAppsProperty); }
            set { SetValue(SearchResultsFeaturedAppsProperty, value); }
        }

        /// <summary>
        /// Normal apps (not featured) for the search results view
        /// </summary>
        public ObservableCollection<IResource> SearchResultsOtherApps
        {
            get { return (ObservableCollection<IResource>)GetValue(SearchResultsOtherAppsProperty); }
            set { SetValue(SearchResultsOtherAppsProperty, value); }
        }


        /// <summary>
        /// Fixed instance with no setter; see the field for how its two containers are filled.
        /// </summary>
        public CompositeCollection SearchResultsBoth
        {
            get { return m_searchResultsBoth; }
        }


        /// <summary>
        /// State of the search results
        /// </summary>
        public ListState SearchResultsState
        {
            get { return (ListState)GetValue(SearchResultsStateProperty); }
            set { SetValue(SearchResultsStateProperty, value); }
        }





        /// <summary>
        /// Written by OpenBlade and HideBlade; bindings to it are updated through the dependency
        /// property system.
        /// </summary>
        public Visibility AppBladeVisibility
        {
            get { return (Visibility)GetValue(AppBladeVisibilityProperty); }
            set { SetValue(AppBladeVisibilityProperty, value); }
        }


        #region Drag and Drop to my playlist

        /// <summary>
        /// Points the shared DragDrop instance at this window and hooks the drop and fly-to
        /// callbacks. Window must be set before this call. Dispose removes the drop handler and
        /// clears the window.
        /// </summary>
        protected void SetupDragAndDrop()
        {
            DragDrop.Instance.windowInstance = Window;
            DragDrop.Instance.Dropped += DragDrop_Completed;
            DragDrop.Instance.QueryFlyDropToPoint = QueryFlyDropToPoint;
        }

        private void CleanUpDragAndDrop()
        {
            DragDrop.Instance.Dropped -= DragDrop_Completed;
            DragDrop.Instance.windowInstance = null;
        }

        /// <summary>
        /// return true and set dest to handle the drop with a 'fly-under'
        /// return false to have the drop handled normally
        /// </summary>
        public bool QueryFlyDropToPoint(DragDropEvent e, out Point dest)
        {
            // Only drops on an AnimatedWrapPanel get the fly effect. The point returned is the
            // cursor's offset from the centre of the rounded gap, shifted up 16. For example,
            // cursor (200,150), rounded gap (160,100) and gap size 80x60 give (200-160-40,
            // 150-100-30-16) = (0,4).
            using (Tracer.DragDrop.Block("QueryFlyTo"))
            {
                try
                {
                    if (e.DestinationElement is AnimatedWrapPanel)
                    {
                        Tracer.DragDrop.Trace("Drag to WrapPanel --> In Folder");
                        AnimatedWrapPanel p = (AnimatedWrapPanel)e.DestinationElement;
                        Point eventPos = e.EventArgs.GetPosition(p);
                        Tracer.DragDrop.Trace("panel offset: {0},{1}", eventPos.X, eventPos.Y);
                        Tracer.DragDrop.Trace("gap pos     : {0},{1}", p.GapPosition.X, p.GapPosition.Y);
                        Tracer.DragDrop.Trace("rnd gap pos : {0},{1}", p.RoundedGapPostion.X, p.RoundedGapPostion.Y);
                        // screen points for visual effect are use the rounded global truncated gap position
                        dest = new Point(eventPos.X - p.RoundedGapPostion.X - (p.GapSize.Width / 2.0), eventPos.Y - p.RoundedGapPostion.Y - (p.GapSize.Height / 2.0) - 16);
                        
                        Tracer.DragDrop.Trace("gap mid     : {0},{1}", dest.X, dest.Y);
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while computing the point is logged and falls through to the
                    // normal, non-fly drop, so the out value is still assigned.
                    Tracer.UI.Error(ex, "Exception in QueryFlyToPoint - ignore");
                }

                Tracer.DragDrop.Trace("Drag to non-fly item");
                dest = new Point();
                return false;
            }
        }

        /// <summary>
        /// drag has completed with e
        /// set the visibility back to visible on the element being dragged if it was dropped on no target
        /// if the e.Target is a resource panel then move the resource in the view
        /// </summary>
        private void DragDrop_Completed(object sender, DragDropEvent e)
        {
            // Handles three kinds of drop. A drop on no target restores the dragged element's
            // parent, which was hidden while an overlay was dragged. A drop on the start menu
            // category is only traced. A drop on the wrap panel is turned into a move request.
            using (Tracer.DragDrop.Block("DragDrop Complete"))
            {
                if (e.Target == null)
                {
                    // dropped on the void not on valid target

                    // the item was 'dragged' as an overlay over the target element - set its visibility back to visible
                    ((FrameworkElement)VisualTreeHelper.GetParent(e.SourceElement)).Visibility = Visibility.Visible;
                }

                else if (e.Target is StartMenuCategory)
                {
                    Tracer.DragDrop.Trace("Drag to StartMenu Category");
                }
                else if (e.DestinationElement is AnimatedWrapPanel)
                {
                    Tracer.DragDrop.Trace("Drag to AnimatedWrapPanel");
                    var panel = (AnimatedWrapPanel)e.DestinationElement;
                    var idx = panel.GapIndex;
                    bool after;
                    var sourceResouce = (IResource)e.Source;
                    IResource moveTo = null;
                    // A gap index of zero or more means the drop goes after the resource at that
                    // child. For example, GapIndex 2 moves it after the resource shown by the
                    // third child. A negative index means before the first child, and an empty
                    // panel means no neighbour with after false.
                    if (idx >= 0)
                    {
                        var fe = panel.Children[idx] as FrameworkElement;
                        after = true;
                        if (fe != null)
                        {
                            moveTo = (IResource)fe.DataContext;
                        }
                    }
                    else
                    {
                        if (panel.Children.Count > 0)
                        {
                            var fe = panel.Children[0] as FrameworkElement;
                            after = false;
                            if (fe != null)
                            {
                                moveTo = (IResource)fe.DataContext;
                            }
                        }
                        else
                        {
                            moveTo = null;
                            after = false;
                        }
                    }
                    Tracer.UI.Trace("Drag {0} to idx {1} target={2} after={3}", e.Source, idx, moveTo, after);
                    // The panel's gap is closed by sizing it to zero before the move is requested.
                    panel.GapSize = new Size(0, 0);

                    MoveResourceInView(sourceResouce, moveTo, after);
                }
                else
                {
                    // should not happen - our code error because this is a target that the drag and drop code should not allow us to drop to
                    Tracer.DragDrop.AssertFailed("DragDrop to non playlist target.Type={0}", e.Target.GetType().Name);
                }
            }
        }

        /// <summary>
        /// Virtual so subclasses can add their own cleanup; the base only releases the
        /// drag-and-drop hooks.
        /// </summary>
        public virtual void Dispose()
        {
            CleanUpDragAndDrop();
        }

        #endregion

        /// <summary>
        /// Returns early if the resource is already subscribed or subscribing, or already flying;
        /// the flying list prevents a second flight for the same resource. If the screen points
        /// cannot be computed, the resource is subscribed right away without animation and taken
        /// off the flying list.
        /// </summary>
        internal void FlySubscribe(IResource resource, FrameworkElement fe, bool search)
        {
            if (SubscriptionStateUtils.IsLogicallySubscribedOrSubscribing(resource.State))
            {
            	return; 
            }

            if (flying.Contains(resource))
            {
                return;
            }
            else
            {
                flying.Add(resource);
            }

            Point srcPoint, destPoint;

            // calculate the start point of the flyover (centered over the tile)
            try
            {
                var newSearch = Window.Root.NewSearch;
                var LayoutRoot = Window.Root.LayoutRoot;
                var panel = (AnimatedWrapPanel)Window.Root.UserControl.Belt.GetChildrenByType(typeof(AnimatedWrapPanel)).FirstOrDefault();

                // calculate destination point (in playlist, usually)
                destPoint = panel.GetNextChildPosition(panel.Children.Count);
                // The destination is the slot after the panel's current last child, computed
                // before the placeholder is added and then mapped into the layout root's
                // coordinates.
                destPoint = panel.TransformToAncestor(LayoutRoot).Transform(destPoint);
                // Shifts the destination right by 30 and up by 69 (minus 128, plus 59).
                destPoint = new Point(destPoint.X + 30, destPoint.Y - 128  + 59);

                // Search results use a different chain of transforms for the start point: the
                // offset point is first mapped through the search box into the layout root, then
                // through the tile into the search results.
                if (search)
                {
                    var desttransform = newSearch.TransformToAncestor(LayoutRoot).Transform(new Point(30, -118));
                    srcPoint = fe.TransformToAncestor(Window.Root.SearchResults).Transform(desttransform);
                }
                else
                {
                    srcPoint = fe.TransformToAncestor(LayoutRoot).Transform(new Point(30, -118));
                }
            }
            catch (Exception ex)
            {
                Tracer.UI.Error(ex, "Got excception during fly calculations. Just subscribe");
                Subscribe(resource, true);
                flying.Remove(resource);
                return;
            }

            // A placeholder with infinite display order is added to MyResources so the panel
            // reserves the last slot while the icon flies. It is removed in the completion
            // callback just before the real subscribe.
            var dummy = new MarkerResource("placeholder");
            dummy.DisplayOrder = OrderMarker.Infinity;
            MyResources.Add(dummy);

            // we have to go up and over for the playlist case
            double splitPoint = 650; // I guess we need to somehow extract the y-coord
            // Because && binds tighter than ||, a search always takes one direct flight. Otherwise
            // a single flight is used only when the path crosses the 650 split from left to right.
            if (destPoint.X > splitPoint && srcPoint.X <= splitPoint || search)
            {
                // The cast applies before the multiply, so each pixel of distance costs 3 ms. For
                // example, from (100,400) to (800,50) the distance is about 782.6, which becomes
                // 782, giving 2346 ms.
                int ms = (int)Distance(srcPoint, destPoint) * 3; // Speed it up by factor of 3

                // overy one to the top - going over from left to top edge
                FlyOver(resource, srcPoint, destPoint, (_, __) =>
                    {
                        MyResources.Remove(dummy);
                        Subscribe(resource, true);
                        flying.Remove(resource);
                    }, ms);
            }
            else
            {
                // overy one to the top - going over from left to top edge
                Point midPoint = new Point(splitPoint, srcPoint.Y);
                int ms1 = (int)Distance(srcPoint, midPoint) * 3;
                int ms2 = (int)Distance(midPoint, destPoint) * 3;

                // the playlist listview is effecticely full width
                FlyOver(resource, srcPoint, midPoint, (a, __) => FlyUnder(resource, midPoint, destPoint, (_2, __2) =>
                    {
                        MyResources.Remove(dummy);
                        Subscribe(resource, true);
                        flying.Remove(resource);
                    }, ms2), ms1);
            }
        }

        /// <summary>
        /// Euclidean distance between the two points; for example, (0,0) to (3,4) gives 5.
        /// </summary>
        private static double Distance(Point srcPoint, Point destPoint)
        {
            double a = destPoint.Y - srcPoint.Y;
            double b = destPoint.X - srcPoint.X;
            return Math.Sqrt((b * b) + (a * a));
        }

        /// <summary>
        /// The over leg flies on the first fly canvas and grows the icon as it goes.
        /// </summary>
        private void FlyOver(IResource resource, Point srcPoint, Point destPoint, EventHandler onComplete, int time)
        {
            Fly(resource, srcPoint, destPoint, onComplete,  Window.Root.FlyIconCanvas1, true, time);
        }

        /// <summary>
        /// The under leg flies on the second fly canvas at the full 42 pixel size without scaling.
        /// </summary>
        private void FlyUnder(IResource resource, Point srcPoint, Point destPoint, EventHandler onComplete, int time)
        {
            Fly(resource, srcPoint, destPoint, onComplete, Window.Root.FlyIconCanvas2, false, time);
        }

        /// <summary>
        /// Adds a temporary image to the given canvas and animates its Canvas.Left and Canvas.Top
        /// from source to destination over the given time. When it finishes, the image is removed
        /// before onComplete runs, so a following leg starts after the previous icon is gone.
        /// </summary>
        private void Fly(IResource resource, Point srcPoint, Point destPoint, EventHandler onComplete, Canvas container, bool scale, int milliseconds)
        {
            var duration = System.TimeSpan.FromMilliseconds(milliseconds);
            var flyIcon = new Image();
            container.Children.Add(flyIcon);

            // The icon comes from the resource's 48 pixel image path. A missing path, or one the
            // converter cannot load, falls back to the placeholder image from the window
            // resources.
            if (resource.ImageFile48 == null)
            {
                var img = (BitmapImage)Window.Root.Resources["imgPlaceholder"];
                flyIcon.Source = img;
            }
            else
            {
                try
                {
                    flyIcon.Source = (ImageSource)new ImageSourceConverter().ConvertFromString(resource.ImageFile48);
                }
                catch (Exception)
                {
                    // on any exception (managed or not) use a default image
                    flyIcon.Source = (BitmapImage)Window.Root.Resources["imgPlaceholder"];
                }
            }

            flyIcon.Height = 20;
            flyIcon.Width = 20;
            // Each icon gets a distinct name from the running counter, so icons flying at the same
            // time do not share a name.
            flyIcon.Name = "fly" + flyno++;
            flyIcon.Visibility = Visibility.Visible;
            flyIcon.Opacity = 0.3;

            Storyboard sb = new Storyboard();
            var animateX = new DoubleAnimation()
            {
                From = srcPoint.X,
                To = destPoint.X,
                Duration = new Duration(duration)
            };

            // The target is set on the storyboard itself, so every child animation added below
            // acts on this icon.
            Storyboard.SetTarget(sb, flyIcon);
            Storyboard.SetTargetProperty(animateX, new PropertyPath(Canvas.LeftProperty));


            var animateY = new DoubleAnimation()
            {
                From = srcPoint.Y,
                To = destPoint.Y,
                Duration = new Duration(duration)
            };

            Storyboard.SetTargetProperty(animateY, new PropertyPath(Canvas.TopProperty));

            sb.Children.Add(animateX);
            sb.Children.Add(animateY);

            // Scaled flights grow the icon from 20 to 42 pixels over the same duration as the
            // move; unscaled ones jump straight to 42.
            if (scale)
            {
                var animateW = new DoubleAnimation()
                {
                    From = 20d,
                    To = 42,
                    Duration = new Duration(duration)
                };
                Storyboard.SetTargetProperty(animateW, new PropertyPath(Image.WidthProperty));

                var animateH = new DoubleAnimation()
                {
                    From = 20d,
                    To = 42,
                    Duration = new Duration(duration)
                };
                Storyboard.SetTargetProperty(animateH, new PropertyPath(Image.HeightProperty));

                sb.Children.Add(animateW);
                sb.Children.Add(animateH);

            }
            else
            {
                flyIcon.Height = 42;
                flyIcon.Width = 42;
            }


            sb.Completed += (a, __) =>
                {
                    container.Children.Remove(flyIcon);

                    if (onComplete != null)
                    {
                        onComplete(a, __);
                    }
                };

            // The canvas is passed as the containing object when the storyboard starts; the
            // animations already target the icon directly.
            sb.Begin(container);

        }
        /// <summary>
        /// Counter for name assignment to avoid collision
        /// </summary>
        private int flyno = 0;

        /// <summary>
        /// Resources whose fly animation is in progress; entries are removed in the completion
        /// callbacks or in the failure path of FlySubscribe.
        /// </summary>
        private IList<IResource> flying = new List<IResource>();

        /// <summary>
        /// Start the AppAssist resource if it exsists
        /// </summary>

        internal void GotoAssist()
        {
            // Launches the first subscribed resource in MainState whose keywords contain the
            // assist marker; if none matches, nothing happens.
            var assist = MainState.Resources.FirstOrDefault(rr => SubscriptionStateUtils.IsLogicallySubscribed(rr.State) && rr.Keywords != null && rr.Keywords.Contains("IsGotoAssist;"));
            if (assist != null)
            {
                Controller.Launch(assist, "", null);
            }
        }

    }
}

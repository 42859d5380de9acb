/*
 * Shows the user's apps as tiles in an AnimatedWrapPanel inside a ScrollViewer and keeps scrolling
 * aligned to whole rows of tiles. A mouse wheel notch, a drag near an edge or a resize moves the
 * scroll offset slightly, and each ScrollChanged event makes ExtendScroll move a few pixels at a
 * time toward the next row boundary through a 20 ms timer. Wheel and drag handlers share counters
 * that make each extra wheel notch slide one more row. The panel's top and bottom margins and a
 * gradient opacity mask cover the partial rows. Tile buttons launch or remove apps on the thread
 * pool, and drag events open a gap in the panel where an item would drop.
 */
using Dazzle.AppMonitor.Control;
using Dazzle.AppMonitor.WpfUi.UserControls;
using Dazzle.AppMonitor.WpfUi.ViewModel;
using Dazzle.AppMonitor.WpfUi.WpfUtils;
using Dazzle.Logger;
using Dazzle.AppMonitor.WpfUi.Windows.ResourceMessageBox;
using Dazzle.Install;
using Dazzle.Model;
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Dazzle.AppMonitor.WpfUi.UserControls
{
    public partial class MyAppsViewControl
    {
        /// <summary>
        /// In high contrast mode, replaces the app name foreground brush with the system window
        /// text brush. This is only checked once, when the control is constructed.
        /// </summary>
        public void _508ColorSetting()
        {
            if (System.Windows.Forms.SystemInformation.HighContrast)
            {
                this.Resources["DynamicForeGroundAppName"] = SystemColors.WindowTextBrush;
            }
        }

        /// <summary>
        /// The picker's view model, which the control gets as its data context.
        /// </summary>
        public RuntimeViewModel ViewModel
        {
            get { return DataContext as RuntimeViewModel; }
        }

        /// <summary>
        /// Drops a data context set on the control itself, so it takes the picker's.
        /// </summary>
        private void ClearDesignTimeData()
        {
            ClearValue(DataContextProperty);
        }

        /// <summary>
        /// The panel and scroller are found later, in LazyInit, because the template has not been
        /// built yet when the constructor runs.
        /// </summary>
        public MyAppsViewControl()
            : base()
        {
            this.InitializeComponent();

            this.ClearDesignTimeData();

            this.Loaded += MyAppsViewControl_Loaded;

            // LayoutUpdated fires on every layout pass and is never unhooked. After setup is done,
            // LazyInit only runs its cheap null and flag checks.
            this.LayoutUpdated += MyAppsViewControl_LayoutUpdated;
            this._508ColorSetting();
        }

        private void MyAppsViewControl_LayoutUpdated(object sender, EventArgs e)
        {
            LazyInit();
        }

        private void MyAppsViewControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.LazyInit();
            this.animatedwrappanel.MouseWheel += OnMouseWheel;
        }

        /// <summary>
        /// Finds the AnimatedWrapPanel and the ScrollViewer above it, then sets up the timer and
        /// scroller events once. When the scroller first has a non-zero size, it sets the row
        /// margins without animation. Each step waits until what it needs exists, so it is safe to
        /// call again.
        /// </summary>
        private void LazyInit()
        {
            if (this.animatedwrappanel == null)
            {
                this.animatedwrappanel = (AnimatedWrapPanel)
                  XAMLUtils.GetChildrenByType(this, typeof(AnimatedWrapPanel))
                           .FirstOrDefault()
                  ;
            }
            if (this.scroller == null && this.animatedwrappanel != null)
            {
                // VerticalScrollBarVisibility set on FlowListView doesn't work.
                // (probably because of the virtualizing panel it uses by default.)
                // So put it in a ScrollBar
                this.scroller =
                  (ScrollViewer)
                    XAMLUtils.GetAncestor(
                      this.animatedwrappanel,
                      typeof(ScrollViewer),
                      this);

                this.autoScrollTimer.Interval = TimeSpan.FromMilliseconds(20);
                // The timer handles one step at a time. It stops itself and moves to autoScrollTo,
                // and the ScrollChanged that follows calls ExtendScroll, which plans the next step
                // or ends the scroll.
                this.autoScrollTimer.Tick += (_, __) =>
                {
                    autoScrollTimer.Stop();
                    this.ShowFadedEdges(isMoving: false);
                    this.scroller.ScrollToVerticalOffset(this.autoScrollTo);
                };
                this.scroller.SizeChanged += Scroller_SizeChanged;
                this.scroller.PreviewMouseDown += Scroller_MouseDown;
                this.scroller.PreviewMouseUp += Scroller_MouseUp;
                this.scroller.ScrollChanged += Scroller_ScrollChanged;
            }
            // avoidInitSizeGlitch makes this first sizing happen only once. After that, sizing
            // comes from Scroller_SizeChanged, which animates it.
            if (!this.avoidInitSizeGlitch &&
                this.scroller != null &&
                this.scroller.ActualWidth != 0 &&
                this.scroller.ActualHeight != 0 &&
                this.scroller != null)
            {
                this.avoidInitSizeGlitch = true;
                DoResize(new Size(this.scroller.ActualWidth, this.scroller.ActualHeight), animate: false);
            }
        }

        private bool avoidInitSizeGlitch = false;

        /// <summary>
        /// Replaces the normal wheel scrolling. Each notch in the same direction adds one to
        /// mouseWheelCount. A notch in the other direction starts a new count of one.
        /// </summary>
        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
            if (Math.Sign(e.Delta) == this.mouseWheelDirection)
            {
                this.mouseWheelCount += 1;
            }
            else
            {
                this.mouseWheelCount = 1;
                this.mouseWheelDone = 0;
                this.mouseWheelDirection = Math.Sign(e.Delta);
            }

            // Moves the offset by only one pixel, against the wheel delta, so a positive delta
            // scrolls up. That small change raises ScrollChanged, and ExtendScroll then scrolls
            // the rest of the way to the row boundary.
            double desiredOffset = scroller.VerticalOffset - Math.Sign(e.Delta);
            Tracer.UI.Trace("OnMouseWheel scroll by {0} to {1}", Math.Sign(e.Delta), desiredOffset);
            this.scroller.ScrollToVerticalOffset(desiredOffset);
        }

        /// <summary>
        /// Launches the app bound to the clicked tile on the thread pool. If the tile is already
        /// launching, or is neither logically subscribed nor approved by the server, nothing
        /// happens.
        /// </summary>
        private void LaunchApp(object sender, RoutedEventArgs e)
        {
            try
            {
                Tracer.UI.Trace("Launching from Green UI");

                var button = e.OriginalSource as FrameworkElement;
                if (button == null) return;
                var dataContext = button.DataContext;

                if (dataContext == null) return;
                var resource = dataContext as IResource;
                if (resource == null) return;

                if (resource.IsLaunching) return;
                if (!SubscriptionStateUtils.IsLogicallySubscribed(resource.State) &&
                    !ServerSubscriptionStateUtils.IsApproved(resource.ServerState)) return;

                bool continueLaunch = true;

                // If the app's provider is disabled, the user is asked first. Only a DialogResult
                // of false cancels the launch, so a null result still goes ahead.
                if (!resource.Provider.Enabled)
                {
                    var frm = ResourceMessageBox.LaunchDisabledAppMakeEnabled(this.ViewModel.Window, resource, true);
                    frm.ShowDialog();
                    if (frm.DialogResult == false) continueLaunch = false;

                    if (continueLaunch && frm.CheckBoxChecked == true)
                    {
                        // Get all the resources belong to this provider, and enable the FTA for them.
                        foreach (var aResource in Controller.State.Resources.Where(resourcex => resourcex.State.IsLogicallySubscribed() && resourcex.Provider != null && resourcex.Provider.ID == resource.Provider.ID))
                        {
                            // When the check box is ticked, every logically subscribed resource
                            // with the same provider ID has its DiscoveredInvisible flag cleared
                            // and FTA enabled, and then the provider is refreshed.
                            aResource.ClearFlag(SubscriptionState.DiscoveredInvisible);
                            InstallAPI.EnableFTA(aResource);
                        }

                        //Enable the provider
                        resource.Provider.EnabledUserOverride = true;

                        Controller.Refresh(RefreshMode.Local, CredUIMode.Interactive, null, UserIntent.Explicit, resource.Provider);
                    }
                }

                if (!continueLaunch) return;

                // Marked before it is queued, so another click that comes in during the launch
                // returns early at the IsLaunching check.
                resource.IsLaunching = true;
                ThreadPool.QueueUserWorkItem(_ => Controller.Launch(resource, ""));
            }
            catch (Exception ex)
            {
                // Errors are only logged, so a failed launch never reaches the dispatcher.
                Tracer.Launch.Error(ex, "unexpected error from launch in UI code (ignore)");
            }
        }

        /// <summary>
        /// Unsubscribes the clicked tile's resource on the thread pool, but only if it reports
        /// CanUnSubscribe.
        /// </summary>
        private void RemoveApp(object sender, RoutedEventArgs e)
        {
            var button = e.OriginalSource as FrameworkElement;
            if (button == null) return;
            var dataContext = button.DataContext;

            if (dataContext == null) return;
            var resource = dataContext as IResource;
            if (resource == null) return;

            if (!resource.CanUnSubscribe) return;

            ThreadPool.QueueUserWorkItem(_ => Controller.Unsubscribe(resource));
        }

        private void OnContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            ResourceContextMenuHelper.RemoveContextMenu(e);
        }

        /// <summary>
        /// The context menu is built when the right button is pressed, using the
        /// ContextMenuItemStyle resource, and it is removed again when it closes.
        /// </summary>
        private void OnPreviewRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ResourceContextMenuHelper.AttachContextMenu(this.Resources["ContextMenuItemStyle"] as Style, e);
        }

        /// <summary>
        /// Uses a direct cast, so the data context must be a RuntimeViewModel. Selecting its
        /// HomePageCategory moves the user to that category.
        /// </summary>
        private void GetMoreApps(object sender, MouseButtonEventArgs e)
        {
            ((RuntimeViewModel)this.DataContext).HomePageCategory.IsSelected = true;
        }

        private void GetMoreApps1(object sender, RoutedEventArgs e)
        {
            ((RuntimeViewModel)this.DataContext).HomePageCategory.IsSelected = true;
        }

        private void AnimatedWrapPanel_DragEnter(object sender, DragEventArgs e)
        {
            var panel = sender as AnimatedWrapPanel;
            if (panel != null)
            {
                var pt = e.GetPosition(panel);
                panel.GapPosition = pt;
                // The gap is one tile wide (126) and one row high.
                panel.GapSize = new Size(126, rowHeight);
                // Clearing dragScrolling lets AutoScrollOnDrag start a new scroll right away, even
                // if an earlier drag left it set.
                this.dragScrolling = false;
                this.AutoScrollOnDrag(panel, pt); // just in case
            }
        }

        private void AnimatedWrapPanel_DragOver(object sender, DragEventArgs e)
        {
            var panel = sender as AnimatedWrapPanel;
            if (panel != null)
            {
                var pt = e.GetPosition(panel);
                panel.GapPosition = pt;
                this.AutoScrollOnDrag(panel, pt);
            }
        }

        /// <summary>
        /// Scrolls while an item is dragged near the top or bottom edge by acting like one wheel
        /// notch. dragScrolling stays set until ExtendScroll reaches a row boundary, so repeated
        /// DragOver events do not start new scrolls on top of one another.
        /// </summary>
        private void AutoScrollOnDrag(AnimatedWrapPanel panel, Point pt)
        {
            Tracer.UI.Trace("AutoScrollOnDrag pt={0},{1}", pt.X, pt.Y);

            // I can't figure out how to get ScrollViewer to scroll
            // when there is an AnimatedWrapPanel that is a drag-drop target,
            // EXCEPT by artificially triggering it this way:
            if (this.dragScrolling) return;

            // The point is relative to the panel's content, so taking away the offset gives the
            // height inside the viewport.
            var y = pt.Y - this.scroller.VerticalOffset;
            if (y < panel.Margin.Top || y < AutoScrollMarginSize)
            {
                Tracer.UI.Trace("Scroll up on drag");
                this.mouseWheelCount = 1;
                this.mouseWheelDone = 0;
                this.mouseWheelDirection = -1;
                this.dragScrolling = true;
                // Clearing scrollerMouseDown keeps ExtendScroll from waiting for a mouse up,
                // because the pressed button during a drag is not the scrollbar being held.
                this.scrollerMouseDown = false;
                scroller.ScrollToVerticalOffset(scroller.VerticalOffset - 1);
            }
            else if (y > 
                       scroller.ActualHeight - (panel.Margin.Top+panel.Margin.Bottom) || 
                     y > scroller.ActualHeight - panel.Margin.Top - AutoScrollMarginSize)
            {
                // Near the bottom means within the panel's combined margins of the bottom, or
                // within its top margin plus AutoScrollMarginSize.
                Tracer.UI.Trace("Scroll down on drag");
                this.mouseWheelCount = 1;
                this.mouseWheelDone = 0;
                this.mouseWheelDirection = 1;
                this.dragScrolling = true;
                this.scrollerMouseDown = false;
                scroller.ScrollToVerticalOffset(scroller.VerticalOffset + 1);
            }
            else
            {
                // In the middle zone, dragScrolling is cleared so that reaching an edge later
                // starts a scroll again.
                dragScrolling = false;
            }

        }

        private void AnimatedWrapPanel_DragLeave(object sender, DragEventArgs e)
        {
            var panel = sender as AnimatedWrapPanel;
            if (panel != null)
            {
                // A zero size closes the gap.
                panel.GapSize = new Size(0, 0);
            }
        }

        private bool dragScrolling = false;
        /// <summary>
        /// Number of wheel notches in the current direction, and so the number of rows the slide
        /// should move.
        /// </summary>
        private double mouseWheelCount = 0;
        /// <summary>
        /// Number of row boundaries already reached in the current slide.
        /// </summary>
        private double mouseWheelDone = 0;
        /// <summary>
        /// Wheel direction as -1, 0 or 1, taken from the sign of the delta.
        /// </summary>
        private double mouseWheelDirection = 0;
        /// <summary>
        /// Set when a step is ready while the scrollbar is held. Scroller_MouseUp then starts the
        /// timer.
        /// </summary>
        private bool ScrollOnMouseUp = false;
        private const double AutoScrollMarginSize = 30;
        private AnimatedWrapPanel animatedwrappanel = null;
        private ScrollViewer scroller = null;
        private bool scrollerMouseDown = false;
        /// <summary>
        /// The offset the next timer tick scrolls to.
        /// </summary>
        private double autoScrollTo;

        /// <summary>
        /// Height of each row of app icons
        /// </summary>
        const double rowHeight = 148;

        private void Scroller_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            this.ExtendScroll(down: e.VerticalChange > 0);
        }

        /// <summary>
        /// Works out the next step toward a row boundary. Going down, it rounds the offset up to a
        /// multiple of rowHeight, but no further than the last offset that can be scrolled to.
        /// Going up, it rounds down. Each step is at most 6 × (mouseWheelCount + 1) pixels.
        /// </summary>
        private void ExtendScroll(bool down)
        {
            Tracer.UI.Trace("ExtendScroll down={0}", down);

            autoScrollTimer.Stop();

            double desiredOffset;
            if (down)
            {
                desiredOffset = Math.Ceiling(scroller.VerticalOffset / rowHeight) * rowHeight;
                desiredOffset = Math.Min(desiredOffset, scroller.ExtentHeight - scroller.ViewportHeight);
            }
            else
            {
                desiredOffset = Math.Floor(scroller.VerticalOffset / rowHeight) * rowHeight;
            }
            Tracer.UI.Trace("desiredOffset {0} vo={1} ex={2}", desiredOffset, scroller.VerticalOffset, scroller.ExtentHeight);
            double diff = desiredOffset - scroller.VerticalOffset;

            // For example, with an offset of 150, one notch down and a count of 1, the target is
            // 296 and the difference of 146 is cut to 12. The timer moves to 162, and the steps
            // repeat until 296.
            diff = Math.Sign(diff) * Math.Min(Math.Abs(diff), 6 * (this.mouseWheelCount + 1));
            if (diff == 0)
            {
                // When the offset is on a boundary and the notches are not all used up, a
                // one-pixel nudge starts the next row. So with three notches, the scroll slides
                // three rows.
                this.dragScrolling = false;
                // scroll finished naturally
                // implement the "slide" behavior
                if (this.mouseWheelCount > 0)
                {
                    this.mouseWheelDone++;
                    if (this.mouseWheelDone < this.mouseWheelCount)
                    {
                        // slide more in same direction
                        if (down && desiredOffset < scroller.ExtentHeight - scroller.ViewportHeight)
                        {
                            diff = 1;
                        }
                        else if (!down && desiredOffset > 0)
                        {
                            diff = -1;
                        }
                    }
                }
                // The slide is over, so the counters are reset and the edges fade back to hidden.
                if (diff == 0)
                {
                    // stop scroll count
                    this.mouseWheelCount = 0;
                    this.mouseWheelDone = 0;
                    this.autoScrollTo = desiredOffset;
                    this.ShowFadedEdges(isMoving: false);
                    return;
                }
            }

            // scroll animated
            ShowFadedEdges(isMoving: true);
            this.autoScrollTo = scroller.VerticalOffset + diff;
            // While the scrollbar is held down, moving it would fight the user, so the step is
            // kept for Scroller_MouseUp.
            if (!this.scrollerMouseDown)
            {
                this.autoScrollTimer.Start();
            }
            else
            {
                // user is dragging with mouse. wait until user lets go.
                this.ScrollOnMouseUp = true;
                return;
            }
        }


        /// <summary>
        /// Builds the opacity mask the first time and puts it on the second Grid inside the
        /// scroller. The top and bottom bands of the mask line up with the panel margins that
        /// DoResize sets. While scrolling, stop1 and stop4 turn black, so the partial rows show
        /// faded. At rest they become transparent within 300 ms, which hides those rows.
        /// </summary>
        private void ShowFadedEdges(bool isMoving)
        {
            // Fade opacity at top or bottom, at first and last partial rows
            // This effect follows the mouse wheel to preview the extra rows
            if (this.omask == null)
            {
                Tracer.UI.Trace("Create opacity mask on first use");
                this.omask = new LinearGradientBrush
                {
                    StartPoint = new Point(0, 0),
                    EndPoint = new Point(0, 1),
                };
                this.stop1 = new GradientStop(Colors.Transparent, 0); // top faded
                this.stop4 = new GradientStop(Colors.Transparent, 0); // bottom faded
                // Stops, in order: transparent at 0, stop1, black, black, stop4, transparent at 1.
                // Their indexes 1 to 4 are moved below.
                this.omask.GradientStops.Add(new GradientStop(Colors.Transparent, 0));
                this.omask.GradientStops.Add(this.stop1);
                this.omask.GradientStops.Add(new GradientStop(Colors.Black, 0));
                this.omask.GradientStops.Add(new GradientStop(Colors.Black, 0));
                this.omask.GradientStops.Add(this.stop4);
                this.omask.GradientStops.Add(new GradientStop(Colors.Transparent, 1));
                ((Grid)XAMLUtils.GetChildrenByType(this.scroller, typeof(Grid)).Skip(1).FirstOrDefault()).OpacityMask = this.omask;
            }

            // Calculate Y offsets in the opacity mask
            double h = scroller.ActualHeight;
            // rows is the fraction of the height taken by whole rows. For a height of 400: two
            // rows give 296 ÷ 400 = 0.74, so y1 = 0.13, and the bands are 0 to 0.13 and 0.87 to 1.
            double rows = Math.Floor(h / rowHeight) * rowHeight / h;
            double y1 = (1-rows)/2;
            this.omask.GradientStops[1].Offset = y1;
            this.omask.GradientStops[2].Offset = y1;
            this.omask.GradientStops[3].Offset = 1-y1;
            this.omask.GradientStops[4].Offset = 1-y1;

            if (isMoving)
            {
                // Make the fades opaque in both fade areas
                var clock = new ColorAnimation(Colors.Black, TimeSpan.Zero, FillBehavior.HoldEnd).CreateClock();
                stop1.ApplyAnimationClock(GradientStop.ColorProperty, clock);
                var clock2 = new ColorAnimation(Colors.Black, TimeSpan.Zero, FillBehavior.HoldEnd).CreateClock();
                stop4.ApplyAnimationClock(GradientStop.ColorProperty, clock2);
            }
            else
            {
                // Make the fades transparent in both fade areas
                var clock = new ColorAnimation(Colors.Transparent, TimeSpan.FromMilliseconds(300), FillBehavior.HoldEnd).CreateClock();
                stop1.ApplyAnimationClock(GradientStop.ColorProperty, clock);
                var clock2 = new ColorAnimation(Colors.Transparent, TimeSpan.FromMilliseconds(300), FillBehavior.HoldEnd).CreateClock();
                stop4.ApplyAnimationClock(GradientStop.ColorProperty, clock2);
            }
        }

        private System.Windows.Threading.DispatcherTimer autoScrollTimer = new System.Windows.Threading.DispatcherTimer();

        private LinearGradientBrush omask;
        private GradientStop stop1;
        private GradientStop stop4;

        private void Scroller_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.DoResize(e.NewSize, animate: true);
        }

        /// <summary>
        /// Sets the top and bottom margins to half the height left over after whole rows. For a
        /// height of 400 that is (400 − 296) ÷ 2 = 52. When the animation ends, ExtendScroll(down:
        /// false) snaps the offset back to a row boundary.
        /// </summary>
        private void DoResize(Size newSize, bool animate)
        {
            this.mouseWheelDone = 0;
            this.mouseWheelCount = 0;

            var oldMargin = this.animatedwrappanel.Margin;
            var minSizeToFitOneRow = Math.Floor(newSize.Height / rowHeight) * rowHeight;
            var sizeHasFractionalRow = (newSize.Height - minSizeToFitOneRow);
            var newTopAndBottomMargin = sizeHasFractionalRow / 2;
            var extendedMargin = new Thickness(oldMargin.Left,
              newTopAndBottomMargin,
              oldMargin.Right,
              newTopAndBottomMargin);

            // With HoldEnd, the animation clock keeps the margin value after it finishes.
            var da = new ThicknessAnimation(extendedMargin, animate ? TimeSpan.FromMilliseconds(300) : TimeSpan.Zero, FillBehavior.HoldEnd);
            var clock = da.CreateClock();
            EventHandler done = null;
            // The handler removes itself, so each clock runs this snap only once.
            done = (_, __) =>
            {
                Tracer.UI.Trace("SizeChanged animation done");

                this.ExtendScroll(down: false);
                clock.Completed -= done;
            };
            clock.Completed += done;
            Tracer.UI.Trace("Animate margin to {0} in {1}", newTopAndBottomMargin, animate ? TimeSpan.FromMilliseconds(300) : TimeSpan.Zero);
            this.animatedwrappanel.ApplyAnimationClock(FrameworkElement.MarginProperty, clock);
        }

        /// <summary>
        /// A left press on the scroller ends any wheel slide and marks the scrollbar as held.
        /// </summary>
        private void Scroller_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                this.mouseWheelDone = 0;
                this.mouseWheelCount = 0;
                this.scrollerMouseDown = true;
            }
        }

        private void Scroller_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                Tracer.UI.Trace("Scroller_MouseUp = left");
                this.scrollerMouseDown = false;
                // Starts the step that ExtendScroll kept while the thumb was being dragged, so the
                // view lines up with the rows again.
                if (this.ScrollOnMouseUp)
                {
                    Tracer.UI.Trace("Scroller_MouseUp - start timer");
                    // Out of alignment after scrollbar dragging, auto scroll again
                    this.ScrollOnMouseUp = false;
                    this.autoScrollTimer.Start();
                }
            }
        }
    }
}

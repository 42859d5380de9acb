/*
 * Runs a custom WPF drag and drop in which elements opt in through attached properties, and one
 * shared instance tracks the drag in progress while a snapshot of the dragged element follows the
 * cursor in the window's adorner layer. A left-button press on a drag source records the source
 * element, its DataContext and the start point. A mouse move past the system drag distance calls
 * OnDragStarted, which wraps the data under the "AppSubscription" format and blocks in the
 * platform DoDragDrop. While it blocks, target and window handlers move the flying icon and set
 * CanDrop, and a drop on a target builds a DragDropEvent and plays a fly or shrink storyboard
 * before raising Dropped. When DoDragDrop returns, a drag that never reached Dropping mode
 * animates the icon back to its source.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Documents;

using Dazzle.Logger;

namespace Dazzle.AppMonitor.WpfUi
{
    /// <summary>
    /// Derives from DependencyObject so the IsDragging property can be stored on the shared
    /// instance itself, besides the properties attached to elements.
    /// </summary>
    public class DragDrop : DependencyObject
    {
        //The drag and drop helper class

        static DragDrop _instance = null;

        /// <summary>
        /// Created on first access. Every attached-property callback subscribes the methods of this
        /// one instance, so all sources and targets share the drag state held in its fields.
        /// </summary>
        public static DragDrop Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DragDrop();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Setting true on a FrameworkElement hooks its left-button and move events so pressing and
        /// moving it can start a drag; setting false unhooks them.
        /// </summary>
        public static readonly DependencyProperty IsDragSourceProperty =
            DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, IsDragSourceChanged));

        /// <summary>
        /// Setting true turns on AllowDrop and hooks drop, enter, over and leave so the element
        /// accepts drags started by this helper.
        /// </summary>
        public static readonly DependencyProperty IsDropTargetProperty =
            DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, IsDropTargetChanged));

        /// <summary>
        /// Set true on a target while one of this helper's drags is over it, and back to false on
        /// leave or after a drop.
        /// </summary>
        public static readonly DependencyProperty CanDropProperty =
            DependencyProperty.RegisterAttached("CanDrop", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false));

        public static readonly DependencyProperty DroppingProperty =
            DependencyProperty.RegisterAttached("Dropping", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false));
        
        /// <summary>
        /// Chooses which element becomes the flying icon. None on the pressed element makes the
        /// press search its visual children for one marked otherwise. HideParent also collapses
        /// that element's visual parent while the icon is shown. Clone gets no handling beyond
        /// counting as non-None.
        /// </summary>
        public enum DraggedObjectBehaviourType
        {
            None,
            Clone,
            HideParent
        }

        public static readonly DependencyProperty DraggedObjectBehaviourProperty =
            DependencyProperty.RegisterAttached("DraggedObjectBehaviour", typeof(DraggedObjectBehaviourType), typeof(DragDrop), new UIPropertyMetadata(DraggedObjectBehaviourType.None));

        /// <summary>
        /// Kept on the singleton rather than on elements; true from OnDragStarted until
        /// OnDragFinished.
        /// </summary>
        public static readonly DependencyProperty IsDraggingProperty =
            DependencyProperty.RegisterAttached("IsDragging", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false));
        
        /// <summary>
        /// Raised after the drop animation ends, or at once when no animation can run. With an
        /// animation this can come after DragFinished, because the storyboard completes after
        /// DoDragDrop has returned.
        /// </summary>
        public event EventHandler<DragDropEvent> Dropped;
        public event EventHandler DragStarted;
        public event EventHandler DragFinished;

        /// <summary>
        /// Non-null from a press on a drag source until button up, drag end or drop completion.
        /// Target handlers use it to tell this helper's drags from other drags.
        /// </summary>
        private object draggedData = null;        

        private FrameworkElement draggedSourceElement = null;

        /// <summary>
        /// Window-relative point of the button press, the origin for the minimum drag distance
        /// test.
        /// </summary>
        private Point dragStartPoint;
        /// <summary>
        /// Window point the cancel animation returns to. Together with cursorOffsetOnIcon it puts
        /// the icon's top-left back on the source element's top-left.
        /// </summary>
        private Point dragCancelPoint;
        /// <summary>
        /// Last window point given to ShowDraggedAdorner, where a cancel animation starts from.
        /// </summary>
        private Point currentDragPoint;
        /// <summary>
        /// Point inside the icon kept under the cursor while dragging, and the scale centre of the
        /// shrink-on-drop animation.
        /// </summary>
        private Point cursorOffsetOnIcon;

        /// <summary>
        /// None allows a new drag to start. Dragging lasts from OnDragStarted until a drop.
        /// Dropping is set when a drop is animated, which stops OnDragFinished from also playing
        /// the cancel animation.
        /// </summary>
        public enum Mode
        {
            None,
            Dragging,
            Dropping
        }
        private Mode mode = Mode.None;

        /// <summary>
        /// Created lazily on the first drag-over of a drag, and cleared when detached or handed
        /// over to an animation.
        /// </summary>
        private FlyingIconAdorner draggedAdorner = null;

        /// <summary>
        /// Returning true with a point makes a drop fly the icon to that point. Returning false, or
        /// leaving QueryFlyDropToPoint null, plays the shrink animation instead.
        /// </summary>
        public delegate bool QueryFlyDropToPointDelegate(DragDropEvent evt, out Point flyTo);
        /// <summary>
        /// Supplies the coordinate space, AllowDrop setting, Resources and adorner root for every
        /// drag. OnDragStarted dereferences it, so it must be set before any drag.
        /// </summary>
        public Window windowInstance = null;

        public QueryFlyDropToPointDelegate QueryFlyDropToPoint = null;

        /// <summary>
        /// Changed through DragEnabled. While false, each mouse move discards any pending press, so
        /// no drag can start.
        /// </summary>
        private bool dragEnabled = true;

        //get value of is drag source
        public static bool GetIsDragSource(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsDragSourceProperty);
        }

        //set the value of is drag source
        public static void SetIsDragSource(DependencyObject obj, bool value)
        {
            obj.SetValue(IsDragSourceProperty, value);
        }

        //get value of is dop target
        public static bool GetIsDropTarget(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsDropTargetProperty);
        }

        //set the value of is drop target
        public static void SetIsDropTarget(DependencyObject obj, bool value)
        {
            obj.SetValue(IsDropTargetProperty, value);
        }

        //get the value of can drop
        public static bool GetCanDrop(DependencyObject obj)
        {
            return (bool)obj.GetValue(CanDropProperty);
        }

        //set the value of can drop
        public static void SetCanDrop(DependencyObject obj, bool value)
        {
            obj.SetValue(CanDropProperty, value);
        }

        //get the value of IsDropping
        public static bool GetDropping(DependencyObject obj)
        {
            return (bool)obj.GetValue(DroppingProperty);
        }

        //set the value of IsDropping
        public static void SetDropping(DependencyObject obj, bool value)
        {
            obj.SetValue(DroppingProperty, value);
        }

        //get value of IsDraggingProperty
        public static bool IsDoingDragDrop
        {
            get
            {
                return Instance.GetIsDragging();                
            }
        }

        public static DraggedObjectBehaviourType GetDraggedObjectBehaviour(DependencyObject obj)
        {
            return (DraggedObjectBehaviourType)obj.GetValue(DraggedObjectBehaviourProperty);
        }

        public static void SetDraggedObjectBehaviour(DependencyObject obj, DraggedObjectBehaviourType value)
        {
            obj.SetValue(DraggedObjectBehaviourProperty, value);
        }

        //get the value of IsDraggingProperty
        public bool GetIsDragging()
        {
            return (bool)(this.GetValue(IsDraggingProperty));
        }

        //set the value of IsDraggingProperty
        public void SetIsDragging(bool value)
        {
            this.SetValue(IsDraggingProperty, value);
        }

        //when IsDragSource is changed
        static void IsDragSourceChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Only FrameworkElements are wired up; on other objects the property is stored but has
            // no effect.
            FrameworkElement dragSource = obj as FrameworkElement;

            if (dragSource != null)
            {
                // The new value arrives boxed, so Object.Equals compares it with true. A change to
                // false removes the same singleton delegates that were added.
                if (Object.Equals(e.NewValue, true))
                {
                    dragSource.PreviewMouseLeftButtonDown += Instance.DragSource_PreviewMouseLeftButtonDown;
                    dragSource.PreviewMouseLeftButtonUp += Instance.DragSource_PreviewMouseLeftButtonUp;
                    dragSource.PreviewMouseMove += Instance.DragSource_PreviewMouseMove;
                }
                else
                {
                    dragSource.PreviewMouseLeftButtonDown -= Instance.DragSource_PreviewMouseLeftButtonDown;
                    dragSource.PreviewMouseLeftButtonUp -= Instance.DragSource_PreviewMouseLeftButtonUp;
                    dragSource.PreviewMouseMove -= Instance.DragSource_PreviewMouseMove;
                }
            }
        }

        //when IsDropTarget is changed
        static void IsDropTargetChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement dropTarget = obj as FrameworkElement;

            if (dropTarget != null)
            {
                if (Object.Equals(e.NewValue, true))
                {
                    // AllowDrop must be true for the platform to raise Drop, DragEnter, DragOver
                    // and DragLeave on the element at all.
                    dropTarget.AllowDrop = true;
                    // Despite their names these handlers are on the bubbling events. An inner
                    // target therefore gets them first and, by marking them handled, keeps outer
                    // targets and the window's handlers from running.
                    dropTarget.Drop += Instance.DropTarget_PreviewDrop;
                    dropTarget.DragEnter += Instance.DropTarget_PreviewDragEnter;
                    dropTarget.DragOver += Instance.DropTarget_PreviewDragOver;
                    dropTarget.DragLeave += Instance.DropTarget_PreviewDragLeave;                    
                }
                else
                {
                    dropTarget.AllowDrop = false;
                    dropTarget.Drop -= Instance.DropTarget_PreviewDrop;
                    dropTarget.DragEnter -= Instance.DropTarget_PreviewDragEnter;
                    dropTarget.DragOver -= Instance.DropTarget_PreviewDragOver;
                    dropTarget.DragLeave -= Instance.DropTarget_PreviewDragLeave;                    
                }
            }
        }

        void DragSource_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // sender is the element whose IsDragSource is set, which is not necessarily the
            // element under the cursor.
            draggedSourceElement = sender as FrameworkElement;
            if (null == draggedSourceElement)
            {
                return;
            }

            // The DataContext becomes the dragged data. A null DataContext leaves draggedData
            // null, so no drag starts from this press.
            draggedData = draggedSourceElement.DataContext;
            // Kept in window coordinates so HasMovedMinimumDragDistance and the adorner positions
            // share one space.
            dragStartPoint = e.GetPosition(windowInstance);
            // When the pressed element is unmarked, the first child yielded by
            // XAMLUtils.EnumerateVisualChildren that has a behaviour becomes the icon, held by its
            // centre.
            if (GetDraggedObjectBehaviour(draggedSourceElement) == DraggedObjectBehaviourType.None)
            {
                // try to find an adorner
                foreach (DependencyObject child in XAMLUtils.EnumerateVisualChildren(draggedSourceElement))
                {
                    FrameworkElement cfe = child as FrameworkElement;
                    if (cfe != null)
                    {
                        if (GetDraggedObjectBehaviour(cfe) != DraggedObjectBehaviourType.None)
                        {
                            draggedSourceElement = cfe;
                            Point pointOnIcon = e.GetPosition(child as IInputElement);
                            // dragStartPoint minus the cursor's position within the icon gives the
                            // icon's top-left in the window, and half its size moves that to the
                            // centre. For example, a start of (200,100), a point on the icon of
                            // (10,5) and a 40x20 icon give (210,105).
                            dragCancelPoint = new Point(dragStartPoint.X - pointOnIcon.X + cfe.ActualWidth / 2, dragStartPoint.Y - pointOnIcon.Y + cfe.ActualHeight / 2);
                            // The icon is held by its centre, for example (20,10) for that 40x20
                            // icon, which matches the cancel point above.
                            cursorOffsetOnIcon = new Point(cfe.ActualWidth / 2, cfe.ActualHeight / 2);
                            return;
                        }
                    }
                }
            }
            
            // Otherwise the pressed element is the icon, the cursor keeps its exact grab offset,
            // and the cancel point is the press point itself.
            cursorOffsetOnIcon = e.GetPosition(draggedSourceElement);
            dragCancelPoint = dragStartPoint;
        }

        void DragSource_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {            
            // A release before the drag distance is reached forgets the press.
            draggedData = null;
            mode = Mode.None;
        }

        public void DragEnabled(bool enabled)
        {
            dragEnabled = enabled;
        }

        void DragSource_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Clearing here rather than returning also discards a press made before dragging was
            // disabled.
            if(!dragEnabled)
            {
                draggedData = null;
                mode = Mode.None;
            }
            // mode must be None, so no new drag starts while a drop is still animating in Dropping
            // mode.
            if (draggedData != null && HasMovedMinimumDragDistance(sender,e) && e.LeftButton == MouseButtonState.Pressed && mode == Mode.None)
            {
                OnDragStarted(sender);
            }
        }

        bool HasMovedMinimumDragDistance(object sender, MouseEventArgs e)
        {
            Point dragStart = this.dragStartPoint;
            Point dragp = e.GetPosition(windowInstance);

            // Either axis alone is enough. With a threshold of 4, a move of 3 across and 4 down
            // passes on the vertical test.
            bool result = 
                (Math.Abs(dragp.X - dragStart.X)>= SystemParameters.MinimumHorizontalDragDistance)
                || (Math.Abs(dragp.Y - dragStart.Y) >= SystemParameters.MinimumVerticalDragDistance);

            return result;
        }

        void OnDragStarted(object sender)
        {
            // mode is set before the window handlers are hooked, which makes TopWindow_DragEnter
            // return early during this drag.
            mode = Mode.Dragging;
            SetIsDragging(true);

            FireDragStartedEvent();

            // Targets here read draggedData directly. The DataObject only carries the data through
            // the platform drag under this format name.
            DataObject dataObject = new DataObject("AppSubscription", draggedData);            
            
            // The window's own AllowDrop is saved and forced on so its drag handlers fire over
            // areas without a drop target, letting the icon follow the cursor anywhere in the
            // window.
            bool defaultDropMode = windowInstance.AllowDrop;
            windowInstance.AllowDrop = true;
            
            windowInstance.DragEnter += Instance.TopWindow_DragEnter;
            windowInstance.DragOver += Instance.TopWindow_DragOver;
            windowInstance.DragLeave += Instance.TopWindow_DragLeave;

            // Blocks until the drag ends by a drop or a cancel, running the target and window
            // handlers meanwhile; only the Move effect is offered.
            System.Windows.DragDrop.DoDragDrop((DependencyObject)sender, dataObject, DragDropEffects.Move);
            
            // Restored and unhooked after the blocking call so the window handlers act only during
            // this helper's drags.
            windowInstance.AllowDrop = defaultDropMode;
            windowInstance.DragEnter -= Instance.TopWindow_DragEnter;
            windowInstance.DragOver -= Instance.TopWindow_DragOver;
            windowInstance.DragLeave -= Instance.TopWindow_DragLeave;

            // common class-level cleanup for May or May not call the Drop event handler
            OnDragFinished();
        }

        void OnDragFinished()
        {
            // A drop has already switched mode to Dropping. Only a drag that ended without a drop,
            // and with an icon shown, animates back.
            if(mode == Mode.Dragging && draggedAdorner != null)
            {
                AnimateDragCancel();
            }

            SetIsDragging(false);
            FireDragFinishedEvent();
            // Cleared even while a drop animation is still running; its completion handler clears
            // it again.
            draggedData = null;
        }

        void DropTarget_PreviewDragEnter(object sender, DragEventArgs e)
        {
            // Only drags started by this helper move the icon and mark the target.
            if (draggedData != null)
            {
                ShowDraggedAdorner(e.GetPosition(windowInstance));
                SetCanDrop(sender as DependencyObject, true);
            }       

            // Marking the event handled keeps TopWindow_DragEnter from running for this target.
            e.Handled = true;
        }

        void DropTarget_PreviewDragOver(object sender, DragEventArgs e)
        {
            if (draggedData != null)
            {
                ShowDraggedAdorner(e.GetPosition(windowInstance));
                SetCanDrop(sender as DependencyObject, true);
            }

            // Marking the event handled stops it before TopWindow_DragOver, which would set the
            // effect to None and refuse the drop over this target.
            e.Handled = true;
        }

        void DropTarget_PreviewDrop(object sender, DragEventArgs e)
        {
            // Other drags and a null sender are ignored, but the event is still marked handled.
            if (draggedData != null && sender != null)
            {
                Size draggedElementSize;
                // The size falls back to 0x0 when no icon exists.
                if (draggedAdorner != null)
                {
                    draggedElementSize = new Size(draggedAdorner.ActualWidth, draggedAdorner.ActualHeight);
                }
                else
                {
                    draggedElementSize = new Size();
                }
                // The target element's DataContext becomes the event's Target.
                DragDropEvent dragDropEvent =
                    new DragDropEvent(draggedData, draggedSourceElement, (sender as FrameworkElement).DataContext, sender as FrameworkElement, e, draggedElementSize);

                // Dropped is raised from inside AnimateDropComplete, either at once or when its
                // storyboard ends.
                AnimateDropComplete(dragDropEvent);
                SetCanDrop(sender as DependencyObject, false);
            }

            e.Handled = true;
        }

        void AnimateDropComplete(DragDropEvent evt)
        {
            using (Tracer.DragDrop.Block("Animate compete"))
            {
                // Set first so that OnDragFinished, which runs once DoDragDrop returns, skips the
                // cancel animation.
                mode = Mode.Dropping;

                if (draggedAdorner == null)
                {
                    return;
                }

                try
                {
                    // Drop point relative to the icon's own origin, used to aim the fly animation.
                    Point dropPointOffset = evt.EventArgs.GetPosition(draggedAdorner);

                    // A zero height means the adorner has not been laid out, so there is nothing
                    // to animate and the drop completes at once.
                    if (draggedAdorner.ActualHeight == 0)
                    {
                        Tracer.DragDrop.Trace("!not yet realized adorner");
                        if (Dropped != null)
                        {
                            Dropped(this, evt);
                        }
                        mode = Mode.None;
                        RemoveDraggedAdorner();
                        return;
                    }

                    Point flyTo;
                    // The delegate gets the whole event, so it can decide per drop, from the data
                    // and the target, whether the icon flies to a point.
                    if(QueryFlyDropToPoint != null && QueryFlyDropToPoint(evt, out flyTo))
                    {
                        Tracer.DragDrop.Trace("Fly to point");
                        // The fly reuses the cancel storyboard and retargets its first two
                        // children, which must be DoubleAnimations, to the new offsets.
                        Storyboard dropAnim = windowInstance.Resources["DragDropCancelled"] as Storyboard;
                        if(dropAnim != null)
                        {
                            Tracer.DragDrop.Trace("flyto       : {0},{1}", flyTo.X, flyTo.Y);
                            Tracer.DragDrop.Trace("mouse adj   : {0},{1}", dropPointOffset.X, dropPointOffset.Y);
                            Tracer.DragDrop.Trace("adorner siz : {0},{1}", draggedAdorner.ActualWidth, draggedAdorner.ActualHeight);

                            // Worked example: flyTo (100,50), a drop point on the icon of (20,10)
                            // and a 40x30 icon give deltaX 80+20 = 100 and deltaY 40+15+10 = 65,
                            // so the animations run to -100 and -65.
                            double deltaX = flyTo.X - dropPointOffset.X;
                            double deltaY = flyTo.Y - dropPointOffset.Y;

                            // tweaks
                            deltaY += draggedAdorner.ActualHeight / 2; // offset form center of adorner
                            deltaX += draggedAdorner.ActualWidth / 2;
                            deltaY += 10; // jiggle to get it to fly into Icon
                            Tracer.DragDrop.Trace("delta        : {0},{1}", deltaX, deltaY);

                            Tracer.DragDrop.Trace("X fly={0} ad={1} delta={2}", flyTo.X, dropPointOffset.X , deltaX);
                            Tracer.DragDrop.Trace("Y fly={0} ad={1} delta={2}", flyTo.Y, dropPointOffset.Y , deltaY);

                            (dropAnim.Children[0] as DoubleAnimation).To = -deltaX;
                            (dropAnim.Children[1] as DoubleAnimation).To = -deltaY;
                                         

                            // The icon moves to a local and the field is cleared, so later drags
                            // create a fresh adorner and RemoveDraggedAdorner cannot detach this
                            // one mid-flight.
                            FlyingIconAdorner animatingAdorner = draggedAdorner;
                            draggedAdorner = null;

                        // subscribe to storyboard completion event
                        EventHandler completed = null;
                        // The handler unsubscribes itself because the storyboard is a shared
                        // window resource; a handler left attached would run again on a later
                        // animation.
                        completed = (_, __) =>
                        {
                            Tracer.UI.Trace(TraceKind.Event, "Fly Animation complete");
                            // do clean up
                            if(animatingAdorner != null) animatingAdorner.Detach();
                            dropAnim.Completed -= completed;
                            if (Dropped != null)
                            {
                                Dropped(this, evt);
                            }
                            draggedData = null;
                            mode = Mode.None;
                        };
                        dropAnim.Completed += completed;

                            Tracer.UI.Trace(TraceKind.Event, "Fly Animation start");

                            // Begin takes the icon's ContentControl as the containing object, so
                            // the storyboard's targets are resolved against that control.
                            dropAnim.Begin((FrameworkElement)animatingAdorner.ContentControl);
                        }
                        else
                        {
                            // Without the storyboard, the drop completes immediately with no
                            // animation.
                            Tracer.DragDrop.Trace("!No animation found");
                            if (Dropped != null)
                            {
                                Dropped(this, evt);
                            }
                            mode = Mode.None;
                            RemoveDraggedAdorner();
                        }
                    }
                    else
                    {
                        Tracer.DragDrop.Trace("Drop (shrink)");
                        Storyboard dropAnim = windowInstance.Resources["DragDropCompleted"] as Storyboard;
                        if (dropAnim != null)
                        {
                            // The shrink centres on the grab point instead of the content centre
                            // that MeasureOverride set.
                            draggedAdorner.ScaleCenter = cursorOffsetOnIcon;

                            // Unlike in the fly branch, draggedAdorner stays set until the
                            // completion handler runs.
                            FlyingIconAdorner animatingAdorner = draggedAdorner;
                            // subscribe to storyboard completion event
                            EventHandler completed = null;
                            completed = (_, __) =>
                            {
                                if(animatingAdorner != null)
                                {
                                    animatingAdorner.Detach();
                                    RemoveDraggedAdorner();
                                }
                                dropAnim.Completed -= completed;
                                if (Dropped != null)
                                {
                                    Dropped(this, evt);
                                }
                                draggedData = null;
                                draggedAdorner = null;
                                mode = Mode.None;
                            };
                            dropAnim.Completed += completed;

                            dropAnim.Begin((FrameworkElement)animatingAdorner.ContentControl);
                        }
                        else
                        {
                            Tracer.DragDrop.Trace("!No animation found");
                            if (Dropped != null)
                            {
                                Dropped(this, evt);
                            }
                            mode = Mode.None;
                            RemoveDraggedAdorner();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while animating logs the exception and ends the drop without
                    // raising Dropped.
                    Tracer.DragDrop.Error(ex, "Exception in drag drop");                    
                    mode = Mode.None;
                    RemoveDraggedAdorner();
                }
            }
        }

        void AnimateDragCancel()
        {
            Tracer.DragDrop.Trace("Animate cancel");
            // Nothing to animate when no icon was ever shown.
            if (draggedAdorner == null)
            {
                return;
            }

            try
            {
                Storyboard dropAnim = windowInstance.Resources["DragDropCancelled"] as Storyboard;
                if (dropAnim != null)
                {
                    // Worked example: a last drag point of (300,200) and a cancel point of
                    // (210,105) give targets of -90 and -95. The icon, placed at the cursor minus
                    // cursorOffsetOnIcon, lands back on the source element's top-left.
                    double deltaX = currentDragPoint.X - dragCancelPoint.X;
                    double deltaY = currentDragPoint.Y - dragCancelPoint.Y;

                    (dropAnim.Children[0] as DoubleAnimation).To = -deltaX;
                    (dropAnim.Children[1] as DoubleAnimation).To = -deltaY;

                    FlyingIconAdorner animatingAdorner = draggedAdorner;
                    draggedAdorner = null;

                    // subscribe to storyboard completion event
                    EventHandler completed = null;
                    completed = (_, __) =>
                    {
                        // Restores the parent that ShowDraggedAdorner collapsed once the icon is
                        // back.
                        if(GetDraggedObjectBehaviour(draggedSourceElement) == DraggedObjectBehaviourType.HideParent)
                        {
                            (VisualTreeHelper.GetParent(draggedSourceElement) as FrameworkElement).Visibility = Visibility.Visible;
                        }
                        if(animatingAdorner != null)
                        {
                            animatingAdorner.Detach();
                        }
                        mode = Mode.None;
                        dropAnim.Completed -= completed;
                    };
                    // Switching from Collapsed to Hidden gives the parent its layout space back
                    // while it stays invisible until the animation completes.
                    if (GetDraggedObjectBehaviour(draggedSourceElement) == DraggedObjectBehaviourType.HideParent)
                    {
                        (VisualTreeHelper.GetParent(draggedSourceElement) as FrameworkElement).Visibility = Visibility.Hidden;
                    }
                    dropAnim.Completed += completed;

                    dropAnim.Begin((FrameworkElement)animatingAdorner.ContentControl);
                }
                else
                {
                    // Without the cancel storyboard, the icon just disappears.
                    RemoveDraggedAdorner();
                    mode = Mode.None;
                }

            }
            catch
            {
                RemoveDraggedAdorner();
                mode = Mode.None;
            }
        }

        void DropTarget_PreviewDragLeave(object sender, DragEventArgs e)
        {
            if (draggedData != null)
            {
                // Clears the hover mark only for this helper's drags.
                SetCanDrop(sender as DependencyObject, false);
            }

            e.Handled = true;
        }

        void TopWindow_DragEnter(object sender,DragEventArgs e)
        {
            // OnDragStarted sets mode to Dragging before hooking this handler, so during those
            // drags entering the window does nothing here; DragOver still moves the icon.
            if(mode != Mode.None)
            {
                return;
            }
            ShowDraggedAdorner(e.GetPosition(windowInstance));
            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        void TopWindow_DragOver(object sender,DragEventArgs e)
        {
            // Runs only over areas that no drop target handled. Effects of None shows the no-drop
            // cursor there while the icon keeps following the cursor.
            ShowDraggedAdorner(e.GetPosition(windowInstance));
            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        void TopWindow_DragLeave(object sender,DragEventArgs e)
        {
            e.Handled = true;
        }

        void ShowDraggedAdorner(Point currentPosition)
        {
            // The icon is built on the first drag-over of a drag and reused until detached.
            if (draggedAdorner == null)
            {
                using(Tracer.DragDrop.Block("Create adorner"))
                {
                    UIElement rootVisual;
                    // The adorner layer comes from the window's Root element, read through the
                    // Root member for a WpfAppPicker and looked up by name otherwise.
                    if(windowInstance is WpfAppPicker)
                    {
                        rootVisual = (windowInstance as WpfAppPicker).Root;
                    }
                    else
                    {
                        rootVisual = windowInstance.FindName("Root") as UIElement;
                    }
                    AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(rootVisual);
                    var template = windowInstance.Resources["DragIconTemplate"] as ControlTemplate;

                    // snapshot the image of the folder icon
                    FrameworkElement snapshot = FlyingIconAdorner.SnapshotElement(draggedSourceElement);

                    // create an adorner to show the icon being dragged            
                    draggedAdorner =
                        new FlyingIconAdorner(snapshot,
                            template,
                            rootVisual,
                            adornerLayer);

                    // HideParent collapses the source's visual parent, so while dragging the
                    // flying snapshot is visible and the parent is not.
                    if (GetDraggedObjectBehaviour(draggedSourceElement) == DraggedObjectBehaviourType.HideParent)
                    {
                        (VisualTreeHelper.GetParent(draggedSourceElement) as FrameworkElement).Visibility = Visibility.Collapsed;
                    }
                }
            }

            // Saved for AnimateDragCancel, which animates from this point back to dragCancelPoint.
            currentDragPoint = currentPosition;

            // Keeps the grab point under the cursor. For example, a cursor at (300,200) with an
            // offset of (20,10) puts the icon's top-left at (280,190).
            draggedAdorner.SetPosition( currentPosition.X-cursorOffsetOnIcon.X,
                                        currentPosition.Y-cursorOffsetOnIcon.Y);
        }

        void RemoveDraggedAdorner()
        {
            // Does nothing when no icon exists, so repeated calls leave the state unchanged.
            if (draggedAdorner != null)
            {
                draggedAdorner.Detach();
                draggedAdorner = null;
            }
        }

        void FireDragStartedEvent()
        {
            if (DragStarted != null)
            {
                DragStarted(this,new EventArgs());
            }
        }

        void FireDragFinishedEvent()
        {
            if (DragFinished != null)
            {
                DragFinished(this,new EventArgs());
            }
        }

    }
}

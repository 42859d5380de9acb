using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Dazzle.Logger;

namespace Dazzle.AppMonitor.WpfUi
{
    /// <summary>
    /// Animates flying icons
    /// </summary>
    public static class FlyingIcons
    {
        // Declare the attached property.
        private static readonly DependencyProperty OriginProperty =
            DependencyProperty.RegisterAttached("Origin", typeof(object), typeof(FlyingIcons),
                new PropertyMetadata(null));

        // Declare the attached property.
        private static readonly DependencyProperty DestinationProperty =
            DependencyProperty.RegisterAttached("Destination", typeof(object), typeof(FlyingIcons),
                new PropertyMetadata(null));

        public static object GetOrigin(DependencyObject obj)
        {
            return obj.GetValue(OriginProperty);
        }

        public static void SetOrigin(DependencyObject obj, object value)
        {
            obj.SetValue(OriginProperty, value);
        }

        public static object GetDestination(DependencyObject obj)
        {
            return obj.GetValue(DestinationProperty);
        }

        public static void SetDestination(DependencyObject obj, object value)
        {
            obj.SetValue(DestinationProperty, value);
        }

        /// <summary>
        /// Animates one or more flying icons, provided the required parameters are supplied by the args parameter.
        /// </summary>
        /// <param name="args">An instance of FlyingIconArgs.
        /// For all functionality, the following arguments must be set:
        /// (the first three are derived from the Panel in your window, and the WpfUiPlayerVM in the Window's DataContext)
        ///     - IconVisualAncestor        The element containing the child icons we want to animate
        ///     - AdornerLayerRoot          The root level element to place adorner on (use one that won't get cleared or reparented,
        ///                                 e.g. a Panel in a Window)
        ///     - Destination               The element to animate to 
        /// And the two below come from the animated resources map:
        ///     - StoryboardForAnimation
        ///     - IconTemplateForAnimation
        /// 
        ///
        /// Additionally, If multiple icons were needed to be animated (i.e., args.MultipleIcons = true), the following is required:
        ///     - DataContextTargets        This is a list of dataContexts where we want to find items.  For example, if we have
        ///                                 3 items in the SLCollectionsPanel (i.e. "Action", "Comedy" and "Shopping") we would
        ///                                 supply a list of 3 display ids: "ac_id", "co_id" and "sh_id"
        ///     - IconTemplateForAnimation  The data template of the icon we want to match when searching the Origin visual tree.  For our
        ///                                 example, we would search for all items with "MediaLibraryIcon" as their template.
        ///!!! - StoryboardForAnimation    NOTE: The [From] value should be relative to the left top of your player, not the loaded element.
        ///                                 "0" - left;  "-400" -  right;  "400" - top;  "-400" bottom.
        ///
        ///To use this method, add the following to the call site in your class BEFORE the command/call to update visuals (recommend placing in the Notifier setter):
        ///                FlyingIconArgs args = new FlyingIconArgs
        ///                {
        ///                    IconVisualAncestor = media,
        ///                    AdornerLayerRoot = adornerRootVisualAncestor,
        ///                    Destination = destinationVisualAncestor,
        ///                    StoryboardForAnimation = (Storyboard)FindResource("ZoomIconStoryboard"),
        ///                    IconTemplateForAnimation = (DataTemplate)FindResource("MediaLibraryIcon"),
        ///                    AnimationCompleteCallback = () =>  DO_SOME_CALLBACK_LOGIC,
        ///                    // the below are only needed if you are animating multiple icons...
        ///                    DataContextTargets = Models.Content.Playlists.Select(p => p.Id).ToList(),
        ///                    MultipleIcons = true
        ///                };
        /// </param>
        public static void Animate(FlyingIconArgs args)
        {
            // A null args object counts as missing, so this also guards against being called with
            // nothing at all.
            if (RequiredArgsMissing(args))
            {
                Tracer.UI.AssertFailed("Missing arguments for fly icons");
                return;
            }

            // Destination is already known non-null here because RequiredArgsMissing checks it, so
            // the following null test never returns early.
            var destinationFrameworkElement = args.Destination;

            // destination isn't visible
            if (destinationFrameworkElement == null) return;

            // move destination to visible scrollviewer area
            destinationFrameworkElement.BringIntoView();

            // The layer is looked up on AdornerLayerRoot rather than on the icon so the flying
            // icon survives the icon's own panel being cleared or reparented.
            var adornerLayer = AdornerLayer.GetAdornerLayer(args.AdornerLayerRoot);

            if (args.MultipleIcons)
            {
                // Only descendants carrying the Origin attached property take part; any value,
                // even one not matching a target, makes an element a candidate.
                IEnumerable<FrameworkElement> frameworkElements =
                    XAMLUtils.FindChildrenWithProperty(args.IconVisualAncestor, OriginProperty);

                // With no DataContextTargets every marked descendant flies; an empty list filters
                // every one of them out.
                if (args.DataContextTargets != null)
                {
                    // Matching uses DataContext equality, so the targets list must hold the same
                    // objects or equal values the icons are bound to.
                    frameworkElements = frameworkElements.Where(fe => args.DataContextTargets.Contains(fe.DataContext));
                }

                foreach (FrameworkElement targetFrameworkElement in frameworkElements)
                {
                    AnimateSingleIcon(args, targetFrameworkElement, destinationFrameworkElement, adornerLayer);
                }
            }
            else
            {
                // In single mode only the first marked descendant in visual-tree order flies;
                // further marked icons are ignored.
                FrameworkElement originFrameworkElement =
                    XAMLUtils.FindChildrenWithProperty(args.IconVisualAncestor, OriginProperty).FirstOrDefault();

                if (originFrameworkElement != null) AnimateSingleIcon(args, originFrameworkElement, destinationFrameworkElement, adornerLayer);
            }
        }

        /// <summary>
        /// Animates a single icon by adding an Adorner to the provided element and animating the top and left
        /// margins sed on settings provided in the Storyboard
        /// </summary>
        /// <param name="args"></param>
        /// <param name="startElement"></param>
        /// <param name="endElement"></param>
        /// <param name="adornerLayer"></param>
        private static void AnimateSingleIcon(FlyingIconArgs args, FrameworkElement startElement,
            FrameworkElement endElement, AdornerLayer adornerLayer)
        {
            // The sprite is a VisualBrush snapshot, so it keeps showing the live source element,
            // not a frozen bitmap.
            FrameworkElement spriteElement = SnapshotElement(startElement);

            FlyingIconAdorner adorner = new FlyingIconAdorner(spriteElement, args.IconTemplateForAnimation, endElement, adornerLayer);
            // Start point is the origin's top-left expressed in the destination's coordinate
            // space, e.g. an origin 120px above the target gives Y = -120.
            var frameworkTargetPoint = 
                startElement.TransformToVisual(endElement).Transform(new Point(0, 0));

            // Set starting position at [where the origin icon was located] to start animation
            adorner.SetContentPosition(frameworkTargetPoint);

            // Magic happens here because a moving treeview box will cause the icon to stop animating.  So we have to
            // keep track of it and and update the end position on the fly.
            // NOTE: This works for top->down, but may need to adjust if the panels in your template move to the left or right.
            // To make this calculation easier, we find the bottom of the icon's origin and then figure out how far that
            // will be from the middle of the target position.  If the target is higher, the answer will be negative and 
            // we go up.  If the target is lower, the answer will be positive, and we go down.
            Point targetOffset = new Point(0, spriteElement.Height / 2 - endElement.ActualHeight / 2);
            // Seeded with targetOffset so the first tick only restarts the storyboard if the
            // computed position differs from this value.
            Point treeViewItemPosition = targetOffset;

            // Each icon gets its own storyboard clone because its To values are rewritten per icon
            // while it runs.
            Storyboard animation = args.StoryboardForAnimation.Clone();

            // Captured per icon, so each flying icon samples independently.
            int frameCount = 0;
            EventHandler intervalHandler = (_, __) =>
            {
                // The below has severe performance impacts.  We only check every 10 frames and only move the icon if 
                // the corresponding item is no longer where it was last found.
                if (frameCount++ % 10 != 0) return;
                
                // Children[0] and Children[1] must be DoubleAnimations for the horizontal and
                // vertical moves, in that order, or the casts below throw.
                var currentPosition = args.AdornerLayerRoot.TransformToDescendant(endElement).Transform(targetOffset);
                if (currentPosition == treeViewItemPosition) return;

                // Paused before editing To values; the storyboard is then restarted from the
                // beginning with the new end point.
                animation.Pause(adorner.ContentControl);

                // Change the target offset to where the item is now located
                ((DoubleAnimation)animation.Children[0]).To = -currentPosition.X;
                ((DoubleAnimation)animation.Children[1]).To = -currentPosition.Y;
                treeViewItemPosition = currentPosition;
                
                // The second argument makes the storyboard controllable, which Pause on the same
                // element requires.
                animation.Begin(adorner.ContentControl, true);
            };

            // Declared before assignment so the handler can unsubscribe itself.
            EventHandler completed = null;
            completed = (_, __) =>
            {
                // The animation is complete, remove flying icon and the icon that was being animated
                adorner.Detach();
                // The callback runs once per flying icon, so in multiple mode it fires once for
                // each matched element.
                args.AnimationCompleteCallback?.Invoke();
                // The CurrentTimeInvalidated handler is never removed here; it stays on this clone
                // after completion.
                animation.Completed -= completed;
            };
            // Subscribed before Begin so the very first time change is seen.
            animation.CurrentTimeInvalidated += intervalHandler;
            animation.Completed += completed;

            animation.Begin(adorner.ContentControl, true);
        }

        /// <summary>
        /// Checks if any arg vars are null.  Note: This does not check if storyboard children are null
        /// </summary>
        /// <param name="args">An instance of FlyingIconArgs</param>
        /// <returns>true if any fields are missing</returns>
        private static bool RequiredArgsMissing(FlyingIconArgs args)
        {
            // Storyboard children are not validated; a storyboard with fewer than two
            // DoubleAnimation children fails only once the destination moves.
            return args == null
                   || args.IconVisualAncestor == null
                   || args.AdornerLayerRoot == null
                   || args.Destination == null
                   || args.StoryboardForAnimation == null
                   || args.IconTemplateForAnimation == null;
        }

        /// <summary>
        /// Finds the treeview item (and any subitems) of the provided playlist to the supplied container
        /// </summary>
        /// <param name="playlistOwner">The TreeView Container</param>
        /// <param name="targetPlaylist">The item to find in the container</param>
        /// <returns></returns>
        private static FrameworkElement SelectDestinationTreeViewItem(ItemsControl playlistOwner, object targetPlaylist)
        {
            // An empty container yields null even if the target could be matched.
            if (playlistOwner == null || playlistOwner.Items.Count < 1) return null;

            // A null target, or one whose text form is empty, selects the whole container instead
            // of an item.
            if (targetPlaylist == null || string.IsNullOrEmpty(targetPlaylist.ToString())) return playlistOwner;

            return XAMLUtils.FindItemInTree(playlistOwner, targetPlaylist);
        }

        /// <summary>
        /// Takes a "screenshot" of the supplied element using a Canvas and VisualBrush
        /// </summary>
        /// <param name="icon">An item to take a screenshot of.</param>
        /// <returns>An element containing the visual of the icon</returns>
        private static FrameworkElement SnapshotElement(FrameworkElement icon)
        {
            // Sized from ActualWidth/ActualHeight, so an element not yet laid out produces a
            // zero-sized sprite.
            return new Canvas
            {
                Width = icon.ActualWidth,
                Height = icon.ActualHeight,
                Background = new VisualBrush(icon)
            };
        }
    }
}

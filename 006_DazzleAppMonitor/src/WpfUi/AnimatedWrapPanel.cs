/*
 * A WPF panel that lays its children out left to right in rows, wraps them, and slides each child
 * to its new spot by animating an attached position instead of arranging it directly.
 * ArrangeOverride computes each child's slot and writes it to DesiredPosition. That change starts
 * a 300 ms PointAnimation on ActualPosition, and each animated ActualPosition value arranges the
 * child there. An optional gap of GapSize can be reserved at GapPosition so an empty slot opens
 * among the children, and arrange reports where it landed through GapIndex and RoundedGapPostion.
 * Column count and centring come from GetBounds, which uses a fixed cell size, and
 * HideCroppedChildren fades out children that fall outside the enclosing ScrollViewer's viewport.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Size = System.Windows.Size;
using System.Windows.Media.Animation;
using Dazzle.Logger;

namespace Dazzle.AppMonitor.WpfUi
{
    public class AnimatedWrapPanel : Panel
    {
        // Using a DependencyProperty as the backing store for ActualPosition.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ActualPositionProperty =
            DependencyProperty.RegisterAttached("ActualPosition", typeof(Point), typeof(AnimatedWrapPanel),
              new FrameworkPropertyMetadata(OnActualPositionChanged));

        // Using a DependencyProperty as the backing store for DesiredPosition.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DesiredPositionProperty =
            DependencyProperty.RegisterAttached("DesiredPosition", typeof(Point?), typeof(AnimatedWrapPanel),
              new FrameworkPropertyMetadata(null, OnDesiredPositionChanged));

        // Using a DependencyProperty as the backing store for LogicallyHidden.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty LogicallyHiddenProperty =
            DependencyProperty.RegisterAttached("LogicallyHiden", typeof(HideState), typeof(AnimatedWrapPanel),
              new FrameworkPropertyMetadata(HideState.Show));

        /// <summary>
        /// Length of each slide from ActualPosition to DesiredPosition.
        /// </summary>
        static readonly Duration AnimDuration = new Duration(TimeSpan.FromMilliseconds(300));

        /// <summary>
        /// Setting the gap position or size through the properties below invalidates measure, so
        /// the rows reflow around the gap. A GapSize width of zero or less means there is no gap.
        /// </summary>
        Point _gapPosition;
        Size _gapSize;
        /// <summary>
        /// Height from the last measure and the width it was offered; GetNextChildPosition lays out
        /// against this rather than the current render size.
        /// </summary>
        Size elasticSize;
        public Point GapPosition
        {
            get { return _gapPosition; }
            set
            {
                _gapPosition = value;
                InvalidateMeasure();
            }
        }
        /// <summary>
        /// Set by ArrangeOverride: the index of the last child placed before the gap, or -1 when
        /// the gap comes before the first child. When the gap matched no child slot, including when
        /// there is no gap, it ends as the last child's index.
        /// </summary>
        public int GapIndex { get; private set; }
        /// <summary>
        /// Set by ArrangeOverride: the top-left of the slot the gap was snapped to, moved to the
        /// start of the next row when the gap would not fit on the current one.
        /// </summary>
        public Point RoundedGapPostion { get; private set; }

        public Size GapSize
        {
            get { return _gapSize; }
            set
            {
                _gapSize = value;
                InvalidateMeasure();
            }
        }

        /// <summary>
        /// A zero width turns off gap handling in both measure and arrange; GapPosition is kept.
        /// </summary>
        public void ClearGap()
        {
            GapSize = new Size(0.0, 0.0);
        }

        /// <summary>
        /// Fixed cell size that GetBounds uses to count columns and rows; the children's real
        /// desired sizes are not consulted there.
        /// </summary>
        Size maxChildSize = new Size(126, 148);

        /// <summary>
        /// Points the default style key at this type, so a theme style for AnimatedWrapPanel is
        /// picked up.
        /// </summary>
        static AnimatedWrapPanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AnimatedWrapPanel),
                new FrameworkPropertyMetadata(typeof(AnimatedWrapPanel)));
        }

        /// <summary>
        /// Simulates the wrap layout to size the panel: width is the x reached in the current row,
        /// height the tallest child in that row, panelHeight the sum of finished rows and
        /// panelWidth the widest row. Example with 300 available and 126-wide children: 126, then
        /// 252, then 378 exceeds 300, so the row closes and the third child is retried on a new
        /// row, ending it at 126.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement child in Children)
            {
                child.Measure(availableSize);
            }

            double panelWidth = 0.0;
            double panelHeight = 0.0;
            double width = 0.0;
            double height = 0.0;

            // Once the gap is reserved, or when there is none, the per-child gap test is skipped.
            bool gapSpaceHandled = GapSize.Width <= 0.0;

            int noChildren = Children.Count;
            for (int i = 0; i < noChildren; ++i)
            {
                var childDesiredSize = Children[i].DesiredSize;

                if (!gapSpaceHandled)
                {
                    // The gap is reserved before the child whose would-be cell contains
                    // GapPosition. The row grows to at least the gap's height, and x advances by
                    // the gap width, or to GapPosition.X if that is farther, capped at the
                    // available width.
                    if (GapPosition.Y > panelHeight
                      && GapPosition.Y <= panelHeight + childDesiredSize.Height
                      && GapPosition.X > width
                      && GapPosition.X <= width + childDesiredSize.Width)
                    {
                        height = Math.Max(height, GapSize.Height);
                        width = Math.Max(width + GapSize.Width, GapPosition.X);

                        if (width > availableSize.Width)
                        {
                            width = availableSize.Width;
                        }

                        gapSpaceHandled = true;
                    }
                }

                // A child that does not fit closes the row; decrementing i makes the loop retry
                // the same child at the start of the next row.
                if (childDesiredSize.Width + width <= availableSize.Width)
                {
                    height = Math.Max(height, childDesiredSize.Height);
                    width += childDesiredSize.Width;
                }
                else
                {
                    panelHeight += height;
                    panelWidth = Math.Max(width, panelWidth);
                    width = 0.0;
                    height = 0.0;

                    --i;
                }
            }

            // Closes the last row, which is still open.
            panelHeight += height;
            panelWidth = Math.Max(width, panelWidth);

            // A gap that is inside no child's cell but lies just below the last row, within the
            // gap's height and the panel's width, adds one more row of the last row's height.
            if (!gapSpaceHandled)
            {
                if (GapPosition.Y > panelHeight
                  && GapPosition.Y <= panelHeight + GapSize.Height
                  && GapPosition.X > 0.0
                  && GapPosition.X <= panelWidth)
                {
                    panelHeight += height;
                }
            }

            // Under an unbounded constraint the computed size is reported; under a finite one the
            // panel asks for all of it.
            var desiredSize = new Size()
            {
                Width = double.IsPositiveInfinity(availableSize.Width) ? panelWidth : availableSize.Width,
                Height = double.IsPositiveInfinity(availableSize.Height) ? panelHeight : availableSize.Height
            };
            elasticSize.Height = desiredSize.Height;
            elasticSize.Width = availableSize.Width;
            return desiredSize;
        }

        /// <summary>
        /// Places children into the centred column block from GetBounds, row by row, and records
        /// each slot as DesiredPosition so the change callback animates the child there; it also
        /// snaps the gap to a slot. The returned width is the block plus its left indent on both
        /// sides, e.g. a 630 block with an 85 indent returns 800.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // With no children, the size is that of a one-cell block plus indents on both sides.
            if (this.Children == null || this.Children.Count == 0)
            {
                var bnds = GetBounds(finalSize, 1);
                return new Size(bnds.Width + bnds.Left * 2.0, bnds.Height + bnds.Top * 2.0);
            }
            // Very wide arrange sizes are returned as given, without placing any child.
            if (finalSize.Width > 10000)
            {
                return finalSize;
            }

            // finalSize becomes the right edge of the column block, so rows wrap against it rather
            // than against the full width.
            var bounds = GetBounds(finalSize);

            finalSize = new Size()
            {
                Width = bounds.Width + bounds.Left,
                Height = bounds.Height + bounds.Top
            };
            Tracer.UI.Trace("AWP: ArrangeOverrides noChildren={0} Gap={1} size={2} bounds={3}", this.Children.Count, GapSize.Width > 0, finalSize, bounds.Top);

            double panelWidth = bounds.Left;
            double panelHeight = bounds.Top;

            double height = 0.0;

            // Counts the children placed so far, starting at -1 so that it holds the last placed
            // child's index, which is used for GapIndex.
            int index = -1;

            bool gapHandled = false;

            int noChildren = Children.Count;
            for (int i = 0; i < noChildren; ++i)
            {
                UIElement child = Children[i];
                var childDesiredSize = child.DesiredSize;

                if (GapSize.Width > 0.0)
                {
                    // Same cell test as in measure, but using this pass's coordinates, which start
                    // at the left indent.
                    if (GapPosition.Y > panelHeight
                      && GapPosition.Y <= panelHeight + childDesiredSize.Height
                      && GapPosition.X > panelWidth
                      && GapPosition.X <= panelWidth + childDesiredSize.Width)
                    {
                        GapIndex = index;
                        gapHandled = true;
                        // If the gap would overrun the row, it is reported at x 0 of the next row,
                        // below the current row's tallest child; otherwise it is reported at the
                        // current slot.
                        if (GapSize.Width + panelWidth > finalSize.Width) 
                        {
                            this.RoundedGapPostion = new Point(0.0, panelHeight + height);
                        }
                        else
                        {
                            this.RoundedGapPostion = new Point(panelWidth, panelHeight);
                        }
                        Tracer.UI.Trace("Gap idx={0} rounded: ({1},{2})", GapIndex, RoundedGapPostion.X, RoundedGapPostion.Y);

                        height = Math.Max(height, GapSize.Height);
                        panelWidth = Math.Max(panelWidth + GapSize.Width, GapPosition.X);


                        // The gap pushed x past the row's right edge, so the row closes and the
                        // next one starts at x 0.
                        if (panelWidth > finalSize.Width)
                        {
                            panelHeight += height;
                            height = 0.0;
                            panelWidth = 0.0;
                        }
                    }
                }

                // Wrap only when the row already holds something; the bounds.Left test makes a
                // child wider than the block be placed at the row start instead of being wrapped
                // again and again.
                if (childDesiredSize.Width + panelWidth > finalSize.Width && panelWidth != bounds.Left)
                {
                    panelHeight += height;
                    height = 0.0;
                    panelWidth = bounds.Left;
                    --i;
                    continue;
                }

                var position = GetDesiredPosition(child);
                var pos = new Point(panelWidth, panelHeight);
                // A child with no DesiredPosition has never been placed. Its ActualPosition is set
                // at once, at flyFromPoint when that has a value, which arranges it immediately;
                // setting DesiredPosition next then animates from there if the two points differ.
                if (!position.HasValue)
                {
                    if (!flyFromPoint.HasValue)
                    {
                        SetActualPosition(child, pos);
                    }
                    else
                    {
                        SetActualPosition(child, flyFromPoint.Value);
                    }
                }

                // Writing DesiredPosition fires OnDesiredPositionChanged, which animates or
                // arranges the child.
                SetDesiredPosition(child, pos);

                panelWidth += childDesiredSize.Width;
                height = Math.Max(height, childDesiredSize.Height);

                ++index;
            }

            // No child cell contained the gap, so it goes after the last child, wrapping to the
            // next row at the left indent if it does not fit.
            if (!gapHandled)
            {
                GapIndex = index;
                if (GapSize.Width + panelWidth > finalSize.Width)
                {
                    panelWidth = bounds.Left;
                    panelHeight += height;
                    height = 0.0;
                }
                RoundedGapPostion = new Point(panelWidth, panelHeight);
                panelWidth += GapSize.Width;
                height = Math.Max(height, GapSize.Height);
            }

            // Adds the left indent again, so the returned size carries the indent on both sides of
            // the block.
            finalSize = new Size()
            {
                Width = finalSize.Width + bounds.Left,
                Height = finalSize.Height + bounds.Top
            };
            return finalSize;
        }

        /// <summary>
        /// Predicts the top-left of the child at index cpos using the size from the last measure.
        /// Existing children are walked with the wrap rule, without a gap, and further slots are
        /// then added at the last child's size. Example with 3 children and cpos 4: the walk ends
        /// with i at 2, the second loop runs for i 2 and 3, and the slot of index 4 is returned.
        /// For any cpos up to Count - 1, the last child's slot is returned.
        /// </summary>
        public Point GetNextChildPosition(int cpos)
        {
            var totalSize = this.elasticSize;
            int extraChildren = 0;
            // Extra children make GetBounds size the block for cpos + 1 children, e.g. Count 3 and
            // cpos 4 gives 2.
            if (cpos >= Children.Count) extraChildren = cpos - Children.Count + 1;

            var bounds = GetBounds(totalSize, extraChildren);
            double panelWidth = bounds.Left;
            double panelHeight = bounds.Top;
            totalSize = new Size()
            {
                Width = bounds.Width + bounds.Left,
                Height = bounds.Height + bounds.Top
            };

            double height = 0.0;

            int i = -1;
            Size childDesiredSize = new Size();
            Point pos = new Point();

            foreach (UIElement child in Children)
            {
                childDesiredSize = child.DesiredSize;
                if (childDesiredSize.Width + panelWidth > totalSize.Width)
                {
                    panelHeight += height;
                    height = 0.0;
                    panelWidth = bounds.Left;
                }

                var position = GetDesiredPosition(child);
                pos = new Point(panelWidth, panelHeight);

                panelWidth += childDesiredSize.Width;
                height = Math.Max(height, childDesiredSize.Height);

                ++i;
            }

            // Continues from the walk's state; each pass places one more slot of the last child's
            // size.
            for (; i < cpos; ++i)
            {
                if (childDesiredSize.Width + panelWidth > totalSize.Width)
                {
                    panelWidth = bounds.Left;
                    panelHeight += height;
                    height = 0.0;
                }
                pos = new Point(panelWidth, panelHeight);

                panelWidth += childDesiredSize.Width;
                height = Math.Max(height, childDesiredSize.Height);
            }

            return pos;
        }

        static void OnDesiredPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var child = d as UIElement;
            if (child != null)
            {
                AnimateArrangeChild(child, (Point)e.NewValue);
            }
        }

        /// <summary>
        /// Each ActualPosition value, whether animated or set directly, arranges the child at that
        /// point, which is what makes it move.
        /// </summary>
        static void OnActualPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var child = d as UIElement;
            if (child != null)
            {
                ArrangeChild(child, (Point)e.NewValue);
            }
        }

        /// <summary>
        /// Slides the child from its ActualPosition to desiredPosition over AnimDuration; if the
        /// child is already there, it is just arranged again.
        /// </summary>
        static void AnimateArrangeChild(UIElement child, Point desiredPosition)
        {
            if (GetActualPosition(child) != desiredPosition)
            {
                // A hidden child that moves is shown at once: it is marked Show and the
                // zero-length animation sets its opacity to 1, undoing HideCroppedChildren's fade.
                if (GetLogicallyHidden(child) == HideState.Hidden)
                {
                    SetLogicallyHidden(child, HideState.Show);
                    child.BeginAnimation(OpacityProperty, new DoubleAnimation(1.0, TimeSpan.Zero, FillBehavior.HoldEnd));
                }

                // BeginAnimation on Arrange is a bad thing, since it causes another measure/arrange, and so recursion, 
                // but we use HoldEnd, so it doesn't happen twice
                child.BeginAnimation(ActualPositionProperty, new PointAnimation(desiredPosition, AnimDuration, FillBehavior.HoldEnd));
            }
            else
            {
                ArrangeChild(child, desiredPosition);
            }
        }

        /// <summary>
        /// Arranges the child at its own desired size, not at the cell size.
        /// </summary>
        static void ArrangeChild(UIElement child, Point position)
        {
            var desiredSize = child.DesiredSize;
            child.Arrange(new Rect(position.X, position.Y, desiredSize.Width, desiredSize.Height));
        }

        public static void SetActualPosition(UIElement element, Point value)
        {
            element.SetValue(ActualPositionProperty, value);
        }
        public static Point GetActualPosition(UIElement element)
        {
            return (Point)element.GetValue(ActualPositionProperty);
        }
        public static void SetDesiredPosition(UIElement element, Point? value)
        {
            element.SetValue(DesiredPositionProperty, value);
        }
        public static Point? GetDesiredPosition(UIElement element)
        {
            return (Point?)element.GetValue(DesiredPositionProperty);
        }
        public static void SetLogicallyHidden(UIElement element, HideState value)
        {
            element.SetValue(LogicallyHiddenProperty, value);
        }
        public static HideState GetLogicallyHidden(UIElement element)
        {
            return (HideState)element.GetValue(LogicallyHiddenProperty);
        }

        /// <summary>
        /// Bounds for the current child count.
        /// </summary>
        public Rect GetBounds(Size totalSize)
        {
            return GetBounds(totalSize, 0);
        }

        /// <summary>
        /// What the bounds would be, if there were <paramref name="extraChildren"/> extra children.
        /// </summary>
        public Rect GetBounds(Size totalSize, int extraChildren)
        {
            // GET WIDTH FROM ICON COUNT
            var childDesiredSize = this.maxChildSize;
            var childWidth = childDesiredSize.Width;
            var childHeight = childDesiredSize.Height;

            var fulltWidth = totalSize.Width;
            var fullHeight = totalSize.Height;

            // Counts the fixed cells that fit: hcount columns is the floor of the smaller of
            // width/126 and the child count. Example with width 800 and 10 children: 800/126 is
            // about 6.35, so 6 columns.
            var childCount = this.Children.Count + extraChildren;

            var hcount = (int)Math.Floor(Math.Min(fulltWidth / childWidth, childCount));
            // When the square-rows option is set, columns are cut while the row count stays the
            // same, so that the last row is as full as possible. Example with 7 children in 6
            // columns: 2 rows with 1 left over; 5 and 4 columns still give 2 rows, but 3 columns
            // would need 3 rows, so it steps back to 4 columns, giving rows of 4 and 3.
            if (Config.SquareOfRowsOfIcons && hcount > 0)
            {
                // hcount of 0 (width under one cell or no children) is skipped, as it would make
                // these divisions fail or return nonsense.
                int vcount = (int)Math.Ceiling((double)childCount / (double)hcount);
                int remainder = childCount % hcount;

                int origVCount = vcount;
                // Only runs when the last row is partly filled and there is more than one row; the
                // loop stops at one column at the latest, where remainder is 0.
                if (remainder > 0 && vcount > 1)
                {
                    // must we even this out - try to make a square
                    while ((remainder > 0) && (vcount == origVCount))
                    {
                        hcount = hcount - 1;
                        remainder = childCount % hcount;
                        vcount = (int)Math.Ceiling((double)childCount / (double)hcount);
                    }

                    // if this would put us into an additional row, go back one
                    if (vcount != origVCount)
                    {
                        ++hcount;
                    }
                }
            }
            // Rows are limited to those that fit the height, so the block can be shorter than the
            // children need.
            var vcountMax = (int)Math.Floor(fullHeight / childHeight);

            var vcountRequired = (int)Math.Ceiling((double)childCount / (double)hcount);
            var vcountActual = Math.Min(vcountMax, vcountRequired);

            var width = hcount * childWidth;
            var height = vcountActual * childHeight;

            // Centres the block horizontally, e.g. (800 - 630) / 2 = 85 for 5 columns.
            var indentLeft = (fulltWidth - width) / 2;
            var indentTop = (fullHeight - height) / 2;
            indentTop = 0; // we need to be at the top; otherwise you can't scroll

            var rect = new Rect(indentLeft, indentTop, width, height);
            return rect;
        }

        /// <summary>
        /// Compares each child's vertical span with the enclosing ScrollViewer's viewport. Children
        /// fully outside it are faded to transparent, and children back inside are faded or snapped
        /// to opaque. showall keeps every child visible, and movedown changes which edge tolerates
        /// a partly visible row.
        /// </summary>
        public void HideCroppedChildren(bool? movedown, bool showall, TimeSpan fadeTime)
        {
            if (SuppressHide)
            {
                return;
            }

            if (this.Children == null || this.Children.Count == 0)
            {
                return;
            }

            // The ancestor ScrollViewer is looked up once and cached; with none, the method does
            // nothing.
            if (this.scrollViewer == null)
            {
                this.scrollViewer = (ScrollViewer)XAMLUtils.GetAncestor(this, typeof(ScrollViewer));
                if (this.scrollViewer == null)
                {
                    return;
                }
            }

            double scrolloffsetY = this.scrollViewer.ContentVerticalOffset;
            double viewportHeight = this.scrollViewer.ViewportHeight;
            // With a zero viewport every child would count as cropped, so nothing is changed.
            if (viewportHeight == 0.0)
            {
                return;
            }
            // The panel's vertical margins are taken off the viewport height.
            viewportHeight -= this.Margin.Top + this.Margin.Bottom;
            foreach (UIElement child in this.Children)
            {
                double childTopY;

                // The target slot is used when there is one, so a child that is still sliding is
                // judged by where it will end up.
                var desiredpos = GetDesiredPosition(child);
                if (desiredpos.HasValue)
                {
                    childTopY = desiredpos.Value.Y;
                }
                else
                {
                    childTopY = GetActualPosition(child).Y;
                }

                double childHeight = child.DesiredSize.Height;

                bool fullyCropped;

                if (showall)
                {
                    fullyCropped = false;
                }
                else if (movedown == true)
                {
                    // movedown true: a child is hidden if its top is above the viewport or below
                    // the viewport's bottom, so one whose top is inside but whose bottom hangs out
                    // is kept. Example with offset 0, viewport 400 and height 148: a top of 300
                    // stays, a top of 401 is hidden.
                    fullyCropped = (childTopY < scrolloffsetY) || (childTopY + childHeight > viewportHeight + scrolloffsetY + childHeight);
                }
                else if (movedown == false)
                {
                    // movedown false is the mirror case: a child is hidden only if it is wholly
                    // above the viewport or its bottom is below it, so a child cut at the top edge
                    // is kept.
                    fullyCropped = (childTopY < scrolloffsetY - childHeight) || (childTopY + childHeight > viewportHeight + scrolloffsetY);
                }
                else
                {
                    // With no direction given, any part outside the viewport hides the child.
                    fullyCropped = (childTopY < scrolloffsetY) || (childTopY + childHeight > viewportHeight + scrolloffsetY);
                }

                var state = GetLogicallyHidden(child);

                // Newly cropped children are marked Hidden and faded to 0 over fadeTime; children
                // already Hidden are left alone.
                if (fullyCropped)
                {
                    if (state != HideState.Hidden)
                    {
                        SetLogicallyHidden(child, HideState.Hidden);

                        var animation = new DoubleAnimation(0, fadeTime, FillBehavior.HoldEnd);
                        var clock = animation.CreateClock();
                        child.ApplyAnimationClock(OpacityProperty, clock);
                    }
                }
                else
                {
                    // A child within one child height of the top or bottom edge counts as an edge
                    // row. A Hidden edge-row child fades back in over fadeTime and becomes
                    // FirstOrLastRow, and an inner child not yet Show snaps to full opacity and
                    // becomes Show. Any other case changes nothing.
                    var firstOrLastRowPartialyVisible = (childTopY < (scrolloffsetY + childHeight)) || ((childTopY + childHeight) > (viewportHeight + scrolloffsetY - childHeight));
                    TimeSpan time;
                    if (firstOrLastRowPartialyVisible && state == HideState.Hidden)
                    {
                        time = fadeTime;
                        SetLogicallyHidden(child, HideState.FirstOrLastRow);
                    }
                    else if (!firstOrLastRowPartialyVisible && state != HideState.Show)
                    {
                        time = TimeSpan.Zero;
                        SetLogicallyHidden(child, HideState.Show);
                    }
                    else
                    {
                        continue;
                    }

                    var animation = new DoubleAnimation(1, time, FillBehavior.HoldEnd);
                    var clock = animation.CreateClock();
                    child.ApplyAnimationClock(OpacityProperty, clock);
                }
            }
        }

        /// <summary>
        /// ScrollViewer, which this AnimatedWrapPanel is in
        /// </summary>
        ScrollViewer scrollViewer;

        /// <summary>
        /// Supress hiding partcular columns.
        /// </summary>
        public bool SuppressHide;
        /// <summary>
        /// Start point for children placed for the first time; while it is null, they appear at
        /// their slot without sliding.
        /// </summary>
        Point? flyFromPoint;

        /// <summary>
        /// Hidden: faded out as cropped; FirstOrLastRow: faded back in at an edge row; Show: fully
        /// visible.
        /// </summary>
        public enum HideState
        {
            Hidden, FirstOrLastRow, Show
        }
    }
}

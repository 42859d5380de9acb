/*
 * Attached properties that keep the columns of a GridView-based ListView filling its width.
 * Setting ManageColumnWidths to true runs its coerce callback, which hooks Loaded, SizeChanged,
 * header-thumb drag and double-click handlers onto the ListView. Load and later size changes go
 * through ResizeColumnsInProportion. That method shares the width left by non-Stretch columns
 * among the Stretch columns in proportion to their current widths, with MinWidth as a floor. A
 * thumb drag goes through OnColumnResize, which either hands the leftover width to the right-hand
 * neighbour via SetColumnWidths or falls back to the proportional rescale.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Dazzle.Logger;

namespace Dazzle.AppMonitor.WpfUi
{
    public class ColumnManager: DependencyObject
    {
        /// <summary>
        /// There is no property-changed callback, so all the work happens in the coerce callback,
        /// which WPF runs when the value is set. The default is false.
        /// </summary>
        public static DependencyProperty ManageColumnWidthsProperty =
           DependencyProperty.RegisterAttached("ManageColumnWidths", typeof(bool), typeof(ColumnManager),
           new UIPropertyMetadata(false, null, OnCoerceManageColumnWidths));

        /// <summary>
        /// Returns the value unchanged. Its only effect is to subscribe the handlers, and only when
        /// the target is a ListView and the value is true.
        /// </summary>
        public static object OnCoerceManageColumnWidths(DependencyObject source, object value)
        {
            ListView lv = source as ListView;
            if (lv != null && value != null && (bool)value)
            {
                lv.Loaded += new RoutedEventHandler(lv_Loaded);
                lv.SizeChanged += new SizeChangedEventHandler(lv_SizeChanged);
                // Passing true means this handler still runs when another element has already
                // marked the drag event handled.
                lv.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(OnColumnResize), true);
                lv.AddHandler(System.Windows.Controls.Control.PreviewMouseDoubleClickEvent, new System.Windows.Input.MouseButtonEventHandler((s, e) =>
                {
                    // disable double click on thumb
                    if (XAMLUtils.GetAncestor((DependencyObject)e.OriginalSource, typeof(Thumb), lv) != null)
                    {
                        e.Handled = true;
                    }
                }), true);
            }
            return value;
        }

        /// <summary>
        /// FixedSize stops OnColumnResize from trading width between this column and its neighbour.
        /// It also keeps the overflow pass in SetColumnWidths from shrinking this column.
        /// ResizeColumnsInProportion does not read it and goes by Stretch alone.
        /// </summary>
        public static readonly DependencyProperty FixedSizeProperty =
            DependencyProperty.RegisterAttached("FixedSize", typeof(bool), typeof(ColumnManager),
            new UIPropertyMetadata(false, null, null));

        /// <summary>
        /// Width floor used by both resize paths. The default of 0 lets an unmarked column shrink
        /// to nothing.
        /// </summary>
        public static readonly DependencyProperty MinWidthProperty =
            DependencyProperty.RegisterAttached("MinWidth", typeof(double), typeof(ColumnManager),
            new UIPropertyMetadata(0.0, null, null));

        public static double GetMinWidth(DependencyObject obj)
        {
            return (double)obj.GetValue(MinWidthProperty);
        }

        public static void SetMinWidth(DependencyObject obj, double value)
        {
            obj.SetValue(MinWidthProperty, value);
        }

        /// <summary>
        /// Only columns with Stretch true are rescaled by ResizeColumnsInProportion, and the others
        /// keep their width there. Stretch is not read when a neighbour absorbs a drag.
        /// </summary>
        public static readonly DependencyProperty StretchProperty =
            DependencyProperty.RegisterAttached("Stretch", typeof(bool), typeof(ColumnManager),
            new UIPropertyMetadata(false, null, null));

        /// <summary>
        /// Returns the value's ToString text, not a bool, and returns null if the value is null.
        /// </summary>
        public static string GetStretch(DependencyObject obj)
        {
            return obj.GetValue(StretchProperty)?.ToString();
        }

        public static void SetStretch(DependencyObject obj, bool value)
        {
            obj.SetValue(StretchProperty, value);
        }

        /// <summary>
        /// Read once, when the type is initialised, so a later change to the system scrollbar width
        /// is not picked up.
        /// </summary>
        private static readonly double ScrollbarFudge = System.Windows.Forms.SystemInformation.VerticalScrollBarWidth;

        private static void lv_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var lv = (ListView)sender;
            // Size changes before load are skipped, because the Loaded handler does the first
            // sizing.
            if (lv.IsLoaded)
            {
                ResizeColumnsInProportion(lv);
            }
        }

        private static void lv_Loaded(object sender, RoutedEventArgs e)
        {
            Tracer.UI.Trace("Listview Loaded");
            // do initial sizing
            ResizeColumnsInProportion((ListView) sender);
        }

        /// <summary>
        /// The scrollbar width is always subtracted, whether or not a scrollbar is showing.
        /// </summary>
        private static double EffectiveWidth(ListView lv)
        {
            // allow for scroll bar
            return lv.ActualWidth - ScrollbarFudge;
        }

        /// <summary>
        /// Only GridView views are handled, and any other view is left untouched. Non-Stretch
        /// columns count as fixed here, and their total is taken off the effective width. The rest
        /// is shared among the Stretch columns by each column's share of their combined current
        /// width.
        /// </summary>
        private static void ResizeColumnsInProportion(ListView lv)
        {
            using (Tracer.UI.Block(TraceKind.Data, "ResizeColumnsInProportion"))
            {
                if (lv.View is GridView)
                {
                    double fluidArea = 0;
                    double fixedArea = 0;
                    double totalWidth = EffectiveWidth(lv);

                    Tracer.UI.Trace(TraceKind.Data, "Total Width = {0}", totalWidth);

                    GridView view = (GridView)lv.View;

                    // Tracing dump
                    if (Tracer.UI.IsEnabled(TraceKind.Data))
                    {
                        // Trace output only. Any exception is logged and swallowed so it cannot
                        // stop the resize.
                        try
                        {
                            for (int i = 0; i < view.Columns.Count; ++i)
                            {
                                Tracer.UI.Trace(TraceKind.Data, "Col {0} pre resize width={1,8} stretch={2}", i, view.Columns[i].ActualWidth,
                                     ISStretchable(view.Columns[i]));
                            }
                        }
                        catch (Exception ex)
                        {
                            Tracer.UI.Error(ex, "Error - ignore");
                        }
                    }


                    foreach (GridViewColumn col in view.Columns)
                    {
                        if (ISStretchable(col))
                        {
                            fluidArea += col.ActualWidth;
                        }
                        else
                        {
                            fixedArea += col.ActualWidth;
                        }
                    }

                    // If the fluid area is 0 (so all columns are fixed) or 
                    // everything fits nicely, 
                    // exit
                    if (((fixedArea + fluidArea) == totalWidth) || (fluidArea == 0))
                    {
                        return;
                    }

                    // The remainder is the space to share out. If the non-Stretch columns already
                    // exceed the width, it is negative. The first Stretch column is then raised to
                    // its MinWidth and the loop stops, leaving the other Stretch columns as they
                    // were.
                    totalWidth -= fixedArea;

                    Tracer.UI.Trace(TraceKind.Data, "Fixed Total={0} ToResize={1}", fixedArea, totalWidth);

                    // Now scales the columns by their relative size.

                    foreach (GridViewColumn col in view.Columns)
                    {
                        if (ISStretchable(col))
                        {
                            var width = col.ActualWidth;
                            // Example: effective width 500, one fixed column of 100, and Stretch
                            // columns of 100 and 200. That gives fluidArea 300 and a remainder of
                            // 400. The first column becomes 400*100/300 = 133.3, leaving 266.7 of
                            // space and 200 of fluidArea. The second becomes 266.7*200/200 =
                            // 266.7, and the total is 500.
                            double adjustedWidth = totalWidth * width / fluidArea;
                            double minWidth = MinWidth(col);
                            // Raising a column to its minimum takes that extra width away from the
                            // later columns, because the running totals below shrink by the
                            // adjusted width.
                            if (adjustedWidth < minWidth)
                            {
                                adjustedWidth = minWidth;
                            }
                            Tracer.UI.Trace(TraceKind.Data, "weight old {0,8} new {1,8}", width, adjustedWidth);
                            col.Width = adjustedWidth;
                            // Both running totals shrink, so each later share is worked out from
                            // what is left. Any rounding or minimum clamp is therefore absorbed by
                            // the columns after it.
                            totalWidth -= adjustedWidth;
                            fluidArea -= width;
                            // Stops once the space is used up, and any later Stretch columns keep
                            // their current widths.
                            if ((totalWidth < 0))
                            {
                                break;
                            }
                            // Stops when no Stretch width is left to divide by. This also covers
                            // remaining Stretch columns of zero width, which would otherwise give
                            // 0/0.
                            if (fluidArea <= 0)
                            {
                                break;
                            }
                        }
                    }

                    // verification only
                    if (Tracer.UI.IsEnabled(TraceKind.Data))
                    {
                        try
                        {
                            // Logged only, so the post-resize total can be compared with the
                            // effective width traced earlier.
                            double total = 0;
                            for (int i = 0; i < view.Columns.Count; ++i)
                            {
                                var w = view.Columns[i].ActualWidth;
                                Tracer.UI.Trace(TraceKind.Data, "Col {0} post resize width={1,8} stretch={2}", i, w,
                                     ISStretchable(view.Columns[i]));
                                total += w;
                            }
                            Tracer.UI.Trace(TraceKind.Data, "Total width={0}", total);
                        }
                        catch (Exception ex)
                        {
                            Tracer.UI.Error(ex, "Error - ignore");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives colToStretch all the width left by every other column, including the one being
        /// dragged at its current ActualWidth. Example: effective width 500 with the others summing
        /// to 380 gives the neighbour 120. If its MinWidth were 150, it is set to 150 and the total
        /// becomes 530. The dragged column, say 200 wide, is then cut to 500 - 330 = 170, bringing
        /// the total back to 500.
        /// </summary>
        private static void SetColumnWidths(ListView lv, GridViewColumn colToStretch, GridViewColumn colBeingResized)
        {
            if (colToStretch == null)
            {
                return;
            }
            if (lv.View is GridView)
            {
                double fixedArea = 0;
                double totalWidth = EffectiveWidth(lv);

                Tracer.UI.Trace(TraceKind.Data, "Total Width = {0}", totalWidth);

                GridView view = (GridView)lv.View;

                foreach (GridViewColumn col in view.Columns)
                {
                    if (col != colToStretch)
                    {
                        fixedArea += col.ActualWidth;
                    }
                }

                // remaining space we can give to the stretchable column
                var available = totalWidth - fixedArea;

                // stop user making this column too small
                double minWidth = MinWidth(colToStretch);
                if (available >= minWidth)
                {
                    colToStretch.Width = available;
                    return;
                }
                // If we got here, it's because the stretchable column is now squeezed to its minimum and available < min
                // but total is too wide
                Tracer.UI.Trace(TraceKind.Data, "ResizingColumns attempt to set to < min. w={0}, min={1}", available, minWidth);

                // The neighbour is held at its minimum, and fixedArea now holds the width of every
                // column.
                colToStretch.Width = minWidth;
                fixedArea += minWidth;

                // reduce size of the column being resized to keep total constant (else scrollbar is shown)
                if (colBeingResized != null)
                {
                    // This is the width the dragged column may have so that the total equals the
                    // effective width, floored at its own MinWidth.
                    available = totalWidth - (fixedArea - colBeingResized.ActualWidth);
                    minWidth = MinWidth(colBeingResized);
                    if (available < minWidth)
                    {
                        available = minWidth;
                    }
                    fixedArea = fixedArea - colBeingResized.ActualWidth + available;
                    Tracer.UI.Trace(" reduce resized col to {0}", available);
                    colBeingResized.Width = available;
                }

                // if it's still too wide, we need to find another column to resize
                if (fixedArea > EffectiveWidth(lv))
                {
                    // Both columns may now be at their minimums while the total is still too wide.
                    // The loop walks the columns left to right and trims each one not marked
                    // FixedSize and above its minimum, until the total fits.
                    Tracer.UI.Trace(TraceKind.Data, " find additional column to resize (rare)");
                    foreach (GridViewColumn col in view.Columns)
                    {
                        minWidth = MinWidth(col);
                        if (!IsFixed(col) && col.ActualWidth > minWidth)
                        {
                            Tracer.UI.Trace(TraceKind.Data, " resize {0}", col);
                            available = totalWidth - (fixedArea - col.ActualWidth);
                            if (available < minWidth)
                            {
                                available = minWidth;
                            }
                            fixedArea = fixedArea - col.ActualWidth + available;
                            col.Width = available;
                            if (fixedArea <= totalWidth)
                            {
                                break;
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Walks up from the dragged Thumb to its templated GridViewColumnHeader, then to the
        /// header row and the ListView. If any of these is missing it returns without changing
        /// anything.
        /// </summary>
        private static void OnColumnResize(object sender, DragDeltaEventArgs e)
        {
            using (Tracer.UI.Block(TraceKind.Data, "OnColumnResize"))
            {
                var thumb = e.OriginalSource as Thumb;
                if (thumb == null)
                {
                    return;
                }
                GridViewColumnHeader header = thumb.TemplatedParent as GridViewColumnHeader;
                if (header == null)
                {
                    return;
                }
                var headerRow = XAMLUtils.GetAncestor(header, typeof(GridViewHeaderRowPresenter)) as GridViewHeaderRowPresenter;
                if (headerRow == null)
                {
                    return;
                }
                ListView lv = XAMLUtils.GetAncestor(header, typeof(ListView)) as ListView;
                if (lv == null)
                {
                    return;
                }
                // change width of neighbouring column on resize

                GridViewColumn resizedColumn = header.Column;
                // The position in the header row gives the right-hand neighbour at index + 1. The
                // last-column test comes before IsFixed(headerRow.Columns[index + 1]) in the
                // condition, so that lookup never runs past the end.
                var index = headerRow.Columns.IndexOf(resizedColumn);

                // FIXED column or last column being resized, or neighbour is fixed:
                // Do not resize, but have to reset all to permit whitespace at end of listview 
                // to remain (proportionately)
                if (IsFixed(resizedColumn)
                    || index == headerRow.Columns.Count - 1 // last column being resized
                    || IsFixed(headerRow.Columns[index + 1])  // neighbour is fixed
                    || resizedColumn.ActualWidth <= MinWidth(resizedColumn)) // width <= min
                {
                    Tracer.UI.Trace(TraceKind.Data, "Resize col {0} (effectively fixed size)", index);
                    // In these cases the stretchable columns are rescaled in proportion to
                    // fill the free space.
                    ResizeColumnsInProportion(lv);
                }
                else
                {
                    Tracer.UI.Trace(TraceKind.Data, "Resize col {0}", index);
                    // The right-hand neighbour absorbs the change, so dragging a column 20 wider
                    // makes the neighbour 20 narrower and the total stays constant.
                    SetColumnWidths(lv, headerRow.Columns[index + 1], resizedColumn);
                }
            }
        }

        /// <summary>
        /// Reads the Stretch value set on the column, and treats null as false.
        /// </summary>
        private static bool ISStretchable(GridViewColumn col)
        {
            var r = col.GetValue(StretchProperty);
            return r == null ? false : (bool)r;
        }

        private static bool IsFixed(GridViewColumn col)
        {
            var r = col.GetValue(FixedSizeProperty);
            return r == null ? false : (bool)r;
        }

        /// <summary>
        /// A null value reads as 0, so the column has no floor.
        /// </summary>
        private static double MinWidth(GridViewColumn col)
        {
            var r = col.GetValue(MinWidthProperty);
            return r == null ? 0 : (double)r;
        }


    }
}

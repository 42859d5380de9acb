/*
 * Tree view item that keeps one path open. Selecting or expanding an item collapses every other
 * expanded branch except the chain from the root to that item, sets IsSubCat on the item's direct
 * children and clears it on its siblings. Items register themselves in their parent's Children
 * list when loaded and leave it when unloaded, so CloseAll walks only loaded items. Depth is
 * counted on load and multiplied by IndentPerLevel to give the read-only Indent. CanCollapse set
 * to false pins an item open: it is re-expanded when collapsed and skipped by CloseAll.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Dazzle.AppMonitor.WpfUi
{
    public class FullRowSelectTreeViewItem : TreeViewItem
    {
        /// <summary>
        /// Loaded child items of this item, filled and emptied by those children's Loaded and
        /// Unloaded handlers; CloseAll recurses through it and ClearAllSubCat checks its count to
        /// decide whether to descend.
        /// </summary>
        internal IList<FullRowSelectTreeViewItem> Children = new List<FullRowSelectTreeViewItem>();

        public FullRowSelectTreeViewItem()
        {
            // Each instance takes the next value of the static counter, so ids run 0, 1, 2 in
            // construction order.
            id = __nextid++;
            Indent = DEFAULT_INDENT;
            // Depth, Indent and registration are computed on Loaded, when the container sits under
            // its owning ItemsControl; until then Indent stays at DEFAULT_INDENT.
            Loaded += (_, __) =>
            {
                Depth = CalculateDepth();
                Indent = CalculateIndent(this);
                ItemsControl items = ItemsControlFromItemContainer(this);
                if (items is FullRowSelectTreeView)
                {
                    ((FullRowSelectTreeView)items).Children.Add(this);
                }
                else if (items is FullRowSelectTreeViewItem)
                {
                    ((FullRowSelectTreeViewItem)items).Children.Add(this);
                    // A child loaded under an already expanded parent starts marked as a
                    // sub-category, matching what OnSelected or OnExpanded set on the parent's
                    // other children.
                    IsSubCat = ((FullRowSelectTreeViewItem)items).IsExpanded;
                }
            };
            // Removal mirrors the Loaded registration so CloseAll stops walking items that have
            // left the tree.
            Unloaded += (_, __) =>
            {
                ItemsControl items = ItemsControlFromItemContainer(this);
                if (items is FullRowSelectTreeView)
                {
                    ((FullRowSelectTreeView)items).Children.Remove(this);
                }
                else if (items is FullRowSelectTreeViewItem)
                {
                    ((FullRowSelectTreeViewItem)items).Children.Remove(this);
                }
            };

        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new FullRowSelectTreeViewItem();
        }


        /// <summary>
        /// Focus moving onto the item selects it, which runs the OnSelected logic; marking the
        /// event handled stops it from bubbling on to ancestor items.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            IsSelected = true;
            e.Handled = true;
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is FullRowSelectTreeViewItem;
        }

        public int IndentPerLevel
        {
            get { return (int)GetValue(IndentPerLevelProperty); }
            set { SetValue(IndentPerLevelProperty, value); }
        }

        /// <summary>
        /// Indent added per nesting level; with the default 0 every item's Indent is 0.
        /// </summary>
        public static DependencyProperty IndentPerLevelProperty =
            DependencyProperty.Register("IndentPerLevel",
                typeof(int), typeof(FullRowSelectTreeViewItem),
                new PropertyMetadata(0, IndentPerLevelChanged));

        /// <summary>
        /// Recomputes Indent from the current Depth; if this fires before Loaded, Depth is still 0
        /// and Indent stays 0 until the Loaded handler recalculates it.
        /// </summary>
        private static void IndentPerLevelChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is FullRowSelectTreeViewItem item)
            {
                item.Indent = CalculateIndent(item);
            }
        }

        /// <summary>
        /// Read-only dependency property, so templates can bind to Indent while only this class can
        /// set it through the key.
        /// </summary>
        private static DependencyPropertyKey IndentProperty =
            DependencyProperty.RegisterReadOnly("Indent",
                typeof(int), typeof(FullRowSelectTreeViewItem),
                new PropertyMetadata(DEFAULT_INDENT));

        /// <summary>
        /// The getter returns the _Indent field; the private setter writes both the field and the
        /// dependency property so the two stay equal.
        /// </summary>
        public int Indent
        {
            get
            {
                return _Indent;
            }
            private set
            {
                _Indent = value;
                SetValue(IndentProperty, value);
            }
        }
        /// <summary>
        /// True marks the item as a direct child of the item most recently selected or expanded;
        /// OnSelected, OnExpanded, ClearAllSubCat, the Loaded handler and the tree's CloseAll set
        /// and clear it.
        /// </summary>
        public static DependencyProperty SubCatProperty =
            DependencyProperty.Register("IsSubCat", typeof(bool), typeof(FullRowSelectTreeViewItem));

        public static DependencyProperty ExpanderVisibilityProperty =
            DependencyProperty.Register("ExpanderVisibility",
                typeof(Visibility), typeof(FullRowSelectTreeViewItem),
                new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// When set to false on a collapsed item, the change callback expands it; OnCollapsed and
        /// CloseAll also refuse to collapse such an item.
        /// </summary>
        public static DependencyProperty CanCollapseProperty =
    DependencyProperty.Register("CanCollapse",
        typeof(bool), typeof(FullRowSelectTreeViewItem),
        new PropertyMetadata(true, CanCollapsePropertyChanged));

        public bool IsSubCat
        {
            get { return (bool)GetValue(SubCatProperty); }
            set { SetValue(SubCatProperty, value); }
        }

        public int Depth
        {
            get;
            private set;
        }

        /// <summary>
        /// Counts this item and each ancestor item up to the owning TreeView: a top-level item gets
        /// 1, its child 2. If the walk runs out of owners without reaching a TreeView, the result
        /// is 0.
        /// </summary>
        private int CalculateDepth()
        {
            ItemsControl items = this;
            int depth = 0;
            while (items != null && !(items is FullRowSelectTreeView) && !(items is TreeView))
            {
                depth++;
                items = ItemsControlFromItemContainer(items);
            }
            if (items != null)
                return depth;
            return 0;
        }

        /// <summary>
        /// Collapses and deselects this item unless it is in exceptions or CanCollapse is false,
        /// then still recurses into its expanded children, so the non-excepted descendants of a
        /// kept item are closed too. An item that is not expanded is not entered at all. Returns
        /// true if any item in the subtree was collapsed.
        /// </summary>
        internal bool CloseAll(IList<FullRowSelectTreeViewItem> exceptions)
        {
            if (IsExpanded)
            {
                bool closed = false;
                if (exceptions.Contains(this) == false && CanCollapse)
                {
                    IsExpanded = false;
                    IsSelected = false;
                    closed = true;
                }

                foreach (FullRowSelectTreeViewItem child in Children)
                {
                    if (child.IsExpanded)
                    {
                        closed |= child.CloseAll(exceptions);
                    }
                }

                return closed;
            }
            return false;
        }

        /// <summary>
        /// Selection makes this item the focus of the tree: siblings lose IsSubCat, direct children
        /// gain it, and every expanded branch off the root-to-item path is collapsed.
        /// </summary>
        protected override void OnSelected(RoutedEventArgs e)
        {
            ItemsControl current = this;
            ItemsControl parent = ItemsControlFromItemContainer(current);

            // Only realized containers are touched; ContainerFromItem returns null for items
            // without a generated container, and those are skipped.
            foreach (var item in parent.Items)
            {
                FullRowSelectTreeViewItem treeViewItem = (FullRowSelectTreeViewItem)parent.ItemContainerGenerator.ContainerFromItem(item);
                if (treeViewItem != null)
                {
                    treeViewItem.IsSubCat = false;
                }
            }

            foreach (var item in current.Items)
            {
                FullRowSelectTreeViewItem treeViewItem = (FullRowSelectTreeViewItem)current.ItemContainerGenerator.ContainerFromItem(item);
                if (treeViewItem != null)
                {
                    treeViewItem.IsSubCat = true;
                }
            }

            // Path from the top-level item down to this item, built by inserting each ancestor at
            // the front; it becomes the exception list so the chain being selected stays open.
            IList<FullRowSelectTreeViewItem> items = new List<FullRowSelectTreeViewItem>();
            while (current != null && !(current is FullRowSelectTreeView) && !(current is TreeView))
            {
                if (current is FullRowSelectTreeViewItem)
                {
                    items.Insert(0, (FullRowSelectTreeViewItem)current);
                }

                current = ItemsControlFromItemContainer(current);
            }

            // Only a FullRowSelectTreeView has CloseAll; under a plain TreeView nothing is
            // collapsed.
            bool closed = false;
            if (current is FullRowSelectTreeView)
            {
                closed = ((FullRowSelectTreeView)current).CloseAll(items);
            }

            // After a collapse, selection is cleared and set again so the Selected handling runs
            // once more; on that pass the other branches are already closed, CloseAll returns
            // false and base.OnSelected runs.
            if (closed)
            {
                IsSelected = false;
                IsSelected = true;
                return;
            }

            base.OnSelected(e);
        }

        /// <summary>
        /// With IndentPerLevel 16, an item at Depth 3 gets Indent 48.
        /// </summary>
        private static int CalculateIndent(FullRowSelectTreeViewItem fullRowSelectTreeViewItem)
        {
            return fullRowSelectTreeViewItem.IndentPerLevel * fullRowSelectTreeViewItem.Depth;
        }

        public Visibility ExpanderVisibility
        {
            get { return (Visibility)GetValue(ExpanderVisibilityProperty); }
            set { SetValue(ExpanderVisibilityProperty, value); }
        }

        public bool CanCollapse
        {
            get { return (bool)GetValue(CanCollapseProperty); }
            set { SetValue(CanCollapseProperty, value); }
        }
        /// <summary>
        /// Acts only when CanCollapse turns false on a collapsed item, expanding it; turning it
        /// back to true collapses nothing.
        /// </summary>
        private static void CanCollapsePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var item = sender as FullRowSelectTreeViewItem;
            if (item != null && !item.IsExpanded)
            {
                if (!item.CanCollapse)
                {
                    item.IsExpanded = true;
                }
            }
        }

        protected override void OnExpanded(RoutedEventArgs e)
        {
            ItemsControl current = this;

            var wasSelected = false;

            // If the expand came from an item that was not yet selected, selecting it runs
            // OnSelected, which does the sibling, child and collapse work, and everything below is
            // skipped, including base.OnExpanded.
            if (e.OriginalSource is FullRowSelectTreeViewItem)
            {
                var orig = e.OriginalSource as FullRowSelectTreeViewItem;
                if (!orig.IsSelected)
                {
                    orig.IsSelected = true;
                    wasSelected = true;
                }
            }
            
            // Otherwise the same sibling, child and collapse steps as OnSelected run here, without
            // the reselect step, before base.OnExpanded.
            if (!wasSelected)
            {
                ItemsControl parent = ItemsControlFromItemContainer(current);

                foreach (var item in parent.Items)
                {
                    FullRowSelectTreeViewItem treeViewItem = (FullRowSelectTreeViewItem)parent.ItemContainerGenerator.ContainerFromItem(item);
                    if (treeViewItem != null)
                    {
                        treeViewItem.IsSubCat = false;
                    }
                }

                foreach (var item in current.Items)
                {
                    FullRowSelectTreeViewItem treeViewItem = (FullRowSelectTreeViewItem)current.ItemContainerGenerator.ContainerFromItem(item);
                    if (treeViewItem != null)
                    {
                        treeViewItem.IsSubCat = true;
                    }
                }

                IList<FullRowSelectTreeViewItem> items = new List<FullRowSelectTreeViewItem>();
                while (current != null && !(current is FullRowSelectTreeView) && !(current is TreeView))
                {
                    if (current is FullRowSelectTreeViewItem)
                    {
                        items.Insert(0, (FullRowSelectTreeViewItem)current);
                    }

                    current = ItemsControlFromItemContainer(current);
                }

                if (current is FullRowSelectTreeView)
                {
                    ((FullRowSelectTreeView)current).CloseAll(items);
                }

                base.OnExpanded(e);
            }
        }

        /// <summary>
        /// Clears IsSubCat on every realized container below container, descending into an item
        /// only when its Children list is non-empty.
        /// </summary>
        private void ClearAllSubCat(ItemsControl container)
        {
            foreach (var item in container.Items)
            {
                FullRowSelectTreeViewItem treeViewItem = (FullRowSelectTreeViewItem)container.ItemContainerGenerator.ContainerFromItem(item);
                if (treeViewItem != null)
                {
                    if (treeViewItem.Children.Count > 0)
                    {
                        ClearAllSubCat(treeViewItem);
                    }

                    treeViewItem.IsSubCat = false;
                }
            }
        }

        /// <summary>
        /// A collapsible item clears IsSubCat through its whole subtree before collapsing; a pinned
        /// item is expanded again at once and the event is marked handled, so it stays open.
        /// </summary>
        protected override void OnCollapsed(RoutedEventArgs e)
        {
            if (CanCollapse)
            {
                ClearAllSubCat(this);

                base.OnCollapsed(e);
                return;
            }

            IsExpanded = true;
            e.Handled = true;
        }

        /// <summary>
        /// Shared across all instances and incremented once per constructed item.
        /// </summary>
        private static int __nextid = 0;
        private const int DEFAULT_INDENT = 0;

        private int id;

        public event RoutedEventHandler AlertSelected
        {
            add { this.AddHandler(AlertSelectedEvent, value); }
            remove { this.RemoveHandler(AlertSelectedEvent, value); }
        }
        /// <summary>
        /// Direct routing: handlers run only on the item the event is raised on, with no bubbling
        /// to ancestors.
        /// </summary>
        public static readonly RoutedEvent AlertSelectedEvent =
            EventManager.RegisterRoutedEvent("AlertSelected", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(FullRowSelectTreeViewItem));

        public event RoutedEventHandler AlertUnselected
        {
            add { this.AddHandler(AlertUnselectedEvent, value); }
            remove { this.RemoveHandler(AlertUnselectedEvent, value); }
        }
        public static readonly RoutedEvent AlertUnselectedEvent =
            EventManager.RegisterRoutedEvent("AlertUnselected", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(FullRowSelectTreeViewItem));

        /// <summary>
        /// Backing field for Indent, read by the getter instead of the dependency property.
        /// </summary>
        private int _Indent;
    }
}

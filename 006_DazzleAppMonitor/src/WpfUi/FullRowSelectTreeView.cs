/*
 * Tree view whose item containers are FullRowSelectTreeViewItem instances; those items add
 * themselves to Children when they load as top-level items and remove themselves when unloaded.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Dazzle.AppMonitor.WpfUi
{
    public class FullRowSelectTreeView : TreeView
    {
        internal IList<FullRowSelectTreeViewItem> Children;

        public FullRowSelectTreeView()
        {
            Children = new List<FullRowSelectTreeViewItem>();
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new FullRowSelectTreeViewItem();
        }


        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is FullRowSelectTreeViewItem;
        }

        /// <summary>
        /// Collapses every expanded branch whose items are not in exceptions, clears IsSubCat on
        /// each top-level item, and returns true if anything was collapsed, which the item's
        /// OnSelected uses to decide whether to reselect.
        /// </summary>
        internal bool CloseAll(IList<FullRowSelectTreeViewItem> exceptions)
        {
            bool closed = false;
            foreach (FullRowSelectTreeViewItem child in Children)
            {
                if (child.IsExpanded)
                {
                    closed |= child.CloseAll(exceptions);
                }

                child.IsSubCat = false;
            }

            return closed;
        }
    }
}

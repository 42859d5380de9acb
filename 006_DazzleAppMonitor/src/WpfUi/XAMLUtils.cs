/*
 * Helpers for walking WPF element trees. Upward searches share one ancestor iterator, which takes
 * the content parent for content elements and otherwise the visual parent, and stops before a
 * given object. Downward searches share a depth-first visual child enumerator. A separate routine
 * searches tree view containers for a data item.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace Dazzle.AppMonitor.WpfUi
{
    internal static class XAMLUtils
    {
        /// <summary>
        /// Yields ancestors from the nearest upward, excluding both child itself and stopAt. The
        /// walk ends at the root, at stopAt, or when an element reports itself as its own parent.
        /// Content elements try the content parent and then the logical parent before the visual
        /// parent.
        /// </summary>
        public static IEnumerable<DependencyObject> GetAllAncestors(DependencyObject child, object stopAt)
        {
            while (true)
            {
                DependencyObject parent = null;
                if (child is ContentElement)
                {
                    parent = ContentOperations.GetParent((ContentElement)child);
                    if (parent == null && child is FrameworkContentElement)
                    {
                        parent = ((FrameworkContentElement)child).Parent;
                    }
                }

                if( parent == null ) 
                    parent = VisualTreeHelper.GetParent(child);

                if (parent == stopAt || parent == null)
                    yield break;

                if (parent == child)
                    yield break;

                yield return parent;

                child = parent;
                parent = null;
            }
        }

        public static bool IsAncestor(DependencyObject child, DependencyObject parent)
        {
            return IsAncestor(child, parent, null);
        }

        /// <summary>
        /// Passing null as StopAt walks to the root, because the walk stops at a null parent
        /// anyway.
        /// </summary>
        public static bool IsAncestor(DependencyObject child, DependencyObject parent, Object StopAt)
        {
            foreach( var anc in GetAllAncestors(child,StopAt))
            {
                if (anc == parent)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true when any ancestor's value for the property equals value; Equals is called
        /// on value, so value must be non-null.
        /// </summary>
        public static bool AncestorHasProperty(DependencyObject child, DependencyProperty property, Object value, Object StopAt)
        {
            foreach (var anc in GetAllAncestors(child, StopAt))
            {
                if (value.Equals( anc.GetValue(property)) )
                    return true;
            }
            return false;
        }

        public static DependencyObject GetAncestor(DependencyObject obj, Type type)
        {
            return GetAncestor(obj, type, null);
        }

        /// <summary>
        /// Returns the nearest ancestor whose type is type or derives from it, or null when none is
        /// found before StopAt or the root.
        /// </summary>
        public static DependencyObject GetAncestor(DependencyObject obj, Type type, object StopAt)
        {
            foreach (var anc in GetAllAncestors(obj,StopAt ))
            {
                if (type == anc.GetType())
                {
                    return anc;
                }

                if (type.IsAssignableFrom(anc.GetType()))
                {
                    return anc;
                }
            }

            return null;
        }

        /// <summary>
        /// Depth-first pre-order: each child is yielded before its own descendants, and parent
        /// itself is not yielded.
        /// </summary>
        public static IEnumerable<DependencyObject> EnumerateVisualChildren(DependencyObject parent)
        {
            if (parent == null)
                yield break;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); ++i)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child != null)
                {
                    yield return child;

                    foreach ( var x in EnumerateVisualChildren(child))
                    {
                        yield return x;
                    }
                }
            }
        }

        public static IEnumerable<DependencyObject> GetChildrenByType(this DependencyObject parent, Type type)
        {
            foreach ( var child in EnumerateVisualChildren(parent))
            {
                if (type.IsInstanceOfType(child))
                    yield return child;
            }
        }


        /// <summary>
        /// Yields the descendants of root whose value for targetProperty is not null, in
        /// depth-first order.
        /// </summary>
        public static IEnumerable<FrameworkElement> FindChildrenWithProperty(FrameworkElement root, DependencyProperty targetProperty)
        {
            foreach ( var child in EnumerateVisualChildren(root))
            {
                if (null != child.GetValue(targetProperty))
                {
                    yield return child as FrameworkElement;
                }
            }
        }

        /// <summary>
        /// Searches the items depth-first for targetDataItem by reference and returns its
        /// TreeViewItem container, which is null when that container is not realized. It recurses
        /// only into items whose child containers are already generated, so unrealized branches are
        /// not searched.
        /// </summary>
        public static System.Windows.Controls.TreeViewItem FindItemInTree(ItemsControl container, Object targetDataItem)
        {
            foreach (var dataItem in container.Items)
            {
                TreeViewItem item = container.ItemContainerGenerator.ContainerFromItem(dataItem) as TreeViewItem;

                if (dataItem == targetDataItem)
                    return item;

                if (item != null && item.Items.Count > 0)
                {
                    TreeViewItem subItem=null;
                    if(item.ItemContainerGenerator.Status== System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                    {
                        subItem = FindItemInTree(item, targetDataItem);
                    }
                    if (subItem != null )
                        return subItem;
                }
            }
            return null;
        }
    }
}

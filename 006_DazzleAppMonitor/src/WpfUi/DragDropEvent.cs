/*
 * Carries one completed drop to Dropped handlers: the dragged DataContext and its source element,
 * the target element and its DataContext, the platform drag arguments and the flying icon's size.
 * The constructor sets every value, and only Target has a public setter, so a handler can replace
 * it.
 */
using System;
using System.Windows;

namespace Dazzle.AppMonitor.WpfUi
{
    public class DragDropEvent: EventArgs
    {
        public object Source
        {
            get;
            private set;
        }

        public FrameworkElement SourceElement
        {
            get;
            private set;
        }

        public FrameworkElement DestinationElement
        {
            get;
            private set;
        }

        public object Target
        {
            get;
            set;
        }

        public DragEventArgs EventArgs
        {
            get;
            private set;
        }

        /// <summary>
        /// 0x0 when no icon adorner existed at the time of the drop.
        /// </summary>
        public Size DraggedElementSize
        {
            get;
            private set;
        }

        public DragDropEvent(object source, FrameworkElement sourceElement, object target, FrameworkElement destElement, DragEventArgs eventArgs, Size draggedSize)
        {
            Source = source;
            SourceElement = sourceElement;
            Target = target;
            DestinationElement = destElement;
            EventArgs = eventArgs;
            DraggedElementSize = draggedSize;
        }
    }
}

/*
 * Turns INotifyCollectionChanged events into typed callbacks and, on top of that, relays
 * PropertyChanged from the items of a collection. CollectionChangeHandler<T> listens to its Source
 * and converts each changed item with Converter. It then calls OnAdd, OnRemove or OnReplace,
 * followed by OnCollectionChangeDone after every event. CollectionMonitor<T> installs its own
 * OnAdd and OnRemove to attach and detach item PropertyChanged handlers, rebuilds those
 * subscriptions on Reset, and re-raises item changes from its own PropertyChanged event, with the
 * item as sender.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

using Dazzle.Logger;

namespace Dazzle
{
    /// <summary>
    /// Forwards add, remove and replace notifications from a source collection to callbacks,
    /// converting each item through Converter first. Move is ignored; Reset is passed to OnReset.
    /// </summary>
    public class CollectionChangeHandler<T> : IDisposable
    {
        public string DBName { get; set;}

        public override string ToString()
        {
            return "CollectionChangeHandler(" + DBName + ")";
        }

        private INotifyCollectionChanged _source;
        /// <summary>
        /// Moves the handler from the old collection to the new one. Assigning the same instance
        /// again does nothing, so the handler is never attached twice to one source.
        /// </summary>
        public INotifyCollectionChanged Source
        {
            get
            {
                return _source;
            }
            set
            {
                if (_source != value)
                {
                    if (_source != null)
                        _source.CollectionChanged -= CollectionChanged;
                    _source = value;
                    if (_source != null)
                        _source.CollectionChanged += CollectionChanged;
                }
            }
        }

        public Action OnCollectionChangeDone { get; set; }
        public Action<T> OnAdd { get; set; }
        public Action<T> OnRemove { get; set; }
        public Action OnDispose { get; set; }
        public Action<T,T> OnReplace { get; set; }
        public Func<object, T> Converter { get; set; }

        private bool disposed;

        /// <summary>
        /// Only this constructor installs the remove-then-add replace action. The others set
        /// OnReplace to the supplied action, and if that is null, replace events are ignored.
        /// </summary>
        public CollectionChangeHandler()
        {
            Converter = DefaultConverter;
            OnReplace = DefaultReplaceAction;
        }
        /// <summary>
        /// collection changed handler. calls back on changes. 
        /// </summary>
        public CollectionChangeHandler(INotifyCollectionChanged sourceCollection, Action<T> addAction, Action<T> removeAction, Action <T,T> replaceAction)
            : this(sourceCollection, DefaultConverter, addAction, removeAction, replaceAction)
        {
        }

        public CollectionChangeHandler(INotifyCollectionChanged sourceCollection, Func<object,T> converter, Action<T> addAction, Action<T> removeAction, Action<T, T> replaceAction)
        {
            // Used only by ToString. The parameterless constructor leaves it null.
            DBName = typeof (T).Name;
            Source = sourceCollection;
            OnAdd = addAction;
            OnRemove = removeAction;
            OnReplace = replaceAction;
            Converter = converter;
        }

        /// <summary>
        /// A plain cast, which throws for an item that is not a T.
        /// </summary>
        private static T DefaultConverter(object o)
        {
            return (T)o;
        }

        private void DefaultReplaceAction(T removed, T added)
        {
            // Call remove first so that if an item go from trying to install to been installed - we correctly represent that in the front end
            if (OnRemove != null)
                OnRemove(removed);

            if (OnAdd != null)
                OnAdd(added);
        }


        /// <summary>
        /// Move events match no case in the switch, but OnCollectionChangeDone still runs for them,
        /// as it does after every other action.
        /// </summary>
        void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (disposed)
            {
                Tracer.Misc.Trace("Warning CollectionChangedHandler called after displosed");
                return;
            }

            switch (e.Action)
            {
            case NotifyCollectionChangedAction.Add:
                OnItemsAdded (e.NewItems);
                break;
            case NotifyCollectionChangedAction.Remove:
                OnItemsRemoved (e.OldItems);
                break;
            case NotifyCollectionChangedAction.Replace:
                OnItemsReplaced (e.OldItems, e.NewItems);
                break;
            case NotifyCollectionChangedAction.Reset:
                OnReset();
                break;
            }
            if (OnCollectionChangeDone != null)
                OnCollectionChangeDone();
        }

        protected virtual void OnReset()
        {
        }

        /// <summary>
        /// Items in the list are converted and reported one at a time, in list order.
        /// </summary>
        void OnItemsAdded(IList iList)
        {
            if (OnAdd == null)
                return;
            foreach (Object o in iList)
            {
                T i = Converter(o);
                OnAdd(i);
            }
        }

        void OnItemsRemoved(IList iList)
        {
            if (OnRemove == null)
                return;

            foreach (Object o in iList)
            {
                T i = Converter (o);
                OnRemove(i);
            }
        }
        
        private void OnItemsReplaced(IList oldItems,IList newItems)
        {
            if (OnReplace == null)
            {
                return;
            }

            if (Converter == null)
            {
                Tracer.Misc.Trace("Warning Converter null");
                return;
            }

            // Old and new items are paired by index. If the counts differ, the extra items on the
            // longer side are not reported.
            for (int i = 0; i < oldItems.Count && i < newItems.Count; i++)
            {
                T item = Converter (oldItems[i]);

                T item2 = Converter (newItems[i]);

                OnReplace(item, item2);
            }
        }
        /// <summary>
        /// A second call does nothing. Source is detached first so no new events arrive; OnDispose
        /// runs once; and every callback is cleared so none is called again.
        /// </summary>
        public virtual void Dispose()
        {
            if (disposed)
            {
                return;
            }

            Source = null;
            if (OnDispose != null)
            {
                OnDispose();
                OnDispose = null;
            }
            OnAdd = null;
            OnRemove = null;
            OnReplace = null;
            Converter = null;
            disposed = true;
        }
    }

    /// <summary>
    /// The item relay uses the base add and remove hooks, so assigning OnAdd or OnRemove from
    /// outside replaces the subscription logic.
    /// </summary>
    public class CollectionMonitor<T> : CollectionChangeHandler<T>, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Records each item that was given a handler, so Reset can detach them even after the
        /// collection's contents are gone.
        /// </summary>
        private readonly List<INotifyPropertyChanged> _subscribed = new List<INotifyPropertyChanged>();

        /// <summary>
        /// Uses the base parameterless constructor, so Converter is the plain cast, and a replace
        /// removes and then adds, which moves the handler from the old item to the new one.
        /// Existing items are subscribed only when the source also implements ICollection.
        /// </summary>
        public CollectionMonitor (INotifyCollectionChanged collection)
        {
            Source = collection;
            ICollection c = Source as ICollection;
            if (c != null)
            {
                foreach (object o in c)
                    Subscribe(o);
            }

            OnAdd = delegate (T item)
                {
                    //subscribe to property changed event on items
                    Subscribe(item);
                };
            // Detaches one handler and one list entry. An item present twice was subscribed twice
            // and needs two removals.
            OnRemove = delegate(T item)
                {
                    //unsubscribe to property changed event on items
                    INotifyPropertyChanged childItem = item as INotifyPropertyChanged;
                    if (childItem != null)
                    {
                        childItem.PropertyChanged -= ItemPropertyChanged;
                        _subscribed.Remove(childItem);
                    }
                };
        }

        private void Subscribe(object item)
        {
            INotifyPropertyChanged childItem = item as INotifyPropertyChanged;
            if (childItem != null)
            {
                childItem.PropertyChanged += ItemPropertyChanged;
                _subscribed.Add(childItem);
            }
        }

        private void ItemPropertyChanged(object item, PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(item, e);
        }

        /// <summary>
        /// A Reset event carries no item lists, so every tracked handler is detached and the
        /// current contents are subscribed again from scratch.
        /// </summary>
        protected override void OnReset()
        {
            foreach (INotifyPropertyChanged childItem in _subscribed)
                childItem.PropertyChanged -= ItemPropertyChanged;
            _subscribed.Clear();

            ICollection c = Source as ICollection;
            if (c != null)
            {
                foreach (object o in c)
                    Subscribe(o);
            }
        }

        /// <summary>
        /// Detaches from the items now in Source, not from _subscribed, and then the base class
        /// clears Source and the callbacks.
        /// </summary>
        public override void Dispose()
        {
            ICollection c = Source as ICollection;
            if (c != null)
            {
                foreach (object o in c)
                {
                    INotifyPropertyChanged childItem = o as INotifyPropertyChanged;
                    if (childItem != null)
                        childItem.PropertyChanged -= ItemPropertyChanged;
                }
            }
            base.Dispose();
        }
    }
}

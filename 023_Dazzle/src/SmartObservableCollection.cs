using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Dazzle
{
    /// <summary>
    /// A collection that can hold back its change notices while a batch of edits is made.
    /// </summary>
    public interface IBatchedCollection
    {
        /// <summary>
        /// Starts a batch. Batches nest: only the outermost End releases the notices.
        /// </summary>
        void Start();

        /// <summary>
        /// Ends a batch. When the outermost batch changed anything, listeners get one Reset.
        /// </summary>
        void End();
    }

    /// <summary>
    /// An object that belongs to an owner.
    /// </summary>
    public interface IOwned<T>
    {
        T Owner { get; }
    }

    /// <summary>
    /// An ObservableCollection whose edits between Start and End reach the listeners as a single
    /// Reset.
    /// </summary>
    public class SmartObservableCollection<T> : ObservableCollection<T>, IBatchedCollection
    {
        private int batchDepth;
        private bool changedInBatch;

        public SmartObservableCollection() { }

        public SmartObservableCollection(List<T> list) : base(list) { }

        public SmartObservableCollection(IEnumerable<T> items) : base(items) { }

        public void Start()
        {
            batchDepth++;
        }

        public void End()
        {
            if (batchDepth > 0 && --batchDepth == 0 && changedInBatch)
            {
                changedInBatch = false;
                base.OnPropertyChanged(new PropertyChangedEventArgs("Count"));
                base.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (batchDepth > 0)
                changedInBatch = true;
            else
                base.OnCollectionChanged(e);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (batchDepth == 0)
                base.OnPropertyChanged(e);
        }
    }
}

using System;

namespace Dazzle
{
    public delegate void IsBusyDelegate(bool busy);
    public delegate void JobsAllFinishedDelegate();
    public delegate void JobFinishedDelegate(string description);
    public delegate void JobStartedDelegate(string description);
    public delegate void JobScheduledDelegate(string description);

    /// <summary>
    /// A queue of jobs run one at a time on a background thread, high priority before low.
    /// </summary>
    public interface IBackgroundJobList
    {
        /// <summary>
        /// Raised with true when a job that marks the list busy starts, and false when the queues run empty.
        /// </summary>
        event IsBusyDelegate IsBusy;

        /// <summary>
        /// Queues a job at the front of the low-priority queue, or moves a queued job with the same
        /// identifier there. True when a new entry was made.
        /// </summary>
        bool AddToLowPriorityQueueOrReorder(string identifier, Action action);

        bool AddToLowPriorityQueueOrReorder(string identifier, Action action, bool Busy);

        /// <summary>
        /// Queues a job at the rear of the high-priority queue.
        /// </summary>
        void AddToHighPriorityQueue(string description, Action action);

        void AddToHighPriorityQueue(string description, Action action, Action cancelAction, bool preventDuplicates);

        /// <summary>
        /// With jumpQueue, the job goes to the front of the high-priority queue instead of the rear.
        /// </summary>
        void AddToHighPriorityQueue(string description, Action action, bool jumpQueue);

        /// <summary>
        /// Runs the action on the thread pool, outside the queues.
        /// </summary>
        void StartAsyncAction(string description, Action action);

        /// <summary>
        /// Drops every queued job except the one that may be running.
        /// </summary>
        void ClearPendingJobs();
    }
}

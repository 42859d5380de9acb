/*
 * Runs queued actions one at a time on a background thread owned by each list. A high-priority
 * FIFO queue is drained before a low-priority queue, and re-adding a low-priority id moves that
 * entry to the front. Fire-and-forget thread-pool actions are counted separately.
 * BackgroundJobList is the public facade: it passes queueing to JobListHandler, which owns both
 * JobEntryList queues, a lock object and a lazily started worker thread. Enqueue calls take the
 * lock, start the thread if needed and pulse it. The worker takes the front entry, releases the
 * lock while the job runs, then re-takes it and removes that entry, so a running job stays at the
 * front of its queue until it ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Dazzle.Logger;
using System.Linq;

namespace Dazzle
{
    public class BackgroundJobList : IBackgroundJobList
    {
        /// <summary>
        /// Created lazily on the first read of Instance; the setter lets another IBackgroundJobList
        /// implementation replace it.
        /// </summary>
        static IBackgroundJobList _instance;

        public static IBackgroundJobList Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new BackgroundJobList();
                return _instance;
            }
            set { _instance = value; }
        }

        private readonly JobListHandler handler;
        /// <summary>
        /// Every constructed list adds itself here and the shown code never removes one, so
        /// AnyListHasActiveOrPendingJobs checks every list ever created.
        /// </summary>
        private static readonly IList<BackgroundJobList> allLists = new List<BackgroundJobList>();

        public static bool AnyListHasActiveOrPendingJobs
        {
            get { return allLists.Any(al => al.HasActiveOrPendingJobs); }
        }

        public bool HasActiveOrPendingJobs
        {
            // True while either queue holds an entry or a StartAsyncAction action is still in
            // flight. An entry is removed only after its job returns, so the job currently running
            // counts as pending.
            get { return !handler.IsEmpty || Thread.VolatileRead(ref asyncCounter) > 0; }
        }

        /// <summary>
        /// The private default constructor used by Instance gives the worker thread a fixed name.
        /// </summary>
        BackgroundJobList(): this("NorsavanJobList")
        {}

        public void ClearPendingJobs()
        {
            handler.ClearPendingJobs();
        }

        /// <summary>
        /// Each list has its own handler and therefore its own worker thread, named after threadid;
        /// jobs on different lists can run concurrently.
        /// </summary>
        public BackgroundJobList(string threadid)
        {
            handler = new JobListHandler(threadid);
            handler.IsBusy += handler_IsBusy;
            allLists.Add(this);
        }

        void handler_IsBusy(bool busy)
        {
            if (IsBusy != null)
                IsBusy(busy);
        }
        
        /// <summary>
        /// Number of StartAsyncAction actions handed to the thread pool and not yet finished. It is
        /// changed only with Interlocked and read with VolatileRead.
        /// </summary>
        private int asyncCounter;

        /// <summary>
        /// Runs the action on the thread pool, not on this list's worker, so it is not ordered with
        /// queued jobs. Exceptions are logged and swallowed, and the counter is decremented in
        /// finally so it drops even when the action throws.
        /// </summary>
        public void StartAsyncAction(string description, Action action)
        {
            Interlocked.Increment(ref asyncCounter);
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Tracer.BG.Error(e, "Exception occured while trying to execute async action " + description);
                }
                finally
                {
                    Interlocked.Decrement(ref asyncCounter);
                }
            });
        }

        public event IsBusyDelegate IsBusy;

        /// <summary>
        /// Low-priority overload with Busy false. It returns true when a new entry was created and
        /// false when an entry with the same identifier was already queued and was moved to the
        /// front.
        /// </summary>
        public bool AddToLowPriorityQueueOrReorder(string identifier, Action action)
        {
            return handler.AddToLowPriorityQueueOrReorder(identifier, action, false);
        }

        /// <summary>
        /// Appends to the rear of the high-priority queue with Busy true, no cancel action and no
        /// duplicate check.
        /// </summary>
        public void AddToHighPriorityQueue(string description, Action action)
        {
            handler.AddToHighPriorityQueue(description, action,null, true, false);
        }

        public bool AddToLowPriorityQueueOrReorder(string identifier, Action action, bool Busy)
        {
            return handler.AddToLowPriorityQueueOrReorder(identifier, action, Busy);
        }

        /// <summary>
        /// preventDuplicates compares only against the current front of the high-priority queue.
        /// cancelAction runs if ClearPendingJobs later drops this entry.
        /// </summary>
        public void AddToHighPriorityQueue(string description, Action action, Action cancelAction,bool preventDuplicates)
        {
            handler.AddToHighPriorityQueue(description, action,cancelAction, true, preventDuplicates);
        }

        /// <summary>
        /// With jumpQueue the job is put at the front. It runs right after any job already
        /// executing, because the running entry is later removed by reference, not by position.
        /// </summary>
        public void AddToHighPriorityQueue(string description, Action action, bool jumpQueue)
        {
            handler.AddToHighPriorityQueue(description, action, null, true, false, jumpQueue);
        }
        
        public event JobsAllFinishedDelegate JobsAllFinished;

        public event JobFinishedDelegate JobFinished;

        public event JobStartedDelegate JobStarted;


        public event JobScheduledDelegate JobScheduled;
    }

    /// <summary>
    /// Owns the two queues and the worker thread. Every queue change happens under lockObject,
    /// which the worker also holds except while a job runs or while it waits.
    /// </summary>
    class JobListHandler
    {
        private readonly JobEntryList highPriorityList = new JobEntryList();
        private readonly JobEntryList lowPriorityList = new JobEntryList();
        private readonly object lockObject = new object();
        /// <summary>
        /// Guards only the double-checked creation of pollingThread.
        /// </summary>
        private readonly object threadCreationLock = new object();

        private Thread pollingThread;
        private readonly string threadName;

        /// <summary>
        /// Counts wake-up requests since the worker last slept. The worker's timed wait treats a
        /// positive value as a pulse it missed, and resets the count after every wake.
        /// </summary>
        private long jobCount;

        public JobListHandler(string name)
        {
            threadName = name;
        }

        internal delegate void IsBusyDelegate(bool busy);
        internal event IsBusyDelegate IsBusy;

        private void MarkBusy(bool busy)
        {
            if (IsBusy != null)
                IsBusy(busy);
        }

        /// <summary>
        /// Cancel actions run synchronously while the lock is held, so one that enqueues from
        /// another thread would block until this method returns.
        /// </summary>
        public void ClearPendingJobs()
        {
            lock (lockObject)
            {
                Tracer.BG.Trace("Clearing pending jobs from background queue...");
                if (!highPriorityList.IsEmpty)
                {
                    // The front entry may be the job now running. It is taken out with the rest
                    // and put back afterwards, without having its cancel action run.
                    var first = highPriorityList.GetFirstJobEntry();
                    //remove all except first
                    while (!highPriorityList.IsEmpty)
                    {
                        var entry = highPriorityList.GetFirstJobEntry();
                        Tracer.BG.Trace("  Remove HP job :" + entry.Id);
                        highPriorityList.RemoveJobEntry(entry);
                        if (entry != first && entry.CancelAction != null)
                            entry.CancelAction();
                    }
                    // In this branch every low-priority entry, its front included, is dropped and
                    // cancelled. If one of them was running it still finishes, and its later
                    // removal does nothing because RemoveJobEntry checks Contains first.
                    while (!lowPriorityList.IsEmpty)
                    {
                        var entry = lowPriorityList.GetFirstJobEntry();
                        Tracer.BG.Trace("  Remove LP job :" + entry.Id);
                        lowPriorityList.RemoveJobEntry(entry);
                        if (entry.CancelAction != null)
                            entry.CancelAction();
                    }

                    //re add first
                    Tracer.BG.Trace("  Re-add HP job :" + first.Id);
                    highPriorityList.AddFirst(first);
                }
                else if (!lowPriorityList.IsEmpty)
                {
                    // Only the low-priority queue has entries here; its front is kept for the same
                    // reason as in the high-priority branch.
                    var first = lowPriorityList.GetFirstJobEntry();
                    //remove all except first
                    while (!lowPriorityList.IsEmpty)
                    {
                        var entry = lowPriorityList.GetFirstJobEntry();
                        Tracer.BG.Trace("  Remove LP job :" + entry.Id);
                        lowPriorityList.RemoveJobEntry(entry);
                        if (entry != first && entry.CancelAction != null)
                            entry.CancelAction();
                    }

                    //re add first
                    Tracer.BG.Trace("  Re-add LP job :" + first.Id);
                    lowPriorityList.AddFirst(first);
                }
            }
        }

        /// <summary>
        /// A moved entry keeps its original Action and only takes the new Busy flag, so the job
        /// argument is ignored when jobId is already queued.
        /// </summary>
        public bool AddToLowPriorityQueueOrReorder(string jobId, Action job, bool Busy)
        {
            if (jobId == null) throw new ArgumentNullException ("jobId");
            if (job == null) throw new ArgumentNullException("job");

            Monitor.Enter(lockObject);

            try
            {
                StartThreadIfRequired();
                
                using (Tracer.BG.Block(TraceKind.Detailed, "AddToLowPriorityQueueOrReorder"))
                {
                    LogQueue(lowPriorityList);
                    Tracer.BG.Trace("+:{0}", jobId);
                }

                var firstJobIsNOOP = lowPriorityList.MoveToFrontOrCreate(jobId, job, Busy);
                // If this entry is alone in both queues, the worker has run out of work and is
                // waiting, so it is woken. Otherwise it is still draining and will reach the entry
                // on a later pass. Unlike the high-priority path, jobCount is not raised in that
                // case.
                if (lowPriorityList.OnlyOneJobEntry && highPriorityList.IsEmpty)
                {
                    // no one waiting so pulse immediately
                    Tracer.BG.Trace(TraceKind.Detailed, "First job. Wake thread");
                    Interlocked.Increment(ref jobCount);
                    Monitor.PulseAll(lockObject);
                }
                return firstJobIsNOOP;
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
        }

        /// <summary>
        /// Traces indices 0 to 3 and the last four entries, with a single omission line for the
        /// middle. Example: with 12 entries, 0-3 and 8-11 are printed and 4-7 are replaced. With 8
        /// or fewer entries nothing is omitted.
        /// </summary>
        private void LogQueue(JobEntryList queue)
        {
            var idx = 0;
            var count = queue.Jobs.Count;
            var skipped = false;
            for (var node = queue.Jobs.First; node != null; node = node.Next, idx++)
            {
                if (idx > 3 && idx < count-4)
                {
                    if (!skipped)
                    {
                        Tracer.BG.Trace("... entries omitted");
                        skipped = true;
                    }
                }
                else
                    Tracer.BG.Trace("{0}:{1}", idx, node.Value.Id);
            }
        }

        /// <summary>
        /// Appends to the rear, so high-priority jobs run in FIFO order; a job that jumps the queue
        /// goes to the front instead. With noDuplicates, only the front entry is compared against
        /// the description, not the whole list.
        /// </summary>
        public void AddToHighPriorityQueue(string description, Action job, Action cancelAction, bool Busy, bool noDuplicates, bool jumpQueue = false)
        {
            if (job == null) throw new ArgumentNullException("job");

            Monitor.Enter(lockObject);
            try
            {
                StartThreadIfRequired();

                if (Tracer.BG.IsEnabled(TraceKind.Detailed))
                {
                    using (Tracer.BG.Block(TraceKind.Detailed, "AddtoHighPriorityQueue"))
                    { 
                        LogQueue(highPriorityList);
                        Tracer.BG.Trace("+:{0}", description);
                    }
                }

                if (noDuplicates)
                {
                    //check if first job is same name , in this case do not add duplicate and bail out
                    var first = highPriorityList.GetFirstJobEntry();
                    // The front entry can be the job currently running, so a request matching a
                    // running job is also dropped.
                    if (first != null && first.Id == description)
                    {
                        Tracer.BG.Trace("Don't add duplicate job to front of list");
                        return;
                    }
                }

                // add to the rear (or the front)
                if (jumpQueue)
                    highPriorityList.AddFirst(new JobEntry { Id = description, Job = job, CancelAction = cancelAction, Busy = Busy });
                else
                    highPriorityList.AddToRear(description, job, cancelAction, Busy);
                // Both branches raise jobCount and pulse, so every high-priority add wakes a
                // waiting worker whether or not other entries exist.
                if (highPriorityList.OnlyOneJobEntry && lowPriorityList.IsEmpty)
                {
                    // no one waiting so pulse immediately
                    Tracer.BG.Trace(TraceKind.Detailed, "First job. Wake thread");
                    Interlocked.Increment(ref jobCount);
                    Monitor.PulseAll (lockObject);
                }
                else
                {
                    Interlocked.Increment(ref jobCount);
                    Monitor.PulseAll(lockObject);
                }
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
        }

        /// <summary>
        /// Double-checked creation: the unlocked test skips locking once the thread exists, and the
        /// test inside the lock stops two callers from each starting a thread. IsBackground means
        /// the worker does not keep the process alive.
        /// </summary>
        private void StartThreadIfRequired()
        {
            if (pollingThread != null) return;

            lock (threadCreationLock)
            {
                if (pollingThread != null) return;
                pollingThread = new Thread(MonitorQueue_ThreadStartWrapper) { IsBackground = true, Name = threadName};
                pollingThread.Start();
            }
        }

        /// <summary>
        /// Logs an exception that escapes the worker loop and rethrows it. In .NET an unhandled
        /// exception on a thread ends the process by default.
        /// </summary>
        private void MonitorQueue_ThreadStartWrapper()
        {
            try
            {
                MonitorQueue ();
            }
            catch (Exception e)
            {
                Tracer.BG.Error(e, "Exception bubble to ThreadStart");
                throw;
            }
        }

        /// <summary>
        /// Worker loop. Each pass prefers the front of the high-priority queue and falls back to
        /// the low-priority front. It runs that job and repeats until both queues are empty, then
        /// sleeps until pulsed or until a timeout finds jobCount raised.
        /// </summary>
        private void MonitorQueue()
        {
            lock (lockObject)
            {
                while(true)
                {
                    try
                    {
                        do
                        {
                            //find if there is any job to run
                            //save the queue found for after execution since if a re-order job happened the first job might change
                            var currentQueue = highPriorityList;
                            var job = currentQueue.GetFirstJobEntry();
                            if (job == null)
                            {
                                currentQueue = lowPriorityList;
                                job = currentQueue.GetFirstJobEntry();
                                if (Tracer.BG.IsEnabled(TraceKind.Detailed))
                                {
                                    using (Tracer.BG.Block(TraceKind.Detailed, "Execute foreground job from Low Priority queue"))
                                    { 
                                        LogQueue(lowPriorityList);
                                    }
                                }
                            }
                            else
                            {
                                if (Tracer.BG.IsEnabled(TraceKind.Detailed))
                                {
                                    using (Tracer.BG.Block(TraceKind.Detailed, "Execute foreground job from High Priority queue"))
                                    {
                                        LogQueue(highPriorityList);
                                    }
                                }
                            }

                            // Both queues are empty: leave the drain loop normally, so the finally
                            // block below puts the worker to sleep.
                            if (job == null)
                                break;

                            Tracer.BG.Trace("Processing next Job. Total JobCount {0}", jobCount);

                            ExecuteJobAndRemoveFromList(job, currentQueue);
                        } //keep going until the job queue is exhausted
                        while (true);
                    }
                    catch (Exception e)
                    {
                        // Job exceptions are caught in ExecuteJobAndRemoveFromList. Anything else
                        // thrown during a pass is logged here, and the worker goes on to the same
                        // sleep step.
                        Tracer.BG.Error(e, "Exception occured while trying to execute job");
                    }
                    finally // only do this if there is nothing else to do
                    {
                        Tracer.BG.Trace ("No jobs. Sleep");
                        // The lock is released so IsBusy(false) handlers run without holding it.
                        // It is then re-taken because Monitor.Wait requires the caller to own the
                        // lock.
                        if (Monitor.IsEntered(lockObject))
                            Monitor.Exit(lockObject);
                        MarkBusy(false);

                        Monitor.Enter(lockObject);
                        // Wait releases the lock and returns true when pulsed. On each 2-second
                        // timeout the loop checks jobCount and leaves if it is positive, which
                        // covers an add whose pulse came before this thread began waiting.
                        while (Monitor.IsEntered(lockObject) && !Monitor.Wait(lockObject, 2000))
                        {
                            if (jobCount > 0)
                            {
                                Tracer.BG.Trace("Total JobCount {0} found not pulsed.", jobCount);
                                break;
                            }
                        }

                        // Reset after every wake, so a later timeout ends the wait only for adds
                        // counted after this point.
                        jobCount = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Called with lockObject held. It releases the lock while the job runs so other threads
        /// can enqueue or clear, and re-takes it in finally, so the caller's drain loop resumes
        /// under the lock even when the job throws.
        /// </summary>
        private void ExecuteJobAndRemoveFromList(JobEntry jobEntry, JobEntryList list)
        {
            if (Monitor.IsEntered(lockObject))
                Monitor.Exit(lockObject);
            
            try
            {
                using (Tracer.BG.Block ("Execute job {0}", jobEntry.Id))
                {
                    // Each job reports its own Busy flag before it starts. IsBusy(false) is raised
                    // only when the worker goes to sleep.
                    MarkBusy(jobEntry.Busy);
                    jobEntry.Job();
                }
            }
            catch (Exception e)
            {
                Tracer.BG.Error(e, "Exception occured while trying to execute an background job");
            }
            finally
            {
                Monitor.Enter(lockObject);
                // Removes by reference, so entries added meanwhile, even at the front, are left
                // alone.
                list.RemoveJobEntry(jobEntry);
            }
        }

        /// <summary>
        /// Takes the lock so the two queue checks are consistent with each other; a running job
        /// still counts as present.
        /// </summary>
        public bool IsEmpty
        {
            get 
            {
                lock (lockObject)
                {
                    return highPriorityList.GetFirstJobEntry() == null && lowPriorityList.GetFirstJobEntry() == null;
                }
            }
        }
    }

    /// <summary>
    /// CancelAction is invoked only by ClearPendingJobs when it drops the entry; low-priority
    /// entries are created without one.
    /// </summary>
    class JobEntry
    {
        public string Id { get; set; }
        public Action Job { get; set; }
        public bool Busy { get; set; }
        public Action CancelAction { get; set; }

        public override string ToString()
        {
            return "JOB:" + Id;
        }
    }

    /// <summary>
    /// Has no locking of its own; JobListHandler calls it only while holding its lock.
    /// </summary>
    class JobEntryList
    {
        private readonly LinkedList<JobEntry> jobList = new LinkedList<JobEntry>();
        internal LinkedList<JobEntry> Jobs { get { return jobList; } }

        /// <summary>
        /// A match on jobId is unlinked and relinked at the front, and the method returns false.
        /// Otherwise a new entry is created at the front and it returns true. Either way the most
        /// recently requested id runs next, so the low-priority queue runs in last-in, first-out
        /// order.
        /// </summary>
        public bool MoveToFrontOrCreate(string jobId, Action job, bool Busy)
        {
            using (Tracer.BG.Block(TraceKind.Detailed, "JobQueue - MoveToFrontOrCreate {0}", jobId))
            {
                var entry = FindJobEntry(jobId);
                var firstJobIsNOOP = true;
                if (entry != null)
                {
                    Tracer.BG.Trace(TraceKind.Detailed, "remove entry and readd");
                    jobList.Remove(entry);
                    entry.Value.Busy = Busy;
                    firstJobIsNOOP = false;
                }
                else
                    entry = new LinkedListNode<JobEntry>(new JobEntry { Id = jobId, Job = job, Busy = Busy });

                jobList.AddFirst(entry);

                return firstJobIsNOOP;
            }
        }

        /// <summary>
        /// Linear scan returning the first entry whose Id equals jobId by ordinal string equality.
        /// </summary>
        private LinkedListNode<JobEntry> FindJobEntry (string jobId)
        {
            for (var entry = jobList.First; entry != null; entry = entry.Next)
            {
                if (entry.Value.Id == jobId)
                    return entry;
            }
            return null;
        }

        public void AddToRear(string jobId, Action job, Action cancelAction, bool MarkBusy)
        {
            var entry = new JobEntry { Id = jobId, Job = job,CancelAction = cancelAction, Busy = MarkBusy};
            jobList.AddLast(entry);
        }

        public void AddFirst(JobEntry job)
        {
            jobList.AddFirst(job);
        }

        public JobEntry GetFirstJobEntry()
        {
            if (jobList.First != null)
                return jobList.First.Value;
            return null;
        }

        /// <summary>
        /// Removing an entry that is not in the list does nothing. Contains and Remove both use
        /// Equals, which JobEntry does not override, so matching is by reference.
        /// </summary>
        public void RemoveJobEntry(JobEntry entry)
        {
            if (jobList.Contains(entry) && !jobList.Remove(entry))
                // should never happen
                throw new ArgumentException("Given entry could not be removed!");
        }

        /// <summary>
        /// True for exactly one entry; false when the list is empty or has two or more.
        /// </summary>
        public bool OnlyOneJobEntry
        {
            get { return jobList.First != null && jobList.First.Next == null; }
        }

        public bool IsEmpty
        {
            get { return jobList.First == null; }
        }
    }
}

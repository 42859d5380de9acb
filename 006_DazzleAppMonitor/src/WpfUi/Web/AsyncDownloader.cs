/*
 * Fetches files through the offline cache on thread-pool workers and collects each finished job in
 * one list. A countdown that starts at one counts the queued workers, and AwaitCompletion drops
 * that initial count, blocks until every worker has signalled, then rethrows a stored failure.
 * Every QueueGetFile must come before AwaitCompletion.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Dazzle.AppMonitor.WpfUi.Web
{
    /// <summary>
    /// Downloads the files of an offline store site in parallel on the thread pool, each with
    /// retries. Setting bStopThreads makes the files not yet fetched keep their old version.
    /// </summary>
    public class AsyncDownloader
    {
        public class AsyncGetInfo
        {
            public OfflineWebCache.OfflineFileInfo info;
            public OfflineWebCache.OfflineFileInfo oldinfo;
        }

        /// <summary>
        /// Static, so every downloader shares this one stop flag, and each constructor clears it.
        /// </summary>
        public static volatile bool bStopThreads;

        private readonly OfflineWebCache _cache;
        private readonly int _maxRetries;
        private readonly List<AsyncGetInfo> _completed = new List<AsyncGetInfo>();
        /// <summary>
        /// Starting at one keeps the count above zero while jobs are still being queued.
        /// </summary>
        private readonly CountdownEvent _pending = new CountdownEvent(1);
        /// <summary>
        /// Any failing worker writes this; when several fail, the last write wins.
        /// </summary>
        private Exception _failure;

        public AsyncDownloader(OfflineWebCache cache, int maxRetries)
        {
            _cache = cache;
            _maxRetries = maxRetries;
            bStopThreads = false;
        }

        public IList<AsyncGetInfo> CompletedJobs
        {
            get { return _completed; }
        }

        public void QueueGetFile(Uri uri, string outFile, bool immutable, OfflineWebCache.OfflineFileInfo previousVersion)
        {
            _pending.AddCount();
            ThreadPool.QueueUserWorkItem(_ =>
            {
                var job = new AsyncGetInfo { oldinfo = previousVersion };
                try
                {
                    // With _maxRetries 2, the filter retries failures 0 and 1, and the third
                    // failure escapes to the outer catch. A stop leaves info null.
                    for (int retries = 0; !bStopThreads; ++retries)
                    {
                        try
                        {
                            job.info = _cache.GetFile(uri, outFile, immutable, previousVersion);
                            break;
                        }
                        catch (Exception) when (retries < _maxRetries)
                        {
                            Thread.Sleep(10);
                        }
                    }
                    lock (_completed)
                    {
                        _completed.Add(job);
                    }
                }
                catch (Exception e)
                {
                    // A failed job is never added to the completed list.
                    _failure = e;
                }
                finally
                {
                    // Kept in finally so a failing job still releases AwaitCompletion.
                    _pending.Signal();
                }
            });
        }

        /// <summary>
        /// Waits for every queued file; a file that failed all its retries fails the whole load.
        /// </summary>
        public void AwaitCompletion()
        {
            _pending.Signal();
            _pending.Wait();
            if (_failure != null)
            {
                throw _failure;
            }
        }
    }
}

/*
 * Checks that a named job list runs its jobs one at a time on its own thread, which is named after
 * the list. High-priority jobs must run before low ones, and a job added with jumpQueue must run
 * ahead of both.
 */
using System.Collections.Generic;
using System.Threading;
using Dazzle;
using Xunit;

namespace Tests.Core
{
    public class BackgroundJobListTests
    {
        [Fact]
        public void HighPriorityJobsRunBeforeLowOnesOnTheListsOwnThread()
        {
            var list = new BackgroundJobList("TestJobList");
            var ran = new List<string>();
            var gate = new ManualResetEventSlim();
            // Each job records its own name and the name of the thread it ran on. The lock is
            // needed because the list's thread adds entries while the test thread counts them.
            System.Action Job(string name) => () => { lock (ran) ran.Add(name + "@" + Thread.CurrentThread.Name); };

            // The first job holds the thread while the others queue up behind it.
            list.AddToHighPriorityQueue("hold", () => gate.Wait());
            list.AddToLowPriorityQueueOrReorder("low", Job("low"));
            list.AddToHighPriorityQueue("high", Job("high"));
            list.AddToHighPriorityQueue("urgent", Job("urgent"), jumpQueue: true);
            gate.Set();

            // Waits up to ten seconds for three entries. The hold job records nothing, so three
            // entries means every other job has run.
            Assert.True(SpinWait.SpinUntil(() => { lock (ran) return ran.Count == 3; }, 10000));
            Assert.Equal(new[] { "urgent@TestJobList", "high@TestJobList", "low@TestJobList" }, ran);
        }
    }
}

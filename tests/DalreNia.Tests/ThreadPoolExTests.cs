/*
 * Checks that ThreadPoolEx runs each queued work item with the state passed alongside it, and that
 * idle threads exit only while the pool holds more than its minimum. Every wait is bounded, so a
 * stuck pool fails the test instead of hanging it.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using DalreNia.CalteTo.Core;
using Xunit;

namespace DalreNia.Tests
{
    public class ThreadPoolExTests
    {
        [Fact]
        public void WorkItemsRunWithTheirParameters()
        {
            var pool = new ThreadPoolEx();
            var seen = new ConcurrentBag<int>();
            using (var done = new CountdownEvent(5))
            {
                for (int i = 0; i < 5; i++)
                    pool.EnqueueWorkItem(state => { seen.Add((int)state); done.Signal(); }, i);

                // The countdown reaches zero only after all five items have signalled.
                Assert.True(done.Wait(10000));
            }
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, seen.OrderBy(i => i).ToArray());
            Assert.Equal(0, pool.WaitWorkItemCount);
        }

        // An idle thread exits after IdleTimeout only while more than MinThreadCount threads exist.
        [Fact]
        public void IdleThreadsRetireOnlyAboveTheMinimum()
        {
            // The two pools differ only in their second argument, 0 against 1.
            var retiring = new ThreadPoolEx(4, 0, 50);
            var keeping = new ThreadPoolEx(4, 1, 50);
            using (var done = new CountdownEvent(2))
            {
                retiring.EnqueueWorkItem(state => done.Signal(), null);
                keeping.EnqueueWorkItem(state => done.Signal(), null);
                Assert.True(done.Wait(10000));
            }

            Assert.True(SpinWait.SpinUntil(() => retiring.ThreadCount == 0, 10000));
            // This sleep lets the keeping pool sit idle well past the 50 given to both pools, so
            // it would have retired its last thread had it been allowed to.
            Thread.Sleep(300);
            Assert.Equal(1, keeping.ThreadCount);
        }
    }
}

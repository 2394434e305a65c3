using System;
using System.Collections;
using System.Threading;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Runs queued work on background threads at highest priority. Threads start on demand up to
    /// MaxThreadCount. An idle thread exits after IdleTimeout ms only while more than
    /// MinThreadCount exist. Both default to 128, so by default threads never retire.
    /// </summary>
    [Serializable]
    internal class ThreadPoolEx
    {
        public int MaxThreadCount = 128;

        public int MinThreadCount = 128;

        public ThreadPoolEx()
            : this(128, 128, 20000)
        {

        }

        public ThreadPoolEx(int maxThreadCouont, int minThreadCount, int idleTimeout)
        {
            MaxThreadCount = maxThreadCouont;
            MinThreadCount = minThreadCount;
            IdleTimeout = idleTimeout;
            workerThreads = Hashtable.Synchronized(new Hashtable(MaxThreadCount));
        }

        /// <summary>
        /// Gets the number of work items waiting for a thread to process them.
        /// </summary>
        public int WaitWorkItemCount
        {
            get { return workQueue.WaitWorkItemCount; }
        }

        /// <summary>
        /// Gets the number of threads that have been created by the thread pool.
        /// </summary>
        public int ThreadCount
        {
            get { return workerThreads.Count; }
        }

        public void EnqueueWorkItem(WaitCallback waitCallback, object objParams)
        {
            WorkItem item = new WorkItem() { WorkCallback = waitCallback, ObjParams = objParams };
            workQueue.Push(item);
            // The event is set before the thread check so an idle waiting worker can take the
            // item. AutoResetEvent wakes one waiter.
            waitHandle.Set();

            // A new thread starts only when busy plus waiting items exceed the thread count. For
            // example, 2 busy and 1 waiting with 2 threads starts a third.
            if ((inUseWorkThread + WaitWorkItemCount) > workerThreads.Count)
            {
                StartThread();
            }
        }

        private void StartThread()
        {
            if (workerThreads.Count < MaxThreadCount)
            {
                Thread t = new Thread(ProcessWorkItems);
                t.IsBackground = true;
                t.Priority = ThreadPriority.Highest;

                // The thread is registered before it starts, so the next enqueue already counts it
                // and does not start an extra one.
                workerThreads[t] = DateTime.Now;

                Interlocked.Increment(ref threadCount);

                t.Start();
            }
        }

        private void ProcessWorkItems()
        {
            try
            {
                while (true)
                {
                    WorkItem wo = workQueue.Pop();
                    if (wo == null)
                    {
                        WaitHandle[] waitHandlers = { waitHandle };
                        // A timeout returns WaitTimeout rather than 0, which is treated as idle.
                        int signalIndex = WaitHandle.WaitAny(waitHandlers, IdleTimeout, true/*Exit domain when wait*/);
                        //If value of signalIndex equals 0, addtional work added, pick it up. otherwise quit the thread.
                        bool ifShutdown = (0 == signalIndex) ? false : true;
                        if (ifShutdown)
                        {
                            if (workerThreads.Count > MinThreadCount)
                            {
                                workerThreads.Remove(Thread.CurrentThread);
                                break;
                            }
                            else
                                continue;
                        }
                        else
                        {
                            // Another worker may already have taken the item. Null loops back to
                            // wait again.
                            wo = workQueue.Pop();
                            if (wo == null)
                                continue;
                        }
                    }
                    try
                    {
                        Interlocked.Increment(ref inUseWorkThread);
                        wo.Execute();
                    }
                    catch (Exception)
                    {
                        // A failing work item must not end the worker thread or the process.
                    }
                    finally
                    {
                        Interlocked.Decrement(ref inUseWorkThread);
                    }
                }
            }
            finally
            {
                // This runs whenever the thread ends, so a dead thread
                // is never left counted.
                if (workerThreads.Contains(Thread.CurrentThread))
                {
                    workerThreads.Remove(Thread.CurrentThread);
                }
            }
        }

        #region "Fields"

        Hashtable workerThreads = null;

        int threadCount = 0;//Record All Threads in Pool

        int inUseWorkThread = 0;//Record all thread which are working

        WorkQueue workQueue = new WorkQueue();

        AutoResetEvent waitHandle = new AutoResetEvent(false);

        public int IdleTimeout = 20000;//The default TimeOut Value

        #endregion

    }
}

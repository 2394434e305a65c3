using System;
using System.Collections.Generic;


#if MapSuitCoreOrignial
#else
namespace DalreNia.CalteTo.Core
{
    [Serializable]
    public class WorkQueue
    {
        Queue<WorkItem> waitWorkQueue = new Queue<WorkItem>();
        static Object threadLock = new Object();

        public WorkItem Pop()
        {
            lock (threadLock)
            {
                if (waitWorkQueue.Count > 0)
                {
                    return waitWorkQueue.Dequeue();
                }
                else
                {
                    return null;
                }
            }
        }

        public void Push(WorkItem workItem)
        {
            lock (threadLock)
            {
                waitWorkQueue.Enqueue(workItem);
            }
        }

        public int WaitWorkItemCount
        {
            get
            {
                return waitWorkQueue.Count;
            }
        }
    }

}
#endif

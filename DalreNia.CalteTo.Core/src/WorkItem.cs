using System;
using System.Threading;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// One piece of queued work for ThreadPoolEx: the callback and the object it is called with.
    /// </summary>
    [Serializable]
    public class WorkItem
    {
        public WaitCallback WorkCallback { get; set; }

        public object ObjParams { get; set; }

        public void Execute()
        {
            WorkCallback(ObjParams);
        }
    }
}

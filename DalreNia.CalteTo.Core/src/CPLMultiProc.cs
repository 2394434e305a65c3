using System;
using System.Threading;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Helper functions to provide functions like thread and mutex. 
    /// </summary>
    internal static class CPLMultiProc
    {
        /// <summary>
        /// Thread local storage key.
        /// </summary>
        public static LocalDataStoreSlot nTLSKey;

        /// <summary>
        /// Thread-local storage use dictionary (hash) for portability. 
        /// </summary>
        public static object CPLGetTLS(int nIndex)
        {
            // Valid indices are 0 to 31, matching the 32 data entries at the front of the
            // per-thread list.
            object[] pList = CPLGetTLSList();
            if (nIndex < 0 || nIndex >= 32)
            {
                CPLErrorClass._CPLAssert("nIndex >= 0 && nIndex < CTLS_MAX", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
            }
            return pList[nIndex];
        }

        /// <summary>
        /// Set thread local storage use list.
        /// </summary>
        /// <param name="bFreeOnExit"> Indicates whether should free the related object when exit.</param>
        public static void CPLSetTLS(int nIndex, object pData, bool bFreeOnExit)
        {
            if (nIndex < 0 || nIndex >= 32)
            {
                CPLErrorClass._CPLAssert("nIndex >= 0 && nIndex < CTLS_MAX", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
            }
            object[] pList = CPLGetTLSList();
            pList[nIndex] = pData;
            // Flags sit 32 entries after their data, so index 5 keeps its flag at 37.
            pList[32 + nIndex] = bFreeOnExit;
        }

        /// <summary>
        /// Get thread local storage use list.
        /// </summary>
        public static object[] CPLGetTLSList()
        {
            object[] pList = null;
            // The slot is allocated on the first call and shared by all threads; each thread keeps
            // its own list in it.
            if (!bTLSKeySetup)
            {
                nTLSKey = Thread.AllocateDataSlot();
                bTLSKeySetup = true;
            }

            // The slot is read only while the thread is Running (a background thread counts too);
            // otherwise a new list replaces any stored one.
            if ((System.Threading.Thread.CurrentThread.ThreadState & ~System.Threading.ThreadState.Background) == System.Threading.ThreadState.Running)
            {
                pList = (object[])System.Threading.Thread.GetData(nTLSKey);
            }

            if (pList == null)
            {
                // 64 entries: 32 data values, then 32 free-on-exit flags.
                pList = new object[64];
                System.Threading.Thread.SetData(nTLSKey, pList);
            }

            return pList;
        }

        public static bool bTLSKeySetup = false;
    }
}

using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Error reporting of the CPL port. CPLError keeps the last error of the calling thread in a
    /// CPLErrorContext held in the thread local slot CTLS_ERRORCONTEXT, then hands it to the
    /// error handler, which by default writes it to the standard error stream.
    /// </summary>
    internal static class CPLErrorClass
    {
        public const CPLErrDetailEnum CPLE_AssertionFailed = CPLErrDetailEnum.CPLE_AssertionFailed;
        public const CPLErrDetailEnum CPLE_FileIO = CPLErrDetailEnum.CPLE_FileIO;

        /// <summary>
        /// The error numbers under the name that the MITAB block code uses.
        /// </summary>
        internal static class CPLErrorNumber
        {
            public const CPLErrDetailEnum CPLE_AssertionFailed = CPLErrDetailEnum.CPLE_AssertionFailed;
            public const CPLErrDetailEnum CPLE_FileIO = CPLErrDetailEnum.CPLE_FileIO;
        }

        /// <summary>
        /// The handler is shared by all threads, like the C error handler.
        /// </summary>
        private static CPLErrorHandler pfnErrorHandler = CPLDefaultErrorHandler;

        /// <summary>
        /// The frame of the method that reads this property, for the file and line of an
        /// assertion (null and 0 when no symbols are deployed).
        /// </summary>
        public static StackFrame sf
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new StackFrame(1, true); }
        }

        private static CPLErrorContext CPLGetErrorContext()
        {
            CPLErrorContext psCtx = (CPLErrorContext)CPLMultiProc.CPLGetTLS((int)CTLSEnum.CTLS_ERRORCONTEXT);
            if (psCtx == null)
            {
                psCtx = new CPLErrorContext();
                psCtx.eLastErrType = CPLErrEnum.CE_None;
                CPLMultiProc.CPLSetTLS((int)CTLSEnum.CTLS_ERRORCONTEXT, psCtx, true);
            }
            return psCtx;
        }

        /// <summary>
        /// Records the error as the thread's last error and passes it to the handler. The
        /// message is a String.Format pattern when arguments follow, otherwise it is taken as it
        /// is.
        /// </summary>
        public static void CPLError(CPLErrEnum eErrClass, int err_no, string fmt, params object[] args)
        {
            string pszMessage = (args != null && args.Length > 0) ? string.Format(fmt, args) : fmt;
            CPLErrorContext psCtx = CPLGetErrorContext();

            psCtx.nLastErrNo = err_no;
            psCtx.eLastErrType = eErrClass;
            psCtx.szLastErrMsg.Length = 0;
            psCtx.szLastErrMsg.Append(pszMessage);

            CPLErrorHandler pfnHandler = pfnErrorHandler;
            if (pfnHandler != null)
            {
                pfnHandler(eErrClass, err_no, pszMessage);
            }
        }

        /// <summary>
        /// Debug messages go to the debug output under their category; they are not recorded as
        /// the last error.
        /// </summary>
        public static void CPLDebug(string pszCategory, string fmt, params object[] args)
        {
            Debug.WriteLine((args != null && args.Length > 0) ? string.Format(fmt, args) : fmt, pszCategory);
        }

        public static void CPLErrorReset()
        {
            CPLErrorContext psCtx = CPLGetErrorContext();
            psCtx.nLastErrNo = (int)CPLErrDetailEnum.CPLE_None;
            psCtx.eLastErrType = CPLErrEnum.CE_None;
            psCtx.szLastErrMsg.Length = 0;
        }

        public static int CPLGetLastErrorNo()
        {
            return CPLGetErrorContext().nLastErrNo;
        }

        public static CPLErrEnum CPLGetLastErrorType()
        {
            return CPLGetErrorContext().eLastErrType;
        }

        /// <summary>
        /// Installs a new handler and returns the one it replaces; null silences all errors.
        /// </summary>
        public static CPLErrorHandler CPLSetErrorHandler(CPLErrorHandler pfnErrorHandlerNew)
        {
            CPLErrorHandler pfnOldHandler = pfnErrorHandler;
            pfnErrorHandler = pfnErrorHandlerNew;
            return pfnOldHandler;
        }

        /// <summary>
        /// Drops every error; only debug messages still reach the default output.
        /// </summary>
        public static void CPLQuietErrorHandler(CPLErrEnum eErrClass, int nError, string pszErrorMsg)
        {
            if (eErrClass == CPLErrEnum.CE_Debug)
            {
                CPLDefaultErrorHandler(eErrClass, nError, pszErrorMsg);
            }
        }

        private static void CPLDefaultErrorHandler(CPLErrEnum eErrClass, int nError, string pszErrorMsg)
        {
            if (eErrClass == CPLErrEnum.CE_Debug)
                Console.Error.WriteLine(pszErrorMsg);
            else if (eErrClass == CPLErrEnum.CE_Warning)
                Console.Error.WriteLine("Warning {0}: {1}", nError, pszErrorMsg);
            else
                Console.Error.WriteLine("ERROR {0}: {1}", nError, pszErrorMsg);
        }

        /// <summary>
        /// A failed assertion is reported as a CE_Failure error with CPLE_AssertionFailed and the
        /// caller goes on, so the code after the check decides what happens next.
        /// </summary>
        public static void _CPLAssert(string pszExpression, string pszFile, int iLine)
        {
            CPLError(CPLErrEnum.CE_Failure, (int)CPLE_AssertionFailed,
                "Assertion `{0}' failed in file `{1}', line {2}", pszExpression, pszFile, iLine);
        }
    }
}

using System.Text;

//CalteTo Comment: The port of this class from GDAL is partial. We only port the funcationality we really needed.

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Holds the last error number, type and message; the message buffer starts with room for 500
    /// characters.
    /// </summary>
    internal class CPLErrorContext
    {
        public int nLastErrNo;
        public CPLErrEnum eLastErrType;
        public static readonly int DEFAULT_LAST_ERR_MSG_SIZE = 500;
        public StringBuilder szLastErrMsg = new StringBuilder(DEFAULT_LAST_ERR_MSG_SIZE);
        public CPLErrorHandlerNode psHandlerStack;
    }
}

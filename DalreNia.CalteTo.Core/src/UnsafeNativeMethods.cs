using System.Runtime.InteropServices;
using System.Text;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// kernel32 calls of the shape file feature source.
    /// </summary>
    internal static class UnsafeNativeMethods
    {
        /// <summary>
        /// Writes the 8.3 form of the path into shortPath and returns its length, or 0 on failure.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern int GetShortPathName(string longPath, StringBuilder shortPath, int bufferLength);
    }
}

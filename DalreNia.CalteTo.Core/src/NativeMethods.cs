/*
 * Locates bitness-specific native DLLs and exposes kernel32 entry points for loading them and
 * resolving their exports. Both GetDllPath overloads get candidate folders from
 * UnmanagedAssembliesHelper and pick an X86 or X64 file name by IntPtr.Size. Each returns the
 * first candidate that exists on disk. That path feeds LoadLibrary, and the handle it returns is
 * then passed to GetProcAddress or FreeLibrary.
 */
using System;
using System.Globalization;
using System.IO;

namespace DalreNia.CalteTo.Core
{
    internal static class NativeMethods
    {
        [System.Runtime.InteropServices.DllImport("kernel32.dll", PreserveSig = true)]
        internal static extern IntPtr LoadLibrary(string dllname);

        [System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true, PreserveSig = true)]
        internal static extern IntPtr GetProcAddress(IntPtr hModule, string procname);

        [System.Runtime.InteropServices.DllImport("kernel32.dll", PreserveSig = true)]
        internal static extern bool FreeLibrary(IntPtr hModule);

        public static string GetDllPath(string dllName)
        {
            String dllPath = string.Empty;

            //version 7.0 and above
            String[] unmanagedAssemblyFolders = UnmanagedAssembliesHelper.GetAllPossibleFoldersAboveSpecifiedVersion(6);
            // With no candidate folders this overload returns an empty string, but a search that
            // finds no file returns null, so callers see two different "not found" values.
            if (unmanagedAssemblyFolders.Length <= 0)
            { return ""; }
            else
            {
                string dllNameWithBitness = string.Empty;
                if (IntPtr.Size == 4)//x86
                {
                    // The case-insensitive match on "Proj4" looks for that library directly in
                    // each folder. Any other name gets its own subfolder: for example, "Abc" on
                    // x64 becomes "AbcX64\AbcX64.dll".
                    if (String.Compare(dllName, "Proj4", true, CultureInfo.CurrentCulture) == 0)
                    {
                        dllNameWithBitness = dllName + "X86.dll";
                    }
                    else
                    {
                        dllNameWithBitness = dllName + "X86\\" + dllName + "X86.dll";
                    }
                }
                else//x64
                {
                    if (String.Compare(dllName, "Proj4", true, CultureInfo.CurrentCulture) == 0)
                    {
                        dllNameWithBitness = dllName + "X64.dll";
                    }
                    else
                    {
                        dllNameWithBitness = dllName + "X64\\" + dllName + "X64.dll";
                    }
                }

                foreach (var folder in unmanagedAssemblyFolders)
                {
                    // Each folder string is joined to the file name as is, with no separator
                    // inserted. The first file that exists wins, so the order of the folders
                    // decides precedence.
                    if (File.Exists(folder + dllNameWithBitness))
                    {
                        dllPath = folder + dllNameWithBitness;
                        return dllPath;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// The subfolder comes from folderName and the file from dllName: for example, "Abc" and
        /// "Def" on x86 give folder + "AbcX86\DefX86.dll". As in the other overload, an empty
        /// folder list yields an empty string and no match yields null.
        /// </summary>
        public static string GetDllPath(string folderName, string dllName)
        {
            string dllPath = string.Empty;
            string finalFolderName = string.Empty;
            if (IntPtr.Size == 4)
            { finalFolderName = folderName + "X86\\"; }
            else
            { finalFolderName = folderName + "X64\\"; }

            string assemblyPath = string.Empty;
            string[] unmanagedAssemblyFolders = UnmanagedAssembliesHelper.GetAllPossibleFoldersAboveSpecifiedVersion(6);//v7.0
            if (unmanagedAssemblyFolders.Length <= 0)
            { return dllPath; }

            string dllNameWithBitness = string.Empty;
            if (IntPtr.Size == 4)//x86
            { dllNameWithBitness = dllName + "X86.dll"; }
            else//x64
            { dllNameWithBitness = dllName + "X64.dll"; }

            foreach (var folder in unmanagedAssemblyFolders)
            {
                if (File.Exists(folder + finalFolderName + dllNameWithBitness))
                {
                    assemblyPath = folder + finalFolderName + dllNameWithBitness;
                    return assemblyPath;
                }
            }

            return null;
        }
    }
}

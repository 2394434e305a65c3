/*
 * Supplies names and search folders for native libraries. Each name getter picks the X86 or X64
 * file name of one DLL from the pointer size of the running process. The two folder methods build
 * an ordered array of directories from the major and minor version of the executing assembly: the
 * assembly's own folder, then a versioned CalteTo subfolder under SysWOW64 for each version, then
 * SysWOW64 itself, then the same versioned subfolders under the system directory, and finally the
 * system directory. Every entry ends with a backslash.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    internal static class UnmanagedAssembliesHelper
    {
        #region Const
        const string windowsApiCodePackAssemblyName = "Microsoft.WindowsAPICodePack.DirectX.dll";
        #endregion

        #region Public Methods

        public static string GetCalteToGeoRasterAssemblyName()
        {
            string calteToGeoRasterAssemblyName = string.Empty;
            // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one, so the X86 name is
            // returned only for 32-bit processes; every getter below uses this same test.
            if (IntPtr.Size == 4)
            {
                calteToGeoRasterAssemblyName = "CalteToGeoRasterX86.dll";
            }
            else
            {
                calteToGeoRasterAssemblyName = "CalteToGeoRasterX64.dll";
            }

            return calteToGeoRasterAssemblyName;
        }

        public static string GetGeoRasterWrapperAssemblyName()
        {
            string geoRasterWrapperAssemblyName = string.Empty;
            if (IntPtr.Size == 4)
            {
                geoRasterWrapperAssemblyName = "GeoRasterWrapperX86.dll";
            }
            else
            {
                geoRasterWrapperAssemblyName = "GeoRasterWrapperX64.dll";
            }

            return geoRasterWrapperAssemblyName;
        }

        public static string GetCalteToProjectionAssemblyName()
        {
            string calteToProjectionAssemblyName = string.Empty;
            if (IntPtr.Size == 4)
            {
                calteToProjectionAssemblyName = "Proj4X86.dll";
            }
            else
            {
                calteToProjectionAssemblyName = "Proj4X64.dll";
            }

            return calteToProjectionAssemblyName;
        }

        public static string GetCalteToGeoTiffAssemblyName()
        {
            string calteToGeoTiffAssemblyName = string.Empty;
            if (IntPtr.Size == 4)
            {
                calteToGeoTiffAssemblyName = "GeoTiffX86.dll";
            }
            else
            {
                calteToGeoTiffAssemblyName = "GeoTiffX64.dll";
            }

            return calteToGeoTiffAssemblyName;
        }

        public static string GetTiffWrapperAssemblyName()
        {
            string tiffWrapperAssemblyName = string.Empty;
            if (IntPtr.Size == 4)
            {
                tiffWrapperAssemblyName = "TiffWrapperX86.dll";
            }
            else
            {
                tiffWrapperAssemblyName = "TiffWrapperX64.dll";
            }

            return tiffWrapperAssemblyName;
        }

        public static string GetProj4ExtensionAssemblyName()
        {
            string proj4AssemblyName = string.Empty;
            if (IntPtr.Size == 4)
            {
                proj4AssemblyName = "Proj4ExtensionX86.dll";
            }
            else
            {
                proj4AssemblyName = "Proj4ExtensionX64.dll";
            }

            return proj4AssemblyName;
        }


        public static string[] GetAllPossibleFolders()
        {
            string assemblyFullName = Assembly.GetExecutingAssembly().FullName;
            string version = assemblyFullName.Split(',')[1].Trim().Substring(8);

            // Only the major and minor parts are used; the build and revision numbers are ignored.
            int primaryVersion = int.Parse(version.Split('.')[0], CultureInfo.InvariantCulture);
            int middleVersion = int.Parse(version.Split('.')[1], CultureInfo.InvariantCulture);

            List<string> versionList = new List<string>();
            List<string> possibleFolders = new List<string>();

            // CodeBase is a URI, so Uri.LocalPath turns it into a file path before the directory
            // is taken.
            possibleFolders.Add(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath) + "\\");

            // The list runs from the current major version down to 4, and middleVersion toggles on
            // each pass, so only every other major version gets a ".5" entry. For 6.0 the list is
            // 6.0, 5.5, 5.0, 4.0; for 6.5 it is 6.5, 6.0, 5.0, 4.5, 4.0. A major version below 4
            // leaves the list empty, and only the three unversioned folders remain.
            for (int i = primaryVersion; i >= 4; i--)
            {
                if (middleVersion == 5)
                {
                    versionList.Add(i.ToString(CultureInfo.InvariantCulture) + ".5");
                    middleVersion = 0;
                }
                else
                {
                    middleVersion = 5;
                }

                versionList.Add(i.ToString(CultureInfo.InvariantCulture) + ".0");
            }

            foreach (string item in versionList)
            {
                string currentVersion = item;
                // Appending "\..\SysWOW64" to the system directory reaches its sibling SysWOW64
                // folder. The versioned folders come before the plain one, newest version first.
                possibleFolders.Add(Environment.SystemDirectory + string.Format(CultureInfo.InvariantCulture, "\\..\\SysWOW64\\CalteTo {0}\\", currentVersion));
            }

            possibleFolders.Add(Environment.SystemDirectory + "\\..\\SysWOW64\\");

            foreach (string item in versionList)
            {
                string currentVersion = item;
                possibleFolders.Add((Environment.SystemDirectory + string.Format(CultureInfo.InvariantCulture, "\\CalteTo {0}\\", currentVersion)));
            }

            // The plain system directory comes last, after all of its versioned subfolders.
            possibleFolders.Add(Environment.SystemDirectory + "\\");

            return possibleFolders.ToArray();
        }

        /// <summary>
        /// Builds the same ordered list as GetAllPossibleFolders, but only when currentVersion is
        /// at least 6; otherwise it returns an empty array.
        /// </summary>
        public static string[] GetAllPossibleFoldersAboveSpecifiedVersion(int currentVersion)
        {
            string assemblyFullName = Assembly.GetExecutingAssembly().FullName;
            string version = assemblyFullName.Split(',')[1].Trim().Substring(8);

            int primaryVersion = int.Parse(version.Split('.')[0], CultureInfo.InvariantCulture);
            int middleVersion = int.Parse(version.Split('.')[1], CultureInfo.InvariantCulture);

            List<string> versionList = new List<string>();
            List<string> possibleFolders = new List<string>();

            if (currentVersion >= 6)
            {
                // Here the assembly folder is taken from Assembly.Location, a plain file path,
                // rather than from the CodeBase URI used in GetAllPossibleFolders.
                possibleFolders.Add(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\");

                for (int i = primaryVersion; i >= 4; i--)
                {
                    if (middleVersion == 5)
                    {
                        versionList.Add(i.ToString(CultureInfo.InvariantCulture) + ".5");
                        middleVersion = 0;
                    }
                    else
                    {
                        middleVersion = 5;
                    }

                    versionList.Add(i.ToString(CultureInfo.InvariantCulture) + ".0");
                }

                foreach (string item in versionList)
                {
                    string thisVersion = item;
                    possibleFolders.Add(Environment.SystemDirectory + string.Format(CultureInfo.InvariantCulture, "\\..\\SysWOW64\\CalteTo {0}\\", thisVersion));
                }

                possibleFolders.Add(Environment.SystemDirectory + "\\..\\SysWOW64\\");

                foreach (string item in versionList)
                {
                    string thisVersion = item;
                    possibleFolders.Add(Environment.SystemDirectory + string.Format(CultureInfo.InvariantCulture, "\\CalteTo {0}\\", thisVersion));
                }

                possibleFolders.Add(Environment.SystemDirectory + "\\");
            }

            return possibleFolders.ToArray();
        }

        #endregion
    }


}

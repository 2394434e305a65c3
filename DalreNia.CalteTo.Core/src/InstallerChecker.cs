/*
 * Works out a licensing state from an installer registry value and checks the entry assembly
 * against license files in its folder. The registry is searched under LocalMachine by product
 * version. Candidate strings are wrapped in fixed prefix and suffix text and hashed with SHA-1,
 * and a match is decided by comparing the resulting hash strings. Static fields hold shared state:
 * status is what GetInstallerStatus returns, and entryPointValid remembers a passed entry-point
 * check so that later calls return at once.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace DalreNia.CalteTo.Core
{
    internal static class InstallerChecker
    {
        /// <summary>
        /// <para> Returns the current installer status. While no status has been determined, the installer's registry value is read.
        /// </para>
        /// </summary>
        /// <returns>
        /// <para>The current <see cref="InstallerStatus"/> Value</para>
        /// </returns>
        internal static InstallerStatus GetInstallerStatus()
        {
            if (status == InstallerStatus.None)
            {
                var registryValue = GetRegistryValue();
            }

            return status;
        }

        private static string GetRegistryValue()
        {
            var registryValue = default(string);
            var assemblyName = Assembly.GetExecutingAssembly().FullName;
            var versionText = assemblyName.Split(',')[1].Trim().Substring(8);
            var major = versionText.Substring(0, 3);
            var minorMajor = int.Parse(major.Split('.')[0], CultureInfo.InvariantCulture);

            // A pointer size other than 4 means a 64-bit process, which reads the Wow6432Node
            // view; {0} and {1} take the major and the minor number.
            var registryKey = IntPtr.Size != 4 ? @"SOFTWARE\Wow6432Node\DalreNia\CalteTo {0}.{1}\" : @"SOFTWARE\DalreNia\CalteTo {0}.{1}\";
            //We look for the registry key from the current major version down to 3, trying the minor versions 5 and 0 for each of them.
            var keys = new Collection<string>();
            // For major 5 the keys are tried in the order 5.5, 5.0, 4.5, 4.0, 3.5, 3.0; a major
            // below 3 adds no keys, and the method returns null.
            for (var i = minorMajor; i >= 3; i--)
            {
                keys.Add(string.Format(CultureInfo.InvariantCulture, registryKey, i, 5));
                keys.Add(string.Format(CultureInfo.InvariantCulture, registryKey, i, 0));
            }

            foreach (var key in keys)
            {
                using (var registry = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key, false))
                {
                    if (registry != null)
                    {
                        var defaultValueName = string.Empty;
                        // An empty name reads the key's default value, and string.Empty is
                        // returned when the key has none.
                        registryValue = (string)registry.GetValue(defaultValueName, string.Empty);
                    }
                }

                // The first non-empty value wins, so higher-numbered keys take priority.
                if (!string.IsNullOrEmpty(registryValue))
                {
                    break;
                }
            }

            return registryValue;
        }

        internal static string GetBase64Encoding(string plainText)
        {
            var data = Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(data);
        }

        internal static string GetBase64Decode(string plainText)
        {
            var data = Convert.FromBase64String(plainText);
            return Encoding.UTF8.GetString(data);
        }

        /// <summary>
        /// Without a debugger the result is always FullRun. With a debugger, an empty value gives
        /// FullLimitedDebug; otherwise the value must equal the hash of the wrapped machine name to
        /// give FullDebug, and any other value gives None.
        /// </summary>
        private static InstallerStatus GetFullInstallerStatus(string registryValue)
        {

            var status = InstallerStatus.None;
            if (Debugger.IsAttached)
            {
                if (string.IsNullOrEmpty(registryValue))
                {
                    status = InstallerStatus.FullLimitedDebug;
                }
            }
            else
            {
                // When Not Attached
                status = InstallerStatus.FullRun;
            }

            if(status == InstallerStatus.None)
            {
                var machineName = Environment.MachineName;
                machineName = lefterFactor + machineName + righterFactor;

                var ranStr = Sha1Encrypt(machineName);

                if (ranStr == registryValue)
                {
                    status = InstallerStatus.FullDebug;
                }
            }

            return status;
        }

        private static InstallerStatus GetEvalInstallerStatus(string registryValue)
        {
            var status = InstallerStatus.EvalRun;
            if (Debugger.IsAttached)
            {
                if (string.IsNullOrEmpty(registryValue))
                {
                    status = InstallerStatus.EvalNotInstall;
                }
                else
                {
                    var date = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
                    status = InstallerStatus.EvalExpired;
                    // Tries today through today plus evaluationDays inclusive, so 61 dates. Each
                    // date, at midnight, becomes a whole OLE Automation day number formatted with
                    // the invariant culture, and a hash match on any of them gives EvalDebug.
                    for (int i = 0; i <= evaluationDays; i++)
                    {
                        var tempRegistryValue = lefterFactor + date.AddDays(i).ToOADate().ToString(CultureInfo.InvariantCulture) + righterFactor;
                        var evalRegValue = Sha1Encrypt(tempRegistryValue);
                        if (evalRegValue == registryValue)
                        {
                            status = InstallerStatus.EvalDebug;
                            break;
                        }
                    }
                }
            }

            return status;
        }

        /// <summary>
        /// The 20-byte digest is read as UTF-16 text rather than hex, so any stored value compared
        /// against it must come from this same conversion.
        /// </summary>
        private static string Sha1Encrypt(string plainText)
        {
            var cryptoSp = new SHA1CryptoServiceProvider();
            var data = Encoding.Unicode.GetBytes(plainText);
            var hash = cryptoSp.ComputeHash(data);
            var convertStr = Encoding.Unicode.GetString(hash, 0, hash.Length);
            return convertStr;
        }

        /// <summary>
        /// Check if the OEM user is licensed 
        /// </summary>
        internal static void CheckGISEditorEntryPoint()
        {
            // Once one check has passed, later calls skip the file scan.
            if (entryPointValid)
            {
                return;
            }

            var entryAssembly = Assembly.GetEntryAssembly();
            var fullPath = entryAssembly.Location;
            var folder = Path.GetDirectoryName(fullPath);
            // FullName includes the version and the public key token, so a license file matches
            // only one exact assembly identity.
            var entryName = crossLeftFactor + entryAssembly.FullName + crossRightFactor;
            entryName = Sha1Encrypt(entryName);

            var tglicFiles = Directory.GetFiles(folder, "*.tglic");

            foreach (var file in tglicFiles)
            {
                var lic = File.ReadAllText(file);
                // The whole file text must match exactly; any extra character, such as a trailing
                // newline, makes the comparison fail.
                if (string.Equals(lic, entryName, StringComparison.InvariantCulture))
                {
                    entryPointValid = true;
                    return;
                }
            }

            // Reached when no .tglic file in the entry assembly's folder matches, including when
            // the folder has none.
            throw new InvalidOperationException(ExceptionDescription.EntryPointInvalid);
        }

        private static readonly string lefterFactor = "<LEFTER_FACTOR_PLACEHOLDER>";
        private static readonly string righterFactor = "<RIGHTER_FACTOR_PLACEHOLDER>";
        private static readonly string crossLeftFactor = "<CROSS_LEFT_FACTOR_PLACEHOLDER>";
        private static readonly string crossRightFactor = "<CROSS_RIGHT_FACTOR_PLACEHOLDER>";

        private static InstallerStatus status = InstallerStatus.None;
        private static double evaluationDays = 60;

        private static bool entryPointValid = false;
    }
}

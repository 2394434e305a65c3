/*
 * Reads the features of a CAD file by loading an architecture-specific dumper assembly through
 * reflection and calling its GetCadFeatures method, which returns a map from each feature to its
 * style. GetCadFeatureStyles performs that load on first use and caches the map, so later calls
 * reuse it. GetAllFeaturesCore only hands out the map's keys. GetAssemblyPath supplies the dll
 * location that GetCadFeaturesFromWrapper loads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents a CadFeatureSource of CAD file.
    /// </summary>
    [Serializable]
    [System.Reflection.Obfuscation(Exclude = false, ApplyToMembers = true)]
    public class CadFeatureSource : FeatureSource
    {
        [System.Reflection.Obfuscation(Exclude = true)]
        private string cadPathFilename;

        [System.Reflection.Obfuscation(Exclude = true)]
        private Dictionary<Feature, Style> cadFeatureStyles;

        /// <summary>
        /// Becomes true only after a load returns without throwing, so a failed file check or
        /// reflection call leaves it false and the next call tries again.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private bool cadFeaturesDumped;

        /// <summary>
        /// Intializes a new instance of the CadFeatureSource class.
        /// </summary>
        public CadFeatureSource()
            : this(string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the CadFeatureSource class.
        /// </summary>
        /// <param name="cadPathFilename">Sets the cad path file name as the datasource.</param>
        public CadFeatureSource(string cadPathFilename)
        {
            this.cadPathFilename = cadPathFilename;
            this.cadFeatureStyles = new Dictionary<Feature, Style>();
            this.cadFeaturesDumped = false;
        }

        internal Dictionary<Feature, Style> GetCadFeatureStyles()
        {
            if (!cadFeaturesDumped)
            {
                // The file is checked before any assembly is loaded, so a missing file is reported
                // before the dumper is involved.
                Validators.CheckFileIsExist(cadPathFilename);
                cadFeatureStyles = GetCadFeaturesFromWrapper(cadPathFilename);
                cadFeaturesDumped = true;
            }

            return cadFeatureStyles;
        }

        protected override Collection<Feature> GetAllFeaturesCore(IEnumerable<string> returningColumnNames)
        {
            var cadFeatures = GetCadFeatureStyles();
            // Only the keys are copied into a new collection; the styles stay in the cached map
            // for internal callers, and returningColumnNames is not used.
            return new Collection<Feature>(cadFeatures.Keys.ToList());
        }

        private Dictionary<Feature, Style> GetCadFeaturesFromWrapper(string cadPathFileName)
        {
            var assembly = Assembly.LoadFrom(GetAssemblyPath());
            var type = assembly.GetType("CadDumper.CadDumper");
            var arguments = new object[] { cadPathFileName };
            // Type lookup ignores case (the true argument), and the CAD path is passed as the
            // single constructor argument.
            var instance = assembly.CreateInstance("CadDumper.CadDumper", true, BindingFlags.Default, null, arguments, System.Globalization.CultureInfo.InvariantCulture, null);
            var method = type.GetMethod("GetCadFeatures");
            // GetCadFeatures is invoked with no arguments; a return value of any other type makes
            // this cast throw InvalidCastException.
            return (Dictionary<Feature, Style>)method.Invoke(instance, new object[] { });
        }

        private string GetAssemblyPath()
        {
            var allLibPossibleFolders = DalreNia.CalteTo.Core.UnmanagedAssembliesHelper.GetAllPossibleFolders();

            string librarySubFolderFragment = string.Empty;
            // A 4-byte pointer means a 32-bit process, which can only load the X86 dumper.
            if (IntPtr.Size == 4)
            {
                librarySubFolderFragment = @"CadX86\CadDumperX86.dll";
            }
            else
            {
                librarySubFolderFragment = @"CadX64\CadDumperX64.dll";
            }
            string path = string.Empty;
            foreach (var folder in allLibPossibleFolders)
            {
                // Folder and fragment are joined by plain concatenation, so each candidate folder
                // must already end with a separator; the first folder that contains the file wins.
                if (File.Exists(folder + librarySubFolderFragment))
                {
                    path = folder + librarySubFolderFragment;
                    break;
                }
            }
            if (string.IsNullOrEmpty(path)) throw new ArgumentException(ExceptionDescription.CadDllNotExists);

            return path;
        }
    }
}

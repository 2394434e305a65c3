using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A MapInfo dataset, the common face of TABFile (.TAB/.DAT/.MAP/.ID) and MIFFile
    /// (.MIF/.MID): features are read by id (GetNextFeatureId, GetFeatureRef), written with
    /// SetFeature after the fields are declared, and the dataset tells its fields, extent and
    /// coordinate system. SmartOpen picks the class from the file name.
    /// </summary>
    internal abstract class IMapInfoFile
    {
        /// <summary>
        /// The character set named in the file header ("Neutral", "WindowsLatin1", ...).
        /// </summary>
        protected string characterSet;

        /// <summary>
        /// Set once bounds were read from the header or given with SetBounds.
        /// </summary>
        protected bool hasBoundingBox;

        /// <summary>
        /// The id and object of the feature that GetFeatureRef returned last.
        /// </summary>
        protected int currentFeatureId;
        protected TABFeature currentTabFeature;

        /// <summary>
        /// The spatial filter: when set, only features whose envelope meets its envelope count.
        /// </summary>
        protected OGRGeometry ogrGeometry;

        private Encoding encoding = Encoding.Default;

        /// <summary>
        /// The encoding of the text in the files; it must be set before Open.
        /// </summary>
        public Encoding Encoding
        {
            get { return encoding; }
            set { encoding = value ?? Encoding.Default; }
        }

        /// <summary>
        /// Opens a .TAB file as a TABFile and a .MIF or .MID file as a MIFFile, for reading. A
        /// .TAB file that is a view or a seamless table is not supported here. Returns null when
        /// the file cannot be opened; the error is reported unless bTestOpenNoError is set.
        /// </summary>
        public static IMapInfoFile SmartOpen(string pszFname, bool bTestOpenNoError, Encoding encoding)
        {
            IMapInfoFile poFile = null;
            string pszExt = pszFname != null && pszFname.Length > 4 ? pszFname.Substring(pszFname.Length - 4) : "";

            if (string.Compare(pszExt, ".MIF", StringComparison.OrdinalIgnoreCase) == 0 ||
                string.Compare(pszExt, ".MID", StringComparison.OrdinalIgnoreCase) == 0)
            {
                poFile = new MIFFile();
            }
            else if (string.Compare(pszExt, ".TAB", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // A view or a seamless table is told apart by the lines of its .TAB file.
                List<string> papszLines = File.Exists(pszFname) ? MitabUtils.TAB_CSLLoad(pszFname, encoding ?? Encoding.Default) : null;
                bool bOtherKind = false;
                for (int i = 0; papszLines != null && i < papszLines.Count; i++)
                {
                    string pszLine = papszLines[i].Trim();
                    if (pszLine.StartsWith("create view", StringComparison.OrdinalIgnoreCase) ||
                        pszLine.IndexOf("\"\\IsSeamless\" = \"TRUE\"", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        bOtherKind = true;
                        break;
                    }
                }

                if (bOtherKind)
                {
                    if (!bTestOpenNoError)
                        CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_NotSupported,
                                 "{0} is a view or a seamless table, which is not supported.", pszFname);
                    return null;
                }

                poFile = new TABFile();
            }

            if (poFile != null)
            {
                poFile.Encoding = encoding;
                if (poFile.Open(pszFname, FileAccess.Read, bTestOpenNoError) != 0)
                    poFile = null;
            }

            if (!bTestOpenNoError && poFile == null)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                         "{0} could not be opened as a MapInfo dataset.", pszFname);
            }

            return poFile;
        }

        public abstract int Open(string pszFname, FileAccess pszAccess, bool bTestOpenNoError);
        public abstract int Close();
        public abstract TABFileClass GetFileClass();
        public abstract string GetTableName();
        public abstract bool TestCapability(string pszCap);
        public abstract void ResetReading();
        public abstract OGRErr GetExtent(OGREnvelope psExtent, bool bForce);
        public abstract int GetNextFeatureId(int nPrevId);
        public abstract TABFeature GetFeatureRef(int nFeatureId);
        public abstract OGRFeatureDefn GetLayerDefn();
        public abstract TABFieldType GetNativeFieldType(int nFieldId);
        public abstract int GetBounds(ref double dXMin, ref double dYMin, ref double dXMax, ref double dYMax, bool bForce);
        public abstract OGRSpatialReference GetSpatialRef();
        public abstract int GetFeatureCountByType(ref int numPoints, ref int numLines, ref int numRegions, ref int numTexts, bool bForce);
        public abstract bool IsFieldIndexed(int nFieldId);
        public abstract bool IsFieldUnique(int nFieldId);
        public abstract int SetBounds(double dXMin, double dYMin, double dXMax, double dYMax);
        public abstract int SetFeatureDefn(OGRFeatureDefn poFeatureDefn, List<TABFieldType> paeMapInfoNativeFieldTypes);
        public abstract int AddFieldNative(string pszName, TABFieldType eMapInfoType, int nWidth, int nPrecision, bool bIndexed, bool bUnique);
        public abstract int SetSpatialRef(OGRSpatialReference poSpatialRef);
        public abstract int SetFeature(TABFeature poFeature, int nFeatureId);
        public abstract int SetFieldIndexed(int nFieldId);
        public abstract int GetProjInfo(TABProjInfo poPI);
        public abstract int SetProjInfo(TABProjInfo poPI);
        public abstract int SetMIFCoordSys(string pszMIFCoordSys);

        /// <summary>
        /// The number of features; with a spatial filter set, the features are read and those
        /// whose envelope meets the filter envelope are counted.
        /// </summary>
        public virtual int GetFeatureCount(bool bForce)
        {
            OGREnvelope sFilter = null;
            if (ogrGeometry != null)
            {
                sFilter = new OGREnvelope();
                ogrGeometry.getEnvelope(sFilter);
            }

            int nCount = 0;
            int nFeatureId = -1;
            while ((nFeatureId = GetNextFeatureId(nFeatureId)) != -1)
            {
                if (sFilter == null)
                {
                    nCount++;
                    continue;
                }

                TABFeature poFeature = GetFeatureRef(nFeatureId);
                OGRGeometry poGeom = poFeature != null ? poFeature.GetGeometryRef() : null;
                if (poGeom == null)
                    continue;

                OGREnvelope sEnvelope = new OGREnvelope();
                poGeom.getEnvelope(sEnvelope);
                if (sEnvelope.MinX <= sFilter.MaxX && sEnvelope.MaxX >= sFilter.MinX &&
                    sEnvelope.MinY <= sFilter.MaxY && sEnvelope.MaxY >= sFilter.MinY)
                    nCount++;
            }
            return nCount;
        }

        /// <summary>
        /// Datasets that cannot build their spatial index the quick way answer -1.
        /// </summary>
        public virtual int SetQuickSpatialIndexMode(bool bQuickSpatialIndexMode)
        {
            return -1;
        }
    }
}

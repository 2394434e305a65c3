using System;
using System.Globalization;
using System.Text;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Conversions between MapInfo coordinate system clauses ("CoordSys Earth Projection 8, 104,
    /// "m", -123, 0, 0.9996, 500000, 0"), the projection information of a .MAP header and the
    /// spatial reference of a dataset.
    /// </summary>
    internal static class MitabCoordsys
    {
        /// <summary>
        /// The spatial reference for a CoordSys clause (with or without the CoordSys keyword and
        /// bounds); null for null or a clause that does not parse.
        /// </summary>
        public static OGRSpatialReference MITABCoordSys2SpatialRef(string pszCoordSys)
        {
            if (pszCoordSys == null)
                return null;

            TABProjInfo sProjInfo = new TABProjInfo();
            if (MitabUtils.MITABCoordSys2TABProjInfo(pszCoordSys, sProjInfo) != 0)
                return null;

            return new MitabSpatialReference(MITABTABProjInfo2CoordSys(sProjInfo));
        }

        /// <summary>
        /// The CoordSys clause of a spatial reference made by this class, or null.
        /// </summary>
        public static string MITABSpatialRef2CoordSys(OGRSpatialReference poSR)
        {
            MitabSpatialReference poMitabSR = poSR as MitabSpatialReference;
            return poMitabSR != null ? poMitabSR.CoordSys : null;
        }

        /// <summary>
        /// The spatial reference of the projection information of a .MAP header.
        /// </summary>
        public static OGRSpatialReference MITABTABProjInfo2SpatialRef(TABProjInfo sProjInfo)
        {
            if (sProjInfo == null)
                return null;
            return new MitabSpatialReference(MITABTABProjInfo2CoordSys(sProjInfo));
        }

        /// <summary>
        /// Writes projection information as a clause: "NonEarth Units "m"" for projection 0,
        /// otherwise "Earth Projection p, datum[, ellipsoid, shifts[, parameters]][, "units"][,
        /// parameters]". A datum that MapInfo does not number is written as 999 (or 9999 with its
        /// 5 further parameters) followed by its ellipsoid and shifts. Projection parameters are
        /// written up to the last one that is not 0; latitude/longitude has no units.
        /// </summary>
        public static string MITABTABProjInfo2CoordSys(TABProjInfo sProjInfo)
        {
            StringBuilder sb = new StringBuilder();

            if (sProjInfo.ProjId == 0)
            {
                sb.AppendFormat("NonEarth Units \"{0}\"", MitabUtils.TABUnitIdToString(sProjInfo.UnitsId));
                return sb.ToString();
            }

            sb.AppendFormat(CultureInfo.InvariantCulture, "Earth Projection {0}", sProjInfo.ProjId);

            int nDatum = sProjInfo.DatumId;
            if (nDatum <= 0)
                nDatum = FindDatum(sProjInfo);

            if (nDatum > 0)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, ", {0}", nDatum);
            }
            else
            {
                bool bSevenParams = false;
                for (int i = 0; i < 5; i++)
                    bSevenParams |= sProjInfo.DatumParams[i] != 0.0;

                sb.AppendFormat(CultureInfo.InvariantCulture, ", {0}, {1}, {2}, {3}, {4}",
                                bSevenParams ? 9999 : 999, sProjInfo.EllipsoidId,
                                sProjInfo.DatumShiftX, sProjInfo.DatumShiftY, sProjInfo.DatumShiftZ);
                if (bSevenParams)
                {
                    for (int i = 0; i < 5; i++)
                        sb.AppendFormat(CultureInfo.InvariantCulture, ", {0}", sProjInfo.DatumParams[i]);
                }
            }

            if (sProjInfo.ProjId != 1)
            {
                sb.AppendFormat(", \"{0}\"", MitabUtils.TABUnitIdToString(sProjInfo.UnitsId));

                int nParams = 6;
                while (nParams > 0 && sProjInfo.ProjParams[nParams - 1] == 0.0)
                    nParams--;
                for (int i = 0; i < nParams; i++)
                    sb.AppendFormat(CultureInfo.InvariantCulture, ", {0}", sProjInfo.ProjParams[i]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// The MapInfo number of the datum whose ellipsoid, shifts and parameters match, or 0.
        /// </summary>
        private static int FindDatum(TABProjInfo sProjInfo)
        {
            MapInfoDatumInfo[] asDatums = TABGlobalStrClass.asDatumInfoList;
            for (int i = 0; asDatums[i].nMapInfoDatumID != -1; i++)
            {
                MapInfoDatumInfo sDatum = asDatums[i];
                if (sDatum.nEllipsoid == sProjInfo.EllipsoidId &&
                    Near(sDatum.dfShiftX, sProjInfo.DatumShiftX) &&
                    Near(sDatum.dfShiftY, sProjInfo.DatumShiftY) &&
                    Near(sDatum.dfShiftZ, sProjInfo.DatumShiftZ) &&
                    Near(sDatum.dfDatumParm0, sProjInfo.DatumParams[0]) &&
                    Near(sDatum.dfDatumParm1, sProjInfo.DatumParams[1]) &&
                    Near(sDatum.dfDatumParm2, sProjInfo.DatumParams[2]) &&
                    Near(sDatum.dfDatumParm3, sProjInfo.DatumParams[3]) &&
                    Near(sDatum.dfDatumParm4, sProjInfo.DatumParams[4]))
                {
                    return sDatum.nMapInfoDatumID;
                }
            }
            return 0;
        }

        private static bool Near(double a, double b)
        {
            return Math.Abs(a - b) < 1e-6;
        }
    }
}

/*
 * Reads and writes one feature that combines up to three parts, a region, a polyline and a
 * multipoint, in both the binary MAP format and the MIF text format. Each part is a separate
 * TABRegion, TABPolyline or TABMultiPoint object that does its own coordinate I/O. This class
 * frames those parts with a small label-and-bounds header per part and fills in the collection
 * header's counts and sizes. The feature's own geometry is an OGRGeometryCollection holding the
 * parts' geometries, and SyncOGRGeometryCollection keeps it in step whenever a part is replaced.
 * Symbol styling is delegated to a TABFeatureSymbolBase instance.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DalreNia.CalteTo.Core
{
    internal class TABCollection : TABFeature, ITABFeatureSymbol
    {
        /// <summary>
        /// Region part, or null when the collection has none; its geometry is also a member of the
        /// feature's geometry collection, so replace it through SetRegionDirectly to keep both in
        /// step.
        /// </summary>
        private TABRegion m_poRegion;

        /// <summary>
        /// Polyline part, or null; kept in step with the geometry collection the same way as the
        /// region, through SetPolylineDirectly.
        /// </summary>
        private TABPolyline m_poPline;

        /// <summary>
        /// Multipoint part, or null; kept in step with the geometry collection through
        /// SetMultiPointDirectly.
        /// </summary>
        private TABMultiPoint m_poMpoint;

        /// <summary>
        /// Holds the symbol definition; every ITABFeatureSymbol member below forwards to this
        /// object.
        /// </summary>
        private TABFeatureSymbolBase tabFeatureSymbolBase;

        /// <summary>
        /// Drops all three parts, then syncs with every flag set so that all polygon, multipolygon,
        /// line, multiline and multipoint members leave the geometry collection and nothing is
        /// added back. Members of other geometry types stay. If the feature has no geometry yet,
        /// the sync creates an empty collection.
        /// </summary>
        private void EmptyCollection()
        {
            if (this.m_poRegion != null)
            {
                this.m_poRegion = null;
            }
            if (this.m_poPline != null)
            {
                this.m_poPline = null;
            }
            if (this.m_poMpoint != null)
            {
                this.m_poMpoint = null;
            }
            this.SyncOGRGeometryCollection(true, true, true);
        }

        /// <summary>
        /// Reads one part's header from the coordinate block in the order label X/Y, min X/Y, max
        /// X/Y, the same order WriteLabelAndMBR uses. Uncompressed values are absolute 32-bit
        /// integers. Compressed values are 16-bit offsets from the compression origin, so with
        /// origin X 1000 a stored -5 becomes 995. It always returns 0.
        /// </summary>
        private int ReadLabelAndMBR(TABMAPCoordBlock poCoordBlock, bool bComprCoord, int nComprOrgX, int nComprOrgY, ref int pnMinX, ref int pnMinY, ref int pnMaxX, ref int pnMaxY, ref int pnLabelX, ref int pnLabelY)
        {
            if (!bComprCoord)
            {
                pnLabelX = poCoordBlock.ReadInt32();
                pnLabelY = poCoordBlock.ReadInt32();
                pnMinX = poCoordBlock.ReadInt32();
                pnMinY = poCoordBlock.ReadInt32();
                pnMaxX = poCoordBlock.ReadInt32();
                pnMaxY = poCoordBlock.ReadInt32();
            }
            else
            {
                // Only the label values are widened and then shifted in two steps; the bounds
                // below are shifted as they are read. The result is the same.
                pnLabelX = (int)poCoordBlock.ReadInt16();
                pnLabelY = (int)poCoordBlock.ReadInt16();
                pnLabelX = pnLabelX + nComprOrgX;
                pnLabelY = pnLabelY + nComprOrgY;
                pnMinX = nComprOrgX + (int)poCoordBlock.ReadInt16();
                pnMinY = nComprOrgY + (int)poCoordBlock.ReadInt16();
                pnMaxX = nComprOrgX + (int)poCoordBlock.ReadInt16();
                pnMaxY = nComprOrgY + (int)poCoordBlock.ReadInt16();
            }
            return 0;
        }

        /// <summary>
        /// Writes label, min corner and max corner as three coordinate pairs, compressed or not per
        /// bComprCoord. It stops at the first call that returns a nonzero status and returns that
        /// status, or 0 when all three succeed. The write path calls it twice per part: first with
        /// zeros as a placeholder of the right size, then over the same bytes with the real values.
        /// </summary>
        private int WriteLabelAndMBR(TABMAPCoordBlock poCoordBlock, bool bComprCoord, int nMinX, int nMinY, int nMaxX, int nMaxY, int nLabelX, int nLabelY)
        {
            int nStatus;
            // The short-circuit chain skips the later writes once one fails, so nStatus holds the
            // first failure code.
            bool bSuccess = ((nStatus = poCoordBlock.WriteIntCoord(nLabelX, nLabelY, bComprCoord)) != 0 || (nStatus = poCoordBlock.WriteIntCoord(nMinX, nMinY, bComprCoord)) != 0 ? false : (nStatus = poCoordBlock.WriteIntCoord(nMaxX, nMaxY, bComprCoord)) == 0);
            if (!bSuccess)
            {
                return nStatus;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Makes the feature's geometry collection match the current parts for the kinds whose flag
        /// is set. It first removes every member of those kinds, then appends the geometry of each
        /// matching part that exists and has one. Kinds whose flag is false are left untouched. It
        /// returns -1 without changes if the feature's geometry is something other than a
        /// collection.
        /// </summary>
        private int SyncOGRGeometryCollection(bool bSyncRegion, bool bSyncPline, bool bSyncMpoint)
        {
            OGRGeometry poThisGeom = this.GetGeometryRef();
            OGRGeometryCollection poGeomColl;
            // A feature with no geometry gets a new empty collection, which is attached first so
            // that later additions land in the feature's own geometry.
            if (poThisGeom == null)
            {
                OGRGeometryCollection poNewColl = new OGRGeometryCollection();
                poGeomColl = poNewColl;
                poThisGeom = poNewColl;
                this.SetGeometryDirectly(poGeomColl);
            }
            else if (GlobalFunction.wkbFlatten((int)poThisGeom.getGeometryType()) != OGRwkbGeometryType.wkbGeometryCollection)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, ErrorNumber.CPLE_AssertionFailed, "TABCollection: Invalid Geometry. Type must be OGRCollection.", new object[0]);
                return -1;
            }
            else
            {
                poGeomColl = (OGRGeometryCollection)poThisGeom;
            }
            int numGeometries = poGeomColl.getNumGeometries();
            // Removing a member shifts the later ones down, so after any removal that is not at
            // the last index the scan restarts from index 0 with a fresh count. A removal at the
            // last index ends the loop, because i then reaches the old count.
            for (int i = 0; i < numGeometries; i++)
            {
                OGRGeometry poGeom = poGeomColl.getGeometryRef(i);
                if (poGeom != null)
                {
                    // A member is kept unless its flattened type belongs to a kind being synced:
                    // polygon or multipolygon for the region, line or multiline for the polyline,
                    // multipoint for the multipoint. Example: with only bSyncPline set, a polygon
                    // member stays and a line member is removed.
                    bool bKeep = !(bSyncRegion && (GlobalFunction.wkbFlatten((int)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbPolygon || GlobalFunction.wkbFlatten((int)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbMultiPolygon))
                        && !(bSyncPline && (GlobalFunction.wkbFlatten((int)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbLineString || GlobalFunction.wkbFlatten((int)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbMultiLineString))
                        && (!bSyncMpoint || GlobalFunction.wkbFlatten((int)poGeom.getGeometryType()) != OGRwkbGeometryType.wkbMultiPoint);
                    if (!bKeep)
                    {
                        poGeomColl.removeGeometry(i, 1);
                        if (i != numGeometries - 1)
                        {
                            i = -1;
                            numGeometries = poGeomColl.getNumGeometries();
                        }
                    }
                }
            }
            // Parts are appended in a fixed order, region then polyline then multipoint, after all
            // removals. A null part, or a part without geometry, only leaves its kind removed.
            if (bSyncRegion && this.m_poRegion != null && this.m_poRegion.GetGeometryRef() != null)
            {
                poGeomColl.addGeometry(this.m_poRegion.GetGeometryRef());
            }
            if (bSyncPline && this.m_poPline != null && this.m_poPline.GetGeometryRef() != null)
            {
                poGeomColl.addGeometry(this.m_poPline.GetGeometryRef());
            }
            if (bSyncMpoint && this.m_poMpoint != null && this.m_poMpoint.GetGeometryRef() != null)
            {
                poGeomColl.addGeometry(this.m_poMpoint.GetGeometryRef());
            }
            return 0;
        }

        /// <summary>
        /// Starts with no parts and a fresh symbol holder. The geometry collection is created later
        /// by the first sync, or by a MIF read.
        /// </summary>
        public TABCollection(OGRFeatureDefn poDefnIn) : base(poDefnIn)
        {
            this.m_poRegion = null;
            this.m_poPline = null;
            this.m_poMpoint = null;
            this.tabFeatureSymbolBase = new TABFeatureSymbolBase();
        }

        public override TABFeatureClass GetFeatureClass()
        {
            return TABFeatureClass.TABFCCollection;
        }

        /// <summary>
        /// Picks the collection's MAP type code and prepares each part for writing. The code is 0
        /// when the feature geometry is missing or is not a collection, and 56 otherwise. Each
        /// present part validates its own type. The highest part version, starting from 650,
        /// decides whether the collection becomes 71 when that version is 800. Each part is then
        /// forced to the part code matching that version and the collection's compression setting,
        /// so all parts share one compression origin.
        /// </summary>
        public override int ValidateMapInfoType(TABMAPFile poMapFile)
        {
            OGRGeometry poGeom;
            int nMPointType;
            int nRegionType;
            int nPLineType;
            nRegionType = 0;
            nPLineType = 0;
            nMPointType = 0;
            // Baseline version. It is raised only when a part reports a higher one, so a single
            // part at 800 moves the whole collection to 800.
            int nVersion = 650;
            poGeom = this.GetGeometryRef();
            if (poGeom == null || GlobalFunction.wkbFlatten((int)poGeom.getGeometryType()) != OGRwkbGeometryType.wkbGeometryCollection)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, ErrorNumber.CPLE_AssertionFailed, "TABCollection: Missing or Invalid Geometry!", new object[0]);
                this.m_nMapInfoType = 0;
            }
            else
            {
                this.m_nMapInfoType = 56;
            }
            // The collection's own compression choice is used for every part below, and each
            // part's own ValidateCoordType result is ignored.
            bool bComprCoord = this.ValidateCoordType(poMapFile);
            if (this.m_poRegion != null)
            {
                this.m_poRegion.ValidateCoordType(poMapFile);
                nRegionType = this.m_poRegion.ValidateMapInfoType(poMapFile);
                if (GlobalFunction.TAB_GEOM_GET_VERSION(nRegionType) > nVersion)
                {
                    nVersion = GlobalFunction.TAB_GEOM_GET_VERSION(nRegionType);
                }
            }
            if (this.m_poPline != null)
            {
                this.m_poPline.ValidateCoordType(poMapFile);
                nPLineType = this.m_poPline.ValidateMapInfoType(poMapFile);
                if (GlobalFunction.TAB_GEOM_GET_VERSION(nPLineType) > nVersion)
                {
                    nVersion = GlobalFunction.TAB_GEOM_GET_VERSION(nPLineType);
                }
            }
            if (this.m_poMpoint != null)
            {
                this.m_poMpoint.ValidateCoordType(poMapFile);
                nMPointType = this.m_poMpoint.ValidateMapInfoType(poMapFile);
                if (GlobalFunction.TAB_GEOM_GET_VERSION(nMPointType) > nVersion)
                {
                    nVersion = GlobalFunction.TAB_GEOM_GET_VERSION(nMPointType);
                }
            }
            // This overrides the 0 set for a missing geometry as well, so a version-800 part
            // yields 71 even then.
            if (nVersion == 800)
            {
                this.m_nMapInfoType = 71;
            }
            // A part whose validation returned 0 is left as it is. Otherwise the part keeps its
            // own integer bounds but takes the collection's compression origin. The codes passed
            // are the ones the read path assigns to uncompressed parts, e.g. region 47 becomes 47
            // + 15 = 62 at version 800.
            if (this.m_poRegion != null && nRegionType != 0)
            {
                int nMinX = 0;
                int nMinY = 0;
                int nMaxX = 0;
                int nMaxY = 0;
                this.m_poRegion.GetIntMBR(ref nMinX, ref nMinY, ref nMaxX, ref nMaxY);
                this.m_poRegion.ForceCoordTypeAndOrigin((nVersion == 800 ? 62 : 47), bComprCoord, this.m_nComprOrgX, this.m_nComprOrgY, nMinX, nMinY, nMaxX, nMaxY);
            }
            if (this.m_poPline != null && nPLineType != 0)
            {
                int nMinX = 0;
                int nMinY = 0;
                int nMaxX = 0;
                int nMaxY = 0;
                this.m_poPline.GetIntMBR(ref nMinX, ref nMinY, ref nMaxX, ref nMaxY);
                this.m_poPline.ForceCoordTypeAndOrigin((nVersion == 800 ? 65 : 50), bComprCoord, this.m_nComprOrgX, this.m_nComprOrgY, nMinX, nMinY, nMaxX, nMaxY);
            }
            if (this.m_poMpoint != null && nMPointType != 0)
            {
                int nMinX = 0;
                int nMinY = 0;
                int nMaxX = 0;
                int nMaxY = 0;
                this.m_poMpoint.GetIntMBR(ref nMinX, ref nMinY, ref nMaxX, ref nMaxY);
                this.m_poMpoint.ForceCoordTypeAndOrigin((nVersion == 800 ? 68 : 53), bComprCoord, this.m_nComprOrgX, this.m_nComprOrgY, nMinX, nMinY, nMaxX, nMaxY);
            }
            return this.m_nMapInfoType;
        }

        /// <summary>
        /// Builds a new collection on poNewDefn, or on this feature's definition when poNewDefn is
        /// null. It copies the base feature fields, then clones each present part with a null
        /// definition and installs the clone through the Set...Directly methods. Those calls also
        /// add the clones' geometries to the new collection.
        /// </summary>
        public override TABFeature CloneTABFeature(OGRFeatureDefn poNewDefn)
        {
            TABCollection poNew;
            poNew = new TABCollection((poNewDefn != null ? poNewDefn : this.GetDefnRef()));
            this.CopyTABFeatureBase(poNew);
            if (this.m_poRegion != null)
            {
                TABFeature poRegionClone = this.m_poRegion.CloneTABFeature(null);
                poNew.SetRegionDirectly((TABRegion)poRegionClone);
            }
            if (this.m_poPline != null)
            {
                TABFeature poPlineClone = this.m_poPline.CloneTABFeature(null);
                poNew.SetPolylineDirectly((TABPolyline)poPlineClone);
            }
            if (this.m_poMpoint != null)
            {
                TABFeature poMpointClone = this.m_poMpoint.CloneTABFeature(null);
                poNew.SetMultiPointDirectly((TABMultiPoint)poMpointClone);
            }
            return poNew;
        }

        /// <summary>
        /// Reads a collection object from the MAP file. It checks the type code, resets the parts
        /// and sets the bounds from the header. It then reads up to three sections in a fixed
        /// order, region, polyline, multipoint, each from the same coordinate block. Each section
        /// starts with a label-and-bounds header and is handed to a freshly built part together
        /// with a synthetic object header. Passing the block by reference lets each part leave it
        /// at the end of its data, so the next section starts there. It returns -1 on an
        /// unsupported type or on any part failure, and 0 on success.
        /// </summary>
        public override int ReadGeometryFromMAPFile(TABMAPFile poMapFile, TABMAPObjHdr poObjHdr, bool bCoordDataOnly, ref TABMAPCoordBlock ppoCoordBlock)
        {
            double dXMin;
            double dYMin;
            double dXMax;
            double dYMax;
            int nVersion;
            dXMin = 0;
            dYMin = 0;
            dXMax = 0;
            dYMax = 0;
            bool bComprCoord = poObjHdr.IsCompressedType();
            this.m_nMapInfoType = poObjHdr.m_nType;
            // Only codes 56, 55, 71 and 70 are accepted. The version taken from the code decides
            // below whether section counts are present.
            if (this.m_nMapInfoType != 56 && this.m_nMapInfoType != 55 && this.m_nMapInfoType != 71 && this.m_nMapInfoType != 70)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, ErrorNumber.CPLE_AssertionFailed, string.Format("ReadGeometryFromMAPFile(): unsupported geometry type {0} ({1}2.2x)", this.m_nMapInfoType, this.m_nMapInfoType), new object[0]);
                return -1;
            }
            nVersion = GlobalFunction.TAB_GEOM_GET_VERSION(this.m_nMapInfoType);
            // Old parts are dropped first so that a section absent from this object does not
            // survive from an earlier read.
            this.EmptyCollection();
            TABMAPObjCollection poCollHdr = (TABMAPObjCollection)poObjHdr;
            // The header's integer bounds are converted to coordinate-system units for SetMBR and
            // are also kept unchanged through SetIntMBR.
            poMapFile.Int2Coordsys(poCollHdr.m_nMinX, poCollHdr.m_nMinY, ref dXMin, ref dYMin);
            poMapFile.Int2Coordsys(poCollHdr.m_nMaxX, poCollHdr.m_nMaxY, ref dXMax, ref dYMax);
            base.SetMBR(dXMin, dYMin, dXMax, dYMax);
            base.SetIntMBR(poObjHdr.m_nMinX, poObjHdr.m_nMinY, poObjHdr.m_nMaxX, poObjHdr.m_nMaxY);
            int nCurCoordBlockPtr = poCollHdr.m_nCoordBlockPtr;
            TABMAPCoordBlock poCoordBlock = null;
            // Without a block from the caller, one is fetched at the header's coordinate pointer;
            // otherwise reading continues in the caller's block.
            if (ppoCoordBlock == null)
            {
                poCoordBlock = poMapFile.GetCoordBlock(nCurCoordBlockPtr);
            }
            else
            {
                poCoordBlock = ppoCoordBlock;
            }
            this.m_nComprOrgX = poCollHdr.m_nComprOrgX;
            this.m_nComprOrgY = poCollHdr.m_nComprOrgY;
            if (poCollHdr.m_nNumRegSections > 0)
            {
                TABMAPObjPLine poRegionHdr = new TABMAPObjPLine();
                poRegionHdr.m_nComprOrgX = poCollHdr.m_nComprOrgX;
                poRegionHdr.m_nComprOrgY = poCollHdr.m_nComprOrgY;
                // At version 800 and above each region and polyline section begins with a 32-bit
                // section count. The value is read to move past it; a mismatch only raises an
                // assertion report and reading continues.
                if (nVersion >= 800)
                {
                    int numParts = poCoordBlock.ReadInt32();
                    if (numParts != poCollHdr.m_nNumPLineSections)
                    {
                        CPLErrorClass._CPLAssert("numParts == poCollHdr.m_nNumPLineSections", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
                    }
                }
                // The section header is read into the synthetic header's fields, using the
                // collection's compression origin.
                this.ReadLabelAndMBR(poCoordBlock, bComprCoord, poRegionHdr.m_nComprOrgX, poRegionHdr.m_nComprOrgY, ref poRegionHdr.m_nMinX, ref poRegionHdr.m_nMinY, ref poRegionHdr.m_nMaxX, ref poRegionHdr.m_nMaxY, ref poRegionHdr.m_nLabelX, ref poRegionHdr.m_nLabelY);
                // The part reader starts right after the label-and-bounds header just read.
                poRegionHdr.m_nCoordBlockPtr = poCoordBlock.GetCurAddress();
                if (!bComprCoord)
                {
                    poRegionHdr.m_nType = 47;
                }
                else
                {
                    poRegionHdr.m_nType = 46;
                }
                // Version-800 part codes are the older codes plus 15, e.g. 47 to 62 or 46 to 61;
                // the write path's assertions accept the same four region codes.
                if (nVersion == 800)
                {
                    poRegionHdr.m_nType = poRegionHdr.m_nType + 15;
                }
                poRegionHdr.m_numLineSections = poCollHdr.m_nNumRegSections;
                poRegionHdr.m_nPenId = poCollHdr.m_nRegionPenId;
                poRegionHdr.m_nBrushId = poCollHdr.m_nRegionBrushId;
                poRegionHdr.m_bSmooth = false;
                this.m_poRegion = new TABRegion(this.GetDefnRef());
                // On failure the collection is left partly filled, with this part already
                // assigned.
                if (this.m_poRegion.ReadGeometryFromMAPFile(poMapFile, poRegionHdr, bCoordDataOnly, ref poCoordBlock) != 0)
                {
                    return -1;
                }
                else
                {
                    if (poCoordBlock != null)
                    {
                        nCurCoordBlockPtr = poCoordBlock.GetCurAddress();
                    }
                }
            }
            if (poCollHdr.m_nNumPLineSections > 0)
            {
                TABMAPObjPLine poPlineHdr = new TABMAPObjPLine();
                poPlineHdr.m_nComprOrgX = poCollHdr.m_nComprOrgX;
                poPlineHdr.m_nComprOrgY = poCollHdr.m_nComprOrgY;
                if (nVersion >= 800)
                {
                    int numParts = poCoordBlock.ReadInt32();
                    if (numParts != poCollHdr.m_nNumPLineSections)
                    {
                        CPLErrorClass._CPLAssert("numParts == poCollHdr.m_nNumPLineSections", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
                    }
                }
                this.ReadLabelAndMBR(poCoordBlock, bComprCoord, poPlineHdr.m_nComprOrgX, poPlineHdr.m_nComprOrgY, ref poPlineHdr.m_nMinX, ref poPlineHdr.m_nMinY, ref poPlineHdr.m_nMaxX, ref poPlineHdr.m_nMaxY, ref poPlineHdr.m_nLabelX, ref poPlineHdr.m_nLabelY);
                poPlineHdr.m_nCoordBlockPtr = poCoordBlock.GetCurAddress();
                if (!bComprCoord)
                {
                    poPlineHdr.m_nType = 50;
                }
                else
                {
                    poPlineHdr.m_nType = 49;
                }
                if (nVersion == 800)
                {
                    poPlineHdr.m_nType = poPlineHdr.m_nType + 15;
                }
                poPlineHdr.m_numLineSections = poCollHdr.m_nNumPLineSections;
                poPlineHdr.m_nPenId = poCollHdr.m_nPolylinePenId;
                poPlineHdr.m_bSmooth = false;
                this.m_poPline = new TABPolyline(this.GetDefnRef());
                if (this.m_poPline.ReadGeometryFromMAPFile(poMapFile, poPlineHdr, bCoordDataOnly, ref poCoordBlock) != 0)
                {
                    return -1;
                }
                else
                {
                    if (poCoordBlock != null)
                    {
                        nCurCoordBlockPtr = poCoordBlock.GetCurAddress();
                    }
                }
            }
            // The multipoint section has no count prefix at any version, unlike the two sections
            // above; the write path likewise writes none for it.
            if (poCollHdr.m_nNumMultiPoints > 0)
            {
                TABMAPObjMultiPoint poMpointHdr = new TABMAPObjMultiPoint();
                poMpointHdr.m_nComprOrgX = poCollHdr.m_nComprOrgX;
                poMpointHdr.m_nComprOrgY = poCollHdr.m_nComprOrgY;
                // If neither earlier section was present, this reads from the block obtained at
                // the start; otherwise it reads where the polyline data ended.
                this.ReadLabelAndMBR(poCoordBlock, bComprCoord, poMpointHdr.m_nComprOrgX, poMpointHdr.m_nComprOrgY, ref poMpointHdr.m_nMinX, ref poMpointHdr.m_nMinY, ref poMpointHdr.m_nMaxX, ref poMpointHdr.m_nMaxY, ref poMpointHdr.m_nLabelX, ref poMpointHdr.m_nLabelY);
                poMpointHdr.m_nCoordBlockPtr = poCoordBlock.GetCurAddress();
                if (!bComprCoord)
                {
                    poMpointHdr.m_nType = 53;
                }
                else
                {
                    poMpointHdr.m_nType = 52;
                }
                if (nVersion == 800)
                {
                    poMpointHdr.m_nType = poMpointHdr.m_nType + 15;
                }
                poMpointHdr.m_nNumPoints = poCollHdr.m_nNumMultiPoints;
                poMpointHdr.m_nSymbolId = poCollHdr.m_nMultiPointSymbolId;
                this.m_poMpoint = new TABMultiPoint(this.GetDefnRef());
                if (this.m_poMpoint.ReadGeometryFromMAPFile(poMapFile, poMpointHdr, bCoordDataOnly, ref poCoordBlock) != 0)
                {
                    return -1;
                }
                else
                {
                    if (poCoordBlock != null)
                    {
                        nCurCoordBlockPtr = poCoordBlock.GetCurAddress();
                    }
                }
            }
            // Builds the feature geometry from all parts that were read.
            if (this.SyncOGRGeometryCollection(true, true, true) != 0)
            {
                return -1;
            }
            else
            {
                // The caller's block reference is updated only when the caller supplied one, so a
                // block fetched here stays internal.
                if (ppoCoordBlock != null)
                {
                    ppoCoordBlock = poCoordBlock;
                }
                return 0;
            }
        }

        /// <summary>
        /// Writes the collection's coordinate data. For each present part with a nonzero type it
        /// reserves a placeholder label-and-bounds header, preceded by a 32-bit count at version
        /// 800 and above for region and polyline. It then has the part write its data, seeks back
        /// and overwrites the placeholder with the bounds and label the part computed, and seeks
        /// forward again. Counts, data sizes and style ids are copied into the collection header,
        /// with zeros for absent parts. Call ValidateMapInfoType first so that m_nMapInfoType and
        /// the parts' types are set.
        /// </summary>
        public override int WriteGeometryToMAPFile(TABMAPFile poMapFile, TABMAPObjHdr poObjHdr, bool bCoordBlockDataOnly, ref TABMAPCoordBlock ppoCoordBlock)
        {
            TABMAPCoordBlock poCoordBlock;
            bool bCompressed;
            int nTotalFeatureDataSize;
            int nEndOfObjectPtr;
            int nVersion;
            if (this.m_nMapInfoType != poObjHdr.m_nType)
            {
                CPLErrorClass._CPLAssert("m_nMapInfoType == poObjHdr.m_nType", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
            }
            TABMAPObjCollection poCollHdr = (TABMAPObjCollection)poObjHdr;
            bCompressed = poObjHdr.IsCompressedType();
            nTotalFeatureDataSize = 0;
            nVersion = GlobalFunction.TAB_GEOM_GET_VERSION(this.m_nMapInfoType);
            if (ppoCoordBlock == null || ppoCoordBlock == null)
            {
                poCoordBlock = poMapFile.GetCurCoordBlock();
            }
            else
            {
                poCoordBlock = ppoCoordBlock;
            }
            // The collection's coordinate pointer is the block position at this point, and the
            // whole collection shares this compression origin.
            poCoordBlock.StartNewFeature();
            poCollHdr.m_nCoordBlockPtr = poCoordBlock.GetCurAddress();
            poCoordBlock.SetComprCoordOrigin(this.m_nComprOrgX, this.m_nComprOrgY);
            // A part whose type is 0, as left by a failed validation, is treated as absent and its
            // header fields are zeroed.
            if (this.m_poRegion != null && this.m_poRegion.GetMapInfoType() != 0)
            {
                if (this.m_poRegion.GetMapInfoType() != 47 && this.m_poRegion.GetMapInfoType() != 46 && this.m_poRegion.GetMapInfoType() != 62 && this.m_poRegion.GetMapInfoType() != 61)
                {
                    CPLErrorClass._CPLAssert("m_poRegion.GetMapInfoType() != TAB_GEOM_V450_REGION ||m_poRegion.GetMapInfoType() == TAB_GEOM_V450_REGION_C ||m_poRegion.GetMapInfoType() == TAB_GEOM_V800_REGION ||m_poRegion.GetMapInfoType() == TAB_GEOM_V800_REGION_C ||", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
                }
                // A new object header of the part's type is created for the part to fill with its
                // bounds, label, data size and ids.
                TABMAPObjPLine poRegionHdr = (TABMAPObjPLine)TABMAPObjHdr.NewObj((byte)this.m_poRegion.GetMapInfoType(), -1);
                if (!bCoordBlockDataOnly)
                {
                    poMapFile.UpdateMapHeaderInfo((byte)this.m_poRegion.GetMapInfoType());
                }
                // A new feature is started here so that GetFeatureDataSize below counts only the
                // count prefix and the placeholder header.
                poCoordBlock.StartNewFeature();
                int nMBRPtr = poCoordBlock.GetCurAddress();
                if (nVersion >= 800)
                {
                    poCoordBlock.WriteInt32(0);
                }
                // The placeholder has the same size as the final header because both use the same
                // compression flag, so overwriting it later leaves the part data in place.
                this.WriteLabelAndMBR(poCoordBlock, bCompressed, 0, 0, 0, 0, 0, 0);
                // Total data size sums each section's header bytes and the part's own coordinate
                // data size.
                nTotalFeatureDataSize = nTotalFeatureDataSize + poCoordBlock.GetFeatureDataSize();
                if (this.m_poRegion.WriteGeometryToMAPFile(poMapFile, poRegionHdr, bCoordBlockDataOnly, ref poCoordBlock) != 0)
                {
                    CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, ErrorNumber.CPLE_FileIO, "Failed writing Region part in collection.", new object[0]);
                    return -1;
                }
                nTotalFeatureDataSize = nTotalFeatureDataSize + poRegionHdr.m_nCoordDataSize;
                // The end of the part data is remembered so that writing can resume there after
                // the header is patched.
                nEndOfObjectPtr = poCoordBlock.GetCurAddress();
                poCoordBlock.StartNewFeature();
                // Seeking back to the placeholder: a failure here returns -1 without setting an
                // error message.
                if (poCoordBlock.GotoByteInFile(nMBRPtr, true, true) != 0)
                {
                    return -1;
                }
                if (nVersion >= 800)
                {
                    poCoordBlock.WriteInt32(poRegionHdr.m_numLineSections);
                }
                // The bounds and label come from the part's header as filled in by its write call.
                this.WriteLabelAndMBR(poCoordBlock, bCompressed, poRegionHdr.m_nMinX, poRegionHdr.m_nMinY, poRegionHdr.m_nMaxX, poRegionHdr.m_nMaxY, poRegionHdr.m_nLabelX, poRegionHdr.m_nLabelY);
                if (poCoordBlock.GotoByteInFile(nEndOfObjectPtr, true, true) != 0)
                {
                    return -1;
                }
                poCollHdr.m_nRegionDataSize = poRegionHdr.m_nCoordDataSize;
                poCollHdr.m_nNumRegSections = poRegionHdr.m_numLineSections;
                // When only coordinate data is written, the style ids in the collection header are
                // left as they were.
                if (!bCoordBlockDataOnly)
                {
                    poCollHdr.m_nRegionPenId = poRegionHdr.m_nPenId;
                    poCollHdr.m_nRegionBrushId = poRegionHdr.m_nBrushId;
                }
            }
            else
            {
                // Absent region: zero counts, size and ids so the reader skips the section.
                poCollHdr.m_nRegionDataSize = 0;
                poCollHdr.m_nNumRegSections = 0;
                poCollHdr.m_nRegionPenId = 0;
                poCollHdr.m_nRegionBrushId = 0;
            }
            if (this.m_poPline != null && this.m_poPline.GetMapInfoType() != 0)
            {
                if (this.m_poPline.GetMapInfoType() != 50 && this.m_poPline.GetMapInfoType() != 49 && this.m_poPline.GetMapInfoType() != 65 && this.m_poPline.GetMapInfoType() != 64)
                {
                    CPLErrorClass._CPLAssert("m_poPline.GetMapInfoType() == TAB_GEOM_V450_MULTIPLINE ||m_poPline.GetMapInfoType() == TAB_GEOM_V450_MULTIPLINE_C ||m_poPline.GetMapInfoType() == TAB_GEOM_V800_MULTIPLINE ||m_poPline.GetMapInfoType() == TAB_GEOM_V800_MULTIPLINE_C ", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
                }
                TABMAPObjPLine poPlineHdr = (TABMAPObjPLine)TABMAPObjHdr.NewObj((byte)this.m_poPline.GetMapInfoType(), -1);
                if (!bCoordBlockDataOnly)
                {
                    poMapFile.UpdateMapHeaderInfo((byte)this.m_poPline.GetMapInfoType());
                }
                poCoordBlock.StartNewFeature();
                // Same patch-back sequence as the region, with a polyline header and only a pen
                // id.
                int nMBRPtr = poCoordBlock.GetCurAddress();
                if (nVersion >= 800)
                {
                    poCoordBlock.WriteInt32(0);
                }
                this.WriteLabelAndMBR(poCoordBlock, bCompressed, 0, 0, 0, 0, 0, 0);
                nTotalFeatureDataSize = nTotalFeatureDataSize + poCoordBlock.GetFeatureDataSize();
                if (this.m_poPline.WriteGeometryToMAPFile(poMapFile, poPlineHdr, bCoordBlockDataOnly, ref poCoordBlock) != 0)
                {
                    CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, ErrorNumber.CPLE_FileIO, "Failed writing Region part in collection.", new object[0]);
                    return -1;
                }
                nTotalFeatureDataSize = nTotalFeatureDataSize + poPlineHdr.m_nCoordDataSize;
                nEndOfObjectPtr = poCoordBlock.GetCurAddress();
                poCoordBlock.StartNewFeature();
                if (poCoordBlock.GotoByteInFile(nMBRPtr, true, true) != 0)
                {
                    return -1;
                }
                if (nVersion >= 800)
                {
                    poCoordBlock.WriteInt32(poPlineHdr.m_numLineSections);
                }
                this.WriteLabelAndMBR(poCoordBlock, bCompressed, poPlineHdr.m_nMinX, poPlineHdr.m_nMinY, poPlineHdr.m_nMaxX, poPlineHdr.m_nMaxY, poPlineHdr.m_nLabelX, poPlineHdr.m_nLabelY);
                if (poCoordBlock.GotoByteInFile(nEndOfObjectPtr, true, true) != 0)
                {
                    return -1;
                }
                poCollHdr.m_nPolylineDataSize = poPlineHdr.m_nCoordDataSize;
                poCollHdr.m_nNumPLineSections = poPlineHdr.m_numLineSections;
                if (!bCoordBlockDataOnly)
                {
                    poCollHdr.m_nPolylinePenId = poPlineHdr.m_nPenId;
                }
            }
            else
            {
                poCollHdr.m_nPolylineDataSize = 0;
                poCollHdr.m_nNumPLineSections = 0;
                poCollHdr.m_nPolylinePenId = 0;
            }
            // Same patch-back sequence, without the count prefix that the read path also omits for
            // multipoints.
            if (this.m_poMpoint != null && this.m_poMpoint.GetMapInfoType() != 0)
            {
                if (this.m_poMpoint.GetMapInfoType() != 53 && this.m_poMpoint.GetMapInfoType() != 52 && this.m_poMpoint.GetMapInfoType() != 68 && this.m_poMpoint.GetMapInfoType() != 67)
                {
                    CPLErrorClass._CPLAssert("m_poMpoint.GetMapInfoType() == TAB_GEOM_MULTIPOINT ||m_poMpoint.GetMapInfoType() == TAB_GEOM_MULTIPOINT_C ||m_poMpoint.GetMapInfoType() == TAB_GEOM_V800_MULTIPOINT ||m_poMpoint.GetMapInfoType() == TAB_GEOM_V800_MULTIPOINT_C ", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
                }
                TABMAPObjMultiPoint poMpointHdr = (TABMAPObjMultiPoint)TABMAPObjHdr.NewObj((byte)this.m_poMpoint.GetMapInfoType(), -1);
                if (!bCoordBlockDataOnly)
                {
                    poMapFile.UpdateMapHeaderInfo((byte)this.m_poMpoint.GetMapInfoType());
                }
                poCoordBlock.StartNewFeature();
                int nMBRPtr = poCoordBlock.GetCurAddress();
                this.WriteLabelAndMBR(poCoordBlock, bCompressed, 0, 0, 0, 0, 0, 0);
                nTotalFeatureDataSize = nTotalFeatureDataSize + poCoordBlock.GetFeatureDataSize();
                if (this.m_poMpoint.WriteGeometryToMAPFile(poMapFile, poMpointHdr, bCoordBlockDataOnly, ref poCoordBlock) != 0)
                {
                    CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, ErrorNumber.CPLE_FileIO, "Failed writing Region part in collection.", new object[0]);
                    return -1;
                }
                nTotalFeatureDataSize = nTotalFeatureDataSize + poMpointHdr.m_nCoordDataSize;
                nEndOfObjectPtr = poCoordBlock.GetCurAddress();
                poCoordBlock.StartNewFeature();
                if (poCoordBlock.GotoByteInFile(nMBRPtr, true, true) != 0)
                {
                    return -1;
                }
                this.WriteLabelAndMBR(poCoordBlock, bCompressed, poMpointHdr.m_nMinX, poMpointHdr.m_nMinY, poMpointHdr.m_nMaxX, poMpointHdr.m_nMaxY, poMpointHdr.m_nLabelX, poMpointHdr.m_nLabelY);
                if (poCoordBlock.GotoByteInFile(nEndOfObjectPtr, true, true) != 0)
                {
                    return -1;
                }
                poCollHdr.m_nMPointDataSize = poMpointHdr.m_nCoordDataSize;
                poCollHdr.m_nNumMultiPoints = poMpointHdr.m_nNumPoints;
                if (!bCoordBlockDataOnly)
                {
                    poCollHdr.m_nMultiPointSymbolId = poMpointHdr.m_nSymbolId;
                }
            }
            else
            {
                poCollHdr.m_nMPointDataSize = 0;
                poCollHdr.m_nNumMultiPoints = 0;
                poCollHdr.m_nMultiPointSymbolId = 0;
            }
            poCollHdr.m_nComprOrgX = this.m_nComprOrgX;
            poCollHdr.m_nComprOrgY = this.m_nComprOrgY;
            // Header and part data of all sections, e.g. three 24-byte uncompressed headers plus
            // the parts' data sizes.
            poCollHdr.m_nCoordDataSize = nTotalFeatureDataSize;
            poCollHdr.SetMBR(this.m_nXMin, this.m_nYMin, this.m_nXMax, this.m_nYMax);
            // Any error number currently recorded makes the whole write fail, including errors
            // raised inside the part writers.
            if (CPLErrorClass.CPLGetLastErrorNo() != 0)
            {
                return -1;
            }
            else
            {
                if (ppoCoordBlock != null)
                {
                    ppoCoordBlock = poCoordBlock;
                }
                return 0;
            }
        }

        /// <summary>
        /// Reads a MIF collection. The last line read must split into exactly two tokens, the
        /// second being the part count, e.g. "COLLECTION 2" gives 2. Each part is recognised by the
        /// keyword at the start of its first line and read by a new part object. The feature
        /// geometry is then rebuilt from the parts, and the bounds are set from that geometry's
        /// envelope. It returns -1 on a wrong token count, an early end of file, an unknown keyword
        /// or a failed part.
        /// </summary>
        public override int ReadGeometryFromMIFFile(MIDDATAFile fp)
        {
            List<string> papszToken;
            string pszLine;
            int numParts;
            int i;
            OGREnvelope sEnvelope = new OGREnvelope();
            papszToken = CPLString.CSLTokenizeString2(fp.GetLastLine(), " \t", 1);
            if (CPLString.CSLCount(papszToken) != 2)
            {
                papszToken.Clear();
                papszToken = null;
                return -1;
            }
            else
            {
                // Convert.ToInt32 throws a FormatException rather than returning -1 when the count
                // token is not a number.
                numParts = Convert.ToInt32(papszToken[1]);
                papszToken.Clear();
                papszToken = null;
                // Parts from a previous read are dropped before any new one is created.
                this.EmptyCollection();
                pszLine = fp.GetLine();
                i = 0;
                while (i < numParts)
                {
                    if (pszLine == null)
                    {
                        CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, ErrorNumber.CPLE_FileIO, "Unexpected EOF while reading TABCollection from MIF file.", new object[0]);
                        return -1;
                    }
                    int nPos = 0;
                    // Leading spaces and tabs are skipped before the keyword is compared.
                    while (nPos < pszLine.Length && (pszLine[nPos] == ' ' || pszLine[nPos] == '\t'))
                    {
                        nPos++;
                    }
                    pszLine = pszLine.Substring(nPos);
                    // A blank line is skipped and does not count toward the number of parts.
                    if (pszLine.Length > 0 && pszLine[0] != '\0')
                    {
                        // Keywords are compared on their first 6, 4, 5 and 10 characters. The LINE
                        // test comes before MULTIPOINT, and a second part of the same kind
                        // replaces the first.
                        if (GlobalFunction.EQUALN(pszLine, "REGION", 6))
                        {
                            this.m_poRegion = new TABRegion(this.GetDefnRef());
                            if (this.m_poRegion.ReadGeometryFromMIFFile(fp) != 0)
                            {
                                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, ErrorNumber.CPLE_NotSupported, "TABCollection: Error reading REGION part.", new object[0]);
                                this.m_poRegion = null;
                                return -1;
                            }
                        }
                        else if (GlobalFunction.EQUALN(pszLine, "LINE", 4) || GlobalFunction.EQUALN(pszLine, "PLINE", 5))
                        {
                            // LINE and PLINE both produce the polyline part.
                            this.m_poPline = new TABPolyline(this.GetDefnRef());
                            if (this.m_poPline.ReadGeometryFromMIFFile(fp) != 0)
                            {
                                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, ErrorNumber.CPLE_NotSupported, "TABCollection: Error reading PLINE part.", new object[0]);
                                this.m_poPline = null;
                                return -1;
                            }
                        }
                        else if (GlobalFunction.EQUALN(pszLine, "MULTIPOINT", 10))
                        {
                            this.m_poMpoint = new TABMultiPoint(this.GetDefnRef());
                            if (this.m_poMpoint.ReadGeometryFromMIFFile(fp) != 0)
                            {
                                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, ErrorNumber.CPLE_NotSupported, "TABCollection: Error reading MULTIPOINT part.", new object[0]);
                                this.m_poMpoint = null;
                                return -1;
                            }
                        }
                        else
                        {
                            CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, ErrorNumber.CPLE_FileIO, string.Format("Reading TABCollection from MIF failed, expecting one of REGION, PLINE or MULTIPOINT, got: '{0}'", pszLine), new object[0]);
                            return -1;
                        }
                        // The part reader leaves the line it stopped on as the last line, and that
                        // line starts the next part, so no new line is fetched.
                        pszLine = fp.GetLastLine();
                    }
                    else
                    {
                        // Only blank lines fetch the next line here; the count is not advanced.
                        pszLine = fp.GetLine();
                        continue;
                    }
                    i++;
                }
                // The geometry collection is built here directly and replaces any existing feature
                // geometry, rather than being merged through SyncOGRGeometryCollection.
                OGRGeometryCollection poGeomColl = new OGRGeometryCollection();
                if (this.m_poRegion != null && this.m_poRegion.GetGeometryRef() != null)
                {
                    poGeomColl.addGeometry(this.m_poRegion.GetGeometryRef());
                }
                if (this.m_poPline != null && this.m_poPline.GetGeometryRef() != null)
                {
                    poGeomColl.addGeometry(this.m_poPline.GetGeometryRef());
                }
                if (this.m_poMpoint != null && this.m_poMpoint.GetGeometryRef() != null)
                {
                    poGeomColl.addGeometry(this.m_poMpoint.GetGeometryRef());
                }
                this.SetGeometryDirectly(poGeomColl);
                // With no parts the collection is empty, and the bounds come from whatever
                // envelope an empty collection reports.
                poGeomColl.getEnvelope(sEnvelope);
                base.SetMBR(sEnvelope.MinX, sEnvelope.MinY, sEnvelope.MaxX, sEnvelope.MaxY);
                return 0;
            }
        }

        /// <summary>
        /// Writes a header line with the number of non-null parts, then each part in the fixed
        /// order region, polyline, multipoint. The reader accepts parts in any order. It stops with
        /// -1 at the first part that fails, after the header and any earlier parts have already
        /// been written.
        /// </summary>
        public override int WriteGeometryToMIFFile(MIDDATAFile fp)
        {
            int numParts = 0;
            if (this.m_poRegion != null)
            {
                numParts = numParts + 1;
            }
            if (this.m_poPline != null)
            {
                numParts = numParts + 1;
            }
            if (this.m_poMpoint != null)
            {
                numParts = numParts + 1;
            }
            fp.WriteLine("COLLECTION %d\n", new object[] { numParts });
            if (this.m_poRegion != null && this.m_poRegion.WriteGeometryToMIFFile(fp) != 0)
            {
                return -1;
            }
            if (this.m_poPline != null && this.m_poPline.WriteGeometryToMIFFile(fp) != 0)
            {
                return -1;
            }
            if (this.m_poMpoint != null && this.m_poMpoint.WriteGeometryToMIFFile(fp) != 0)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// The style string is built on the first call from the symbol definition with angle 0,
        /// then cached in the base field and returned unchanged afterwards.
        /// </summary>
        public override string GetStyleString()
        {
            if (base.m_pszStyleString == null)
            {
                base.m_pszStyleString = this.GetSymbolStyleString(0);
            }
            return base.m_pszStyleString;
        }

        /// <summary>
        /// Writes a readable dump: a COLLECTION line with the part count, each present part's own
        /// dump, then the symbol definition. A null stream sends the header line to standard
        /// output.
        /// </summary>
        public override void DumpMIF(Stream fsOut)
        {
            StreamWriter writer;
            if (fsOut != null)
            {
                writer = new StreamWriter(fsOut);
            }
            else
            {
                writer = new StreamWriter(Console.OpenStandardOutput());
            }
            int numParts = 0;
            if (this.m_poRegion != null)
            {
                numParts = numParts + 1;
            }
            if (this.m_poPline != null)
            {
                numParts = numParts + 1;
            }
            if (this.m_poMpoint != null)
            {
                numParts = numParts + 1;
            }
            writer.Write("COLLECTION {0}\n", numParts);
            // Flushed before the parts dump so that the header reaches the stream ahead of their
            // output.
            writer.Flush();
            if (this.m_poRegion != null)
            {
                this.m_poRegion.DumpMIF(fsOut);
            }
            if (this.m_poPline != null)
            {
                this.m_poPline.DumpMIF(fsOut);
            }
            if (this.m_poMpoint != null)
            {
                this.m_poMpoint.DumpMIF(fsOut);
            }
            // The parts and the symbol dump receive fsOut as given, including when it is null.
            this.DumpSymbolDef(fsOut);
            writer.Flush();
        }

        /// <summary>
        /// Installs poRegion as the region part and resyncs only polygon and multipolygon members.
        /// Passing null removes them without adding anything. It returns -1 if the feature geometry
        /// is not a collection.
        /// </summary>
        public int SetRegionDirectly(TABRegion poRegion)
        {
            if (this.m_poRegion != null && this.m_poRegion != poRegion)
            {
                this.m_poRegion = null;
            }
            this.m_poRegion = poRegion;
            return this.SyncOGRGeometryCollection(true, false, false);
        }

        /// <summary>
        /// Polyline counterpart of SetRegionDirectly; it resyncs only line and multiline members.
        /// </summary>
        public int SetPolylineDirectly(TABPolyline poPline)
        {
            if (this.m_poPline != null && this.m_poPline != poPline)
            {
                this.m_poPline = null;
            }
            this.m_poPline = poPline;
            return this.SyncOGRGeometryCollection(false, true, false);
        }

        /// <summary>
        /// Multipoint counterpart of SetRegionDirectly; it resyncs only multipoint members.
        /// </summary>
        public int SetMultiPointDirectly(TABMultiPoint poMpoint)
        {
            if (this.m_poMpoint != null && this.m_poMpoint != poMpoint)
            {
                this.m_poMpoint = null;
            }
            this.m_poMpoint = poMpoint;
            return this.SyncOGRGeometryCollection(false, false, true);
        }

        /// <summary>
        /// Distinct powers of two, so any set of these options can be combined in one integer with
        /// bitwise OR.
        /// </summary>
        private const int CSLT_HONOURSTRINGS = 1;

        private const int CSLT_ALLOWEMPTYTOKENS = 2;

        private const int CSLT_PRESERVEQUOTES = 4;

        private const int CSLT_PRESERVEESCAPES = 8;

        /// <summary>
        /// Forwards to the symbol holder, so reading and writing the symbol state goes through one
        /// shared object.
        /// </summary>
        public virtual int M_NSymbolDefIndex
        {
            get
            {
                return this.tabFeatureSymbolBase.M_NSymbolDefIndex;
            }
            set
            {
                this.tabFeatureSymbolBase.M_NSymbolDefIndex = value;
            }
        }

        public virtual TABSymbolDef M_SSymbolDef
        {
            get
            {
                return this.tabFeatureSymbolBase.M_SSymbolDef;
            }
            set
            {
                this.tabFeatureSymbolBase.M_SSymbolDef = value;
            }
        }

        /// <summary>
        /// The symbol accessors and setters from here on pass straight through to the symbol holder
        /// and add no logic of their own.
        /// </summary>
        public virtual int GetSymbolDefIndex()
        {
            return this.tabFeatureSymbolBase.GetSymbolDefIndex();
        }

        public virtual TABSymbolDef GetSymbolDefRef()
        {
            return this.tabFeatureSymbolBase.GetSymbolDefRef();
        }

        public virtual short GetSymbolNo()
        {
            return this.tabFeatureSymbolBase.GetSymbolNo();
        }

        public virtual short GetSymbolSize()
        {
            return this.tabFeatureSymbolBase.GetSymbolSize();
        }

        public virtual int GetSymbolColor()
        {
            return this.tabFeatureSymbolBase.GetSymbolColor();
        }

        public virtual void SetSymbolNo(short val)
        {
            this.tabFeatureSymbolBase.SetSymbolNo(val);
        }

        public virtual void SetSymbolSize(short val)
        {
            this.tabFeatureSymbolBase.SetSymbolSize(val);
        }

        public virtual void SetSymbolColor(int clr)
        {
            this.tabFeatureSymbolBase.SetSymbolColor(clr);
        }

        public virtual string GetSymbolStyleString(double dfAngle)
        {
            return this.tabFeatureSymbolBase.GetSymbolStyleString(dfAngle);
        }

        public virtual void SetSymbolFromStyleString(string pszStyleString)
        {
            this.tabFeatureSymbolBase.SetSymbolFromStyleString(pszStyleString);
        }

        public virtual void DumpSymbolDef(Stream fpOut)
        {
            this.tabFeatureSymbolBase.DumpSymbolDef(fpOut);
        }
    }
}

/*
 * Converts line features between the OGR geometry model, binary .MAP records and MIF text.
 * ValidateMapInfoType must run before a .MAP write: it picks the record type from the part and
 * vertex counts, and WriteGeometryToMAPFile expects the object header to carry that same type. In
 * .MAP, a LINE lives entirely in a TABMAPObjLine header, while polylines split into a
 * TABMAPObjPLine header plus section headers and vertices in coordinate blocks. The label point is
 * cached on the feature, whether read from the file, given by a CENTER clause or computed on first
 * use, and is written back as the header's label.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A line feature: a 2-point LINE, a PLINE, or a MULTIPLINE of several parts, with a pen, the
    /// smooth flag and a label point. The geometry is an OGRLineString, or an OGRMultiLineString
    /// when there is more than one part.
    /// </summary>
    internal class TABPolyline : TABPenFeature
    {
        /// <summary>
        /// Comes from the top bit of the .MAP data size or from a SMOOTH clause in MIF, and is
        /// written back in both formats.
        /// </summary>
        private bool m_bSmooth;
        /// <summary>
        /// Once true, GetCenter returns the stored point without looking at the geometry, so a
        /// later change of geometry does not move the label.
        /// </summary>
        private bool m_bCenterIsSet;
        private double m_dCenterX;
        private double m_dCenterY;

        public TABPolyline(OGRFeatureDefn poDefnIn)
            : base(poDefnIn)
        {
            m_bCenterIsSet = false;
            m_bSmooth = false;
        }

        public override TABFeatureClass GetFeatureClass()
        {
            return TABFeatureClass.TABFCPolyline;
        }

        /// <summary>
        /// Uses the given definition, or the current one when null, and copies the line-specific
        /// state after the base fields.
        /// </summary>
        public override TABFeature CloneTABFeature(OGRFeatureDefn poNewDefn)
        {
            TABPolyline poNew = new TABPolyline(poNewDefn != null ? poNewDefn : GetDefnRef());

            CopyTABFeatureBase(poNew);

            poNew.CsDefaultPen = GetPenDefRef();
            poNew.m_bSmooth = m_bSmooth;
            poNew.m_bCenterIsSet = m_bCenterIsSet;
            poNew.m_dCenterX = m_dCenterX;
            poNew.m_dCenterY = m_dCenterY;

            return poNew;
        }

        /// <summary>
        /// The number of parts: 1 for a line string, the member count of a multi-line, 0 without
        /// geometry.
        /// </summary>
        public int GetNumParts()
        {
            // wkbFlatten drops the 2.5D flag, so line strings with Z are counted the same as 2D
            // ones.
            OGRGeometry poGeom = GetGeometryRef();
            if (poGeom != null && wkbFlatten((int)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbLineString)
                return 1;
            if (poGeom != null && wkbFlatten((int)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbMultiLineString)
                return ((OGRMultiLineString)poGeom).getNumGeometries();
            return 0;
        }

        /// <summary>
        /// Part nPartIndex as a line string, or null when there is no such part.
        /// </summary>
        public OGRLineString GetPartRef(int nPartIndex)
        {
            OGRGeometry poGeom = GetGeometryRef();
            // A plain line string has only part 0; any other index falls through to null.
            if (poGeom != null && wkbFlatten((int)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbLineString && nPartIndex == 0)
                return (OGRLineString)poGeom;

            if (poGeom != null && wkbFlatten((int)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbMultiLineString)
            {
                OGRMultiLineString poMultiLine = (OGRMultiLineString)poGeom;
                // An out-of-range index returns null instead of throwing.
                if (nPartIndex >= 0 && nPartIndex < poMultiLine.getNumGeometries())
                    return (OGRLineString)poMultiLine.getGeometryRef(nPartIndex);
            }
            return null;
        }

        /// <summary>
        /// The label point: set explicitly, or the middle vertex of the first part (the midpoint
        /// of the two middle vertices when the count is even).
        /// </summary>
        public int GetCenter(ref double dX, ref double dY)
        {
            if (!m_bCenterIsSet)
            {
                // Only the first part is used, even for a multi-line.
                OGRLineString poLine = GetPartRef(0);
                if (poLine != null && poLine.getNumPoints() > 0)
                {
                    // Integer division picks the middle vertex. With 5 vertices i is 2, so the
                    // third vertex is used; with 4 vertices i is also 2, and the label is the
                    // average of vertices 1 and 2.
                    int i = poLine.getNumPoints() / 2;
                    if (poLine.getNumPoints() % 2 == 0)
                    {
                        m_dCenterX = (poLine.getX(i - 1) + poLine.getX(i)) / 2.0;
                        m_dCenterY = (poLine.getY(i - 1) + poLine.getY(i)) / 2.0;
                    }
                    else
                    {
                        m_dCenterX = poLine.getX(i);
                        m_dCenterY = poLine.getY(i);
                    }
                    // Computed once and cached for every later call.
                    m_bCenterIsSet = true;
                }
            }

            // With no geometry or an empty first part, no label is set: the method returns -1 and
            // leaves dX and dY as the caller passed them.
            if (!m_bCenterIsSet)
                return -1;

            dX = m_dCenterX;
            dY = m_dCenterY;
            return 0;
        }

        /// <summary>
        /// Overrides any computed label and prevents later recomputation.
        /// </summary>
        public void SetCenter(double dX, double dY)
        {
            m_dCenterX = dX;
            m_dCenterY = dY;
            m_bCenterIsSet = true;
        }

        /// <summary>
        /// A single 2-point line is a LINE; other line strings are PLINEs; a multi-line is a
        /// MULTIPLINE. Past 32767 vertices the V450 form is needed, past the V450 limits the V800
        /// form. Coordinates are compressed when the feature is small enough (LINE never is).
        /// </summary>
        public override int ValidateMapInfoType(TABMAPFile poMapFile)
        {
            OGRGeometry poGeom = GetGeometryRef();
            if (poGeom != null && wkbFlatten((int)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbLineString)
            {
                OGRLineString poLine = (OGRLineString)poGeom;
                // The V800 test comes first, so it takes precedence over the vertex-count tests
                // for V450, PLINE and LINE.
                if (TAB_REGION_PLINE_REQUIRES_V800(1, poLine.getNumPoints()))
                    m_nMapInfoType = TAB_GEOM_V800_MULTIPLINE;
                else if (poLine.getNumPoints() > TAB_REGION_PLINE_300_MAX_VERTICES)
                    m_nMapInfoType = TAB_GEOM_V450_MULTIPLINE;
                else if (poLine.getNumPoints() > 2)
                    m_nMapInfoType = TAB_GEOM_PLINE;
                else if (poLine.getNumPoints() == 2)
                    m_nMapInfoType = TAB_GEOM_LINE;
                else
                {
                    CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed,
                             "TABPolyline: Geometry must contain at least 2 points.");
                    // TAB_GEOM_NONE marks the feature as having no writable geometry.
                    m_nMapInfoType = TAB_GEOM_NONE;
                }
            }
            else if (poGeom != null && wkbFlatten((int)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbMultiLineString)
            {
                OGRMultiLineString poMultiLine = (OGRMultiLineString)poGeom;
                int numLines = poMultiLine.getNumGeometries();
                int numPointsTotal = 0;

                // MULTIPLINE is the default; it is raised to a later version after the loop when
                // the totals require it.
                m_nMapInfoType = TAB_GEOM_MULTIPLINE;
                for (int iLine = 0; iLine < numLines; iLine++)
                {
                    OGRGeometry poPart = poMultiLine.getGeometryRef(iLine);
                    // Every member must be a line string; a single bad member makes the whole
                    // feature NONE and ends the loop.
                    if (poPart == null || wkbFlatten((int)poPart.getGeometryType()) != OGRwkbGeometryType.wkbLineString)
                    {
                        CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed,
                                 "TABPolyline: Object contains an invalid Geometry!");
                        m_nMapInfoType = TAB_GEOM_NONE;
                        break;
                    }
                    // Vertices are summed over all parts because the version limits below apply to
                    // the total.
                    numPointsTotal += ((OGRLineString)poPart).getNumPoints();
                }

                if (m_nMapInfoType != TAB_GEOM_NONE)
                {
                    // The V800 test uses both the part count and the vertex total, while the V450
                    // test uses the total alone.
                    if (TAB_REGION_PLINE_REQUIRES_V800(numLines, numPointsTotal))
                        m_nMapInfoType = TAB_GEOM_V800_MULTIPLINE;
                    else if (numPointsTotal > TAB_REGION_PLINE_300_MAX_VERTICES)
                        m_nMapInfoType = TAB_GEOM_V450_MULTIPLINE;
                }
            }
            else
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed,
                         "TABPolyline: Missing or Invalid Geometry!");
                m_nMapInfoType = TAB_GEOM_NONE;
            }

            // Every type except LINE, including NONE, goes through ValidateCoordType; a LINE only
            // has its MBR updated.
            if (m_nMapInfoType != TAB_GEOM_LINE)
                ValidateCoordType(poMapFile);
            else
                UpdateMBR(poMapFile);

            return m_nMapInfoType;
        }

        public override int ReadGeometryFromMAPFile(TABMAPFile poMapFile, TABMAPObjHdr poObjHdr, bool bCoordBlockDataOnly, ref TABMAPCoordBlock ppoCoordBlock)
        {
            double dX = 0, dY = 0, dXMin = 0, dYMin = 0, dXMax = 0, dYMax = 0;
            OGRGeometry poGeometry = null;
            TABMAPCoordBlock poCoordBlock = null;

            // The type is taken from the header, so the compressed and version variants survive a
            // read and rewrite.
            m_nMapInfoType = poObjHdr.m_nType;

            if (m_nMapInfoType == TAB_GEOM_LINE || m_nMapInfoType == TAB_GEOM_LINE_C)
            {
                // The header object must be the class that matches its type code, or this cast
                // throws InvalidCastException.
                TABMAPObjLine poLineHdr = (TABMAPObjLine)poObjHdr;
                m_bSmooth = false;

                OGRLineString poLine = new OGRLineString();
                poLine.setNumPoints(2);
                // The endpoints are converted into the variables later passed to SetMBR, so for a
                // LINE the two endpoints, in file order, also serve as the MBR.
                poMapFile.Int2Coordsys(poLineHdr.m_nX1, poLineHdr.m_nY1, ref dXMin, ref dYMin);
                poLine.setPoint(0, dXMin, dYMin);
                poMapFile.Int2Coordsys(poLineHdr.m_nX2, poLineHdr.m_nY2, ref dXMax, ref dYMax);
                poLine.setPoint(1, dXMax, dYMax);
                poGeometry = poLine;

                // When only coordinate data is wanted, the pen is not looked up in the drawing
                // tools.
                if (!bCoordBlockDataOnly)
                {
                    M_nPenDefIndex = poLineHdr.m_nPenId;
                    poMapFile.ReadPenDef(M_nPenDefIndex, CsDefaultPen);
                }
            }
            else if (m_nMapInfoType == TAB_GEOM_PLINE || m_nMapInfoType == TAB_GEOM_PLINE_C ||
                     m_nMapInfoType == TAB_GEOM_MULTIPLINE || m_nMapInfoType == TAB_GEOM_MULTIPLINE_C ||
                     m_nMapInfoType == TAB_GEOM_V450_MULTIPLINE || m_nMapInfoType == TAB_GEOM_V450_MULTIPLINE_C ||
                     m_nMapInfoType == TAB_GEOM_V800_MULTIPLINE || m_nMapInfoType == TAB_GEOM_V800_MULTIPLINE_C)
            {
                TABMAPObjPLine poPLineHdr = (TABMAPObjPLine)poObjHdr;
                bool bComprCoord = poObjHdr.IsCompressedType();
                int nCoordBlockPtr = poPLineHdr.m_nCoordBlockPtr;
                // A simple PLINE has no section headers, so its vertices start right at the
                // coordinate pointer.
                bool bSinglePline = m_nMapInfoType == TAB_GEOM_PLINE || m_nMapInfoType == TAB_GEOM_PLINE_C;

                m_bSmooth = poPLineHdr.m_bSmooth;

                // Setting the label from the header here means GetCenter will not recompute it.
                poMapFile.Int2Coordsys(poPLineHdr.m_nLabelX, poPLineHdr.m_nLabelY, ref dX, ref dY);
                SetCenter(dX, dY);

                // The origin is kept on the feature and passed to the coordinate block, which
                // decodes compressed vertex offsets relative to it.
                m_nComprOrgX = poPLineHdr.m_nComprOrgX;
                m_nComprOrgY = poPLineHdr.m_nComprOrgY;

                poMapFile.Int2Coordsys(poPLineHdr.m_nMinX, poPLineHdr.m_nMinY, ref dXMin, ref dYMin);
                poMapFile.Int2Coordsys(poPLineHdr.m_nMaxX, poPLineHdr.m_nMaxY, ref dXMax, ref dYMax);

                if (!bCoordBlockDataOnly)
                {
                    M_nPenDefIndex = poPLineHdr.m_nPenId;
                    poMapFile.ReadPenDef(M_nPenDefIndex, CsDefaultPen);
                }

                // A block supplied by the caller is read from its current position; otherwise the
                // block at the record's pointer is fetched.
                poCoordBlock = ppoCoordBlock != null ? ppoCoordBlock : poMapFile.GetCoordBlock(nCoordBlockPtr);
                if (poCoordBlock == null)
                {
                    CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                             "Can't access coordinate block at offset {0}", nCoordBlockPtr);
                    return -1;
                }
                poCoordBlock.SetComprCoordOrigin(m_nComprOrgX, m_nComprOrgY);

                if (bSinglePline)
                {
                    // The vertex count comes from the byte size: 4 bytes per compressed vertex
                    // (two 16 bit offsets) and 8 otherwise. For example, 64 bytes give 16
                    // compressed or 8 uncompressed vertices.
                    int numPoints = poPLineHdr.m_nCoordDataSize / (bComprCoord ? 4 : 8);
                    int[] panXY = new int[numPoints * 2];
                    if (poCoordBlock.ReadIntCoords(bComprCoord, numPoints, panXY) != 0)
                    {
                        CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                                 "Failed reading coordinate data at offset {0}", nCoordBlockPtr);
                        return -1;
                    }
                    poGeometry = BuildLine(poMapFile, panXY, 0, numPoints);
                }
                else
                {
                    int numLineSections = poPLineHdr.m_numLineSections;
                    int numPointsTotal = 0;
                    TABMAPCoordSecHdr[] pasSecHdrs = new TABMAPCoordSecHdr[numLineSections];

                    // The section headers come first and give each part's vertex count and offset,
                    // together with the total.
                    if (poCoordBlock.ReadCoordSecHdrs(bComprCoord, TAB_GEOM_GET_VERSION(m_nMapInfoType), numLineSections,
                                                      pasSecHdrs, ref numPointsTotal) != 0)
                    {
                        CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                                 "Failed reading coordinate data at offset {0}", nCoordBlockPtr);
                        return -1;
                    }

                    // All parts' vertices are read in one pass into a single flat array of x, y
                    // pairs.
                    int[] panXY = new int[numPointsTotal * 2];
                    if (poCoordBlock.ReadIntCoords(bComprCoord, numPointsTotal, panXY) != 0)
                    {
                        CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                                 "Failed reading coordinate data at offset {0}", nCoordBlockPtr);
                        return -1;
                    }

                    // A single section yields a plain line string, so a multi type with one part
                    // reads back as an OGRLineString.
                    OGRMultiLineString poMultiLine = numLineSections > 1 ? new OGRMultiLineString() : null;
                    for (int iSection = 0; iSection < numLineSections; iSection++)
                    {
                        // nVertexOffset counts vertices, not bytes, into panXY.
                        OGRLineString poLine = BuildLine(poMapFile, panXY, pasSecHdrs[iSection].nVertexOffset,
                                                         pasSecHdrs[iSection].numVertices);
                        if (poMultiLine != null)
                            poMultiLine.addGeometryDirectly(poLine);
                        else
                            poGeometry = poLine;
                    }
                    // With zero sections no line is built, and a null geometry is set below.
                    if (poMultiLine != null)
                        poGeometry = poMultiLine;
                }
            }
            else
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed,
                         "ReadGeometryFromMAPFile(): unsupported geometry type {0} (0x{0:x2})", m_nMapInfoType);
                return -1;
            }

            SetGeometryDirectly(poGeometry);
            SetMBR(dXMin, dYMin, dXMax, dYMax);
            // The integer MBR is kept exactly as stored in the header.
            SetIntMBR(poObjHdr.m_nMinX, poObjHdr.m_nMinY, poObjHdr.m_nMaxX, poObjHdr.m_nMaxY);

            // The block is handed back so the caller can go on reading from where this feature
            // ended.
            if (ppoCoordBlock != null)
                ppoCoordBlock = poCoordBlock;

            return 0;
        }

        /// <summary>
        /// Each vertex is a pair in panXY at j = (nVertexOffset + i) * 2. For example, offset 3 and
        /// i = 0 read panXY[6] and panXY[7].
        /// </summary>
        private static OGRLineString BuildLine(TABMAPFile poMapFile, int[] panXY, int nVertexOffset, int numVertices)
        {
            OGRLineString poLine = new OGRLineString();
            poLine.setNumPoints(numVertices);
            double dX = 0, dY = 0;
            for (int i = 0; i < numVertices; i++)
            {
                int j = (nVertexOffset + i) * 2;
                poMapFile.Int2Coordsys(panXY[j], panXY[j + 1], ref dX, ref dY);
                poLine.setPoint(i, dX, dY);
            }
            return poLine;
        }

        public override int WriteGeometryToMAPFile(TABMAPFile poMapFile, TABMAPObjHdr poObjHdr, bool bCoordBlockDataOnly, ref TABMAPCoordBlock ppoCoordBlock)
        {
            int nX = 0, nY = 0;
            OGRGeometry poGeom = GetGeometryRef();

            // A type mismatch only raises an assertion; the write still goes ahead.
            if (m_nMapInfoType != poObjHdr.m_nType)
            {
                CPLErrorClass._CPLAssert("m_nMapInfoType == poObjHdr.m_nType", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
            }

            // The LINE path is taken only for exactly two points; a LINE type with any other
            // geometry is excluded from the next branch too and reaches the error.
            if ((m_nMapInfoType == TAB_GEOM_LINE || m_nMapInfoType == TAB_GEOM_LINE_C) &&
                poGeom != null && wkbFlatten((int)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbLineString &&
                ((OGRLineString)poGeom).getNumPoints() == 2)
            {
                TABMAPObjLine poLineHdr = (TABMAPObjLine)poObjHdr;
                OGRLineString poLine = (OGRLineString)poGeom;

                poMapFile.Coordsys2Int(poLine.getX(0), poLine.getY(0), ref poLineHdr.m_nX1, ref poLineHdr.m_nY1);
                poMapFile.Coordsys2Int(poLine.getX(1), poLine.getY(1), ref poLineHdr.m_nX2, ref poLineHdr.m_nY2);
                // The header MBR is set from the two endpoints in the order given.
                poLineHdr.SetMBR(poLineHdr.m_nX1, poLineHdr.m_nY1, poLineHdr.m_nX2, poLineHdr.m_nY2);

                if (!bCoordBlockDataOnly)
                {
                    // WritePenDef returns the pen's index in the drawing tools, which the header
                    // stores as one byte.
                    M_nPenDefIndex = poMapFile.WritePenDef(CsDefaultPen);
                    poLineHdr.m_nPenId = (byte)M_nPenDefIndex;
                }
            }
            else if (poGeom != null &&
                     (wkbFlatten((int)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbLineString ||
                      wkbFlatten((int)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbMultiLineString) &&
                     m_nMapInfoType != TAB_GEOM_LINE && m_nMapInfoType != TAB_GEOM_LINE_C && m_nMapInfoType != TAB_GEOM_NONE)
            {
                bool bCompressed = poObjHdr.IsCompressedType();
                bool bSinglePline = m_nMapInfoType == TAB_GEOM_PLINE || m_nMapInfoType == TAB_GEOM_PLINE_C;
                // A single line string given a V450 or V800 multi type because of its vertex count
                // has GetNumParts of 1, so it is written with one section header.
                int numLines = bSinglePline ? 1 : GetNumParts();
                int nStatus;

                TABMAPCoordBlock poCoordBlock = ppoCoordBlock != null ? ppoCoordBlock : poMapFile.GetCurCoordBlock();
                // StartNewFeature is called before the address is taken, so the pointer and data
                // size describe this feature alone.
                poCoordBlock.StartNewFeature();
                int nCoordBlockPtr = poCoordBlock.GetCurAddress();
                // The origin must be set before any vertex is written so the compressed offsets
                // are relative to it.
                poCoordBlock.SetComprCoordOrigin(m_nComprOrgX, m_nComprOrgY);

                if (!bSinglePline)
                {
                    // Section offsets count the headers and vertices as if uncompressed.
                    int nVersion = TAB_GEOM_GET_VERSION(m_nMapInfoType);
                    // Two parts of 3 and 4 vertices in version 300 give 48 header bytes, so part
                    // 0's data is at 48 and part 1's at 48 + 3 * 8 = 72. Version 450 and later use
                    // 28 byte headers, giving 56.
                    int nTotalHdrSizeUncompressed = (nVersion >= 450 ? 28 : 24) * numLines;
                    TABMAPCoordSecHdr[] pasSecHdrs = new TABMAPCoordSecHdr[numLines];
                    int numPointsTotal = 0;

                    for (int iLine = 0; iLine < numLines; iLine++)
                    {
                        OGRLineString poLine = GetPartRef(iLine);
                        OGREnvelope sEnvelope = new OGREnvelope();
                        poLine.getEnvelope(sEnvelope);

                        // Line sections never have holes.
                        pasSecHdrs[iLine].numVertices = poLine.getNumPoints();
                        pasSecHdrs[iLine].numHoles = 0;
                        // Each section's bounds come from its part's envelope, converted to
                        // integer coordinates.
                        poMapFile.Coordsys2Int(sEnvelope.MinX, sEnvelope.MinY, ref pasSecHdrs[iLine].nXMin, ref pasSecHdrs[iLine].nYMin);
                        poMapFile.Coordsys2Int(sEnvelope.MaxX, sEnvelope.MaxY, ref pasSecHdrs[iLine].nXMax, ref pasSecHdrs[iLine].nYMax);
                        pasSecHdrs[iLine].nDataOffset = nTotalHdrSizeUncompressed + numPointsTotal * 4 * 2;
                        // The vertex offset counts vertices, while nDataOffset above counts bytes.
                        pasSecHdrs[iLine].nVertexOffset = numPointsTotal;
                        numPointsTotal += poLine.getNumPoints();
                    }

                    // Headers are written before any vertex, the same order in which
                    // ReadGeometryFromMAPFile reads them.
                    nStatus = poCoordBlock.WriteCoordSecHdrs(nVersion, numLines, pasSecHdrs, bCompressed);
                    if (nStatus != 0)
                        return nStatus;
                }

                // Vertices are written part by part, in the same order as their headers.
                for (int iLine = 0; iLine < numLines; iLine++)
                {
                    OGRLineString poLine = GetPartRef(iLine);
                    for (int i = 0; i < poLine.getNumPoints(); i++)
                    {
                        poMapFile.Coordsys2Int(poLine.getX(i), poLine.getY(i), ref nX, ref nY);
                        if ((nStatus = poCoordBlock.WriteIntCoord(nX, nY, bCompressed)) != 0)
                            return nStatus;
                    }
                }

                TABMAPObjPLine poPLineHdr = (TABMAPObjPLine)poObjHdr;
                poPLineHdr.m_nCoordBlockPtr = nCoordBlockPtr;
                // The size covers everything written since StartNewFeature, section headers
                // included.
                poPLineHdr.m_nCoordDataSize = poCoordBlock.GetFeatureDataSize();
                poPLineHdr.m_numLineSections = numLines;
                poPLineHdr.m_bSmooth = m_bSmooth;
                // Uses the feature's stored integer MBR; nothing is recomputed here.
                poPLineHdr.SetMBR(m_nXMin, m_nYMin, m_nXMax, m_nYMax);

                double dX = 0, dY = 0;
                // The label is written only when GetCenter finds one; otherwise the header's label
                // fields keep their earlier values.
                if (GetCenter(ref dX, ref dY) != -1)
                    poMapFile.Coordsys2Int(dX, dY, ref poPLineHdr.m_nLabelX, ref poPLineHdr.m_nLabelY);

                poPLineHdr.m_nComprOrgX = m_nComprOrgX;
                poPLineHdr.m_nComprOrgY = m_nComprOrgY;

                if (!bCoordBlockDataOnly)
                {
                    M_nPenDefIndex = poMapFile.WritePenDef(CsDefaultPen);
                    poPLineHdr.m_nPenId = (byte)M_nPenDefIndex;
                }

                if (ppoCoordBlock != null)
                    ppoCoordBlock = poCoordBlock;
            }
            else
            {
                // Reached with no geometry, a non-line geometry, a NONE type, or a LINE type whose
                // geometry does not have exactly two points.
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed,
                         "TABPolyline: Object contains an invalid Geometry!");
                return -1;
            }

            // Any failure left in the CPL error state during the write makes the result -1.
            if (CPLErrorClass.CPLGetLastErrorType() == CPLErrEnum.CE_Failure)
                return -1;

            return 0;
        }

        /// <summary>
        /// Reads "LINE x1 y1 x2 y2" or "PLINE [MULTIPLE n] [count]" followed by the vertex lines,
        /// then the PEN and SMOOTH clauses.
        /// </summary>
        public override int ReadGeometryFromMIFFile(MIDDATAFile fp)
        {
            // Tokenizes the line that started this feature, keeping quoted strings as single
            // tokens.
            List<string> papszToken = CPLString.CSLTokenizeString2(fp.GetLastLine(), " \t", (int)CSLT.CSLT_HONOURSTRINGS);
            if (papszToken.Count == 0)
                return -1;

            OGRGeometry poGeometry = null;
            string pszKeyword = papszToken[0].ToUpperInvariant();
            m_bSmooth = false;

            // The keyword is matched as a prefix; "PLINE" does not start with "LINE", so the two
            // branches cannot both match.
            if (pszKeyword.StartsWith("LINE", StringComparison.Ordinal))
            {
                // The keyword must be followed by exactly four numbers.
                if (papszToken.Count != 5)
                    return -1;

                OGRLineString poLine = new OGRLineString();
                poLine.setNumPoints(2);
                // Each coordinate passes through GetXTrans or GetYTrans before it is stored.
                poLine.setPoint(0, fp.GetXTrans(ParseDouble(papszToken[1])), fp.GetYTrans(ParseDouble(papszToken[2])));
                poLine.setPoint(1, fp.GetXTrans(ParseDouble(papszToken[3])), fp.GetYTrans(ParseDouble(papszToken[4])));
                poGeometry = poLine;
            }
            else if (pszKeyword.StartsWith("PLINE", StringComparison.Ordinal))
            {
                int numLineSections = 1;
                // -1 means the vertex count is not yet known and must be read from the next line.
                int numPoints = -1;

                // Three forms are accepted: "PLINE" alone with the count on the next line; "PLINE
                // n"; and "PLINE MULTIPLE k", where each section has its own count line. For
                // example, "PLINE MULTIPLE 2" is followed by "3", three vertex lines, "4" and four
                // vertex lines.
                if (papszToken.Count >= 2 && string.Compare(papszToken[1], "MULTIPLE", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    if (papszToken.Count < 3)
                        return -1;
                    numLineSections = int.Parse(papszToken[2], CultureInfo.InvariantCulture);
                }
                else if (papszToken.Count == 2)
                {
                    numPoints = int.Parse(papszToken[1], CultureInfo.InvariantCulture);
                }

                OGRMultiLineString poMultiLine = numLineSections > 1 ? new OGRMultiLineString() : null;
                for (int iSection = 0; iSection < numLineSections; iSection++)
                {
                    // A count line is read for every section except a first one whose count was on
                    // the keyword line.
                    if (numPoints < 0 || iSection > 0)
                    {
                        string pszLine = fp.GetLine();
                        if (pszLine == null)
                            return -1;
                        // int.Parse throws FormatException if the count line is not an integer.
                        numPoints = int.Parse(pszLine.Trim(), CultureInfo.InvariantCulture);
                    }

                    // A null result, from end of file or a malformed vertex line, fails the whole
                    // read.
                    OGRLineString poLine = ReadMIFVertices(fp, numPoints);
                    if (poLine == null)
                        return -1;

                    if (poMultiLine != null)
                        poMultiLine.addGeometryDirectly(poLine);
                    else
                        poGeometry = poLine;
                }
                if (poMultiLine != null)
                    poGeometry = poMultiLine;
            }
            else
            {
                return -1;
            }

            SetGeometryDirectly(poGeometry);

            // The MBR is taken from the envelope of the transformed coordinates.
            OGREnvelope sEnvelope = new OGREnvelope();
            poGeometry.getEnvelope(sEnvelope);
            SetMBR(sEnvelope.MinX, sEnvelope.MinY, sEnvelope.MaxX, sEnvelope.MaxY);

            // The clauses come after the geometry and may set the pen, the smooth flag and the
            // label point.
            ReadMIFClauses(fp);
            return 0;
        }

        private static OGRLineString ReadMIFVertices(MIDDATAFile fp, int numPoints)
        {
            OGRLineString poLine = new OGRLineString();
            poLine.setNumPoints(numPoints);
            for (int i = 0; i < numPoints; i++)
            {
                string pszLine = fp.GetLine();
                if (pszLine == null)
                    return null;

                // Spaces, commas and tabs all separate tokens, so "1.5,2" and "1.5 2" parse the
                // same way.
                List<string> papszToken = CPLString.CSLTokenizeStringComplex(pszLine, " ,\t", true, false);
                // Each vertex line must hold exactly two values.
                if (papszToken.Count != 2)
                    return null;

                poLine.setPoint(i, fp.GetXTrans(ParseDouble(papszToken[0])), fp.GetYTrans(ParseDouble(papszToken[1])));
            }
            return poLine;
        }

        protected override void ReadMIFClause(List<string> papszToken, MIDDATAFile fp)
        {
            if (GlobalFunction.EQUALN(papszToken[0].ToUpperInvariant(), "SMOOTH", 6))
            {
                m_bSmooth = true;
            }
            else if (GlobalFunction.EQUALN(papszToken[0].ToUpperInvariant(), "CENTER", 6) && papszToken.Count == 3)
            {
                // CENTER needs both x and y; with any other token count it is ignored.
                SetCenter(fp.GetXTrans(ParseDouble(papszToken[1])), fp.GetYTrans(ParseDouble(papszToken[2])));
            }
        }

        internal static double ParseDouble(string pszValue)
        {
            // The invariant culture makes "." the decimal separator whatever the locale; other
            // text throws FormatException.
            return double.Parse(pszValue, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public override int WriteGeometryToMIFFile(MIDDATAFile fp)
        {
            OGRGeometry poGeom = GetGeometryRef();
            if (poGeom != null && wkbFlatten((int)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbLineString)
            {
                OGRLineString poLine = (OGRLineString)poGeom;
                int numPoints = poLine.getNumPoints();
                // A 2-point line string is written as Line so it reads back as a LINE; any other
                // line string is written as Pline with its count on the keyword line.
                if (numPoints == 2)
                {
                    fp.WriteLine("Line %.15g %.15g %.15g %.15g\n", poLine.getX(0), poLine.getY(0), poLine.getX(1), poLine.getY(1));
                }
                else
                {
                    fp.WriteLine("Pline %d\n", numPoints);
                    for (int i = 0; i < numPoints; i++)
                        fp.WriteLine("%.15g %.15g\n", poLine.getX(i), poLine.getY(i));
                }
            }
            else if (poGeom != null && wkbFlatten((int)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbMultiLineString)
            {
                OGRMultiLineString poMultiLine = (OGRMultiLineString)poGeom;
                int numLines = poMultiLine.getNumGeometries();
                fp.WriteLine("PLINE MULTIPLE %d\n", numLines);
                for (int iLine = 0; iLine < numLines; iLine++)
                {
                    OGRLineString poLine = (OGRLineString)poMultiLine.getGeometryRef(iLine);
                    int numPoints = poLine.getNumPoints();
                    // Each section's count goes on its own line, the form ReadGeometryFromMIFFile
                    // expects after MULTIPLE.
                    fp.WriteLine("  %d\n", numPoints);
                    for (int i = 0; i < numPoints; i++)
                        fp.WriteLine("%.15g %.15g\n", poLine.getX(i), poLine.getY(i));
                }
            }
            else
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed,
                         "TABPolyline: Missing or Invalid Geometry!");
                return -1;
            }

            // The Pen clause is written only when the pattern is nonzero, so a pen with pattern 0
            // leaves no Pen line.
            if (GetPenPattern() != 0)
                fp.WriteLine("    Pen (%d,%d,%d)\n", GetPenWidthMIF(), GetPenPattern(), GetPenColor());
            if (m_bSmooth)
                fp.WriteLine("    Smooth\n");

            return 0;
        }

        public override string GetStyleString()
        {
            // Built once from the pen and cached, so later pen changes do not alter the returned
            // string.
            if (m_pszStyleString == null)
                m_pszStyleString = GetPenStyleString();
            return m_pszStyleString;
        }

        public override void DumpMIF(Stream fsOut)
        {
            // Writes to the given stream, or to standard output when none is given; the writer is
            // only flushed, not disposed, so the stream stays open.
            StreamWriter fp = new StreamWriter(fsOut ?? Console.OpenStandardOutput());
            // Every part is dumped as its own PLINE, even for a multi-line.
            for (int iPart = 0; iPart < GetNumParts(); iPart++)
            {
                OGRLineString poLine = GetPartRef(iPart);
                fp.Write("PLINE {0}\n", poLine.getNumPoints());
                for (int i = 0; i < poLine.getNumPoints(); i++)
                    fp.Write("  {0,15} {1,15}\n", poLine.getX(i), poLine.getY(i));
            }
            if (m_bSmooth)
                fp.Write("    Smooth\n");
            fp.Flush();
        }
    }
}

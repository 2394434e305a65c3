using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace DalreNia.CalteTo.Core
{
    internal class TABRegion : TABFeature, ITABFeaturePen, ITABFeatureBrush
    {
        private bool m_bSmooth;
        private bool m_bCenterIsSet;
        private double m_dCenterX;
        private double m_dCenterY;

        private TABFeaturePenBase m_featurePen = null;
        private TABFeatureBrushBase m_featureBrush = null;

        /**********************************************************************
         *                     int ComputeNumRings()
         *
         * Count the actual rings that we're going to write out to the file
         * for as many polygons the geometry contains (only supports Polygons
         * and MultiPolygons).
         * This may not match the number of rings in the geometry, because
         * MapInfo needs V450 object to hold more than 31K coordinates and the
         * sections need to be in order (i.e. holes must come right after their
         * polygon exterior ring).
         *
         * ppasSecHdrs may be NULL if only the number of rings is needed.
         *
         * Returns the number of rings counted, 0 if empty or invalid geometry.
         **********************************************************************/
        private int ComputeNumRings(ref TABMAPCoordSecHdr[] ppasSecHdrs, TABMAPFile poMAPFile, bool bFlag)
        {
            OGRGeometry     poGeom = null;
            int numRingsTotal = 0;
            int iLastSect = 0;

            if (ppasSecHdrs != null) 
            {
                ppasSecHdrs = null;
            }
		
            poGeom = GetGeometryRef();
            if (poGeom != null && 
                (GlobalFunction.wkbFlatten((int)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbPolygon || 
                GlobalFunction.wkbFlatten((int)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbMultiPolygon))
            {
                OGRPolygon      poPolygon = null;
                OGRMultiPolygon poMultiPolygon = null;
                
                if (GlobalFunction.wkbFlatten((int)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbMultiPolygon)
                {
                    poMultiPolygon = poGeom as OGRMultiPolygon;
                    for(int iPart = 0;iPart < poMultiPolygon.getNumGeometries(); iPart++)
                    {
                        poPolygon = (OGRPolygon)poMultiPolygon.getGeometryRef(iPart);
                        if( poPolygon == null )
                            continue;

                        numRingsTotal += poPolygon.getNumInteriorRings() + 1;

                        /*-------------------------------------------------
                         * If pasSecHdrs was not NULL then we have to write out
                         * the section headers.
                         *------------------------------------------------*/
                        if (bFlag)
                        {
						
                            if (AppendSecHdrs(poPolygon, ref ppasSecHdrs, poMAPFile, ref iLastSect) != 0)
                            {
                                return 0;
                            }
                        }
                    }
                }
                else
                {
                    // Handle regular Polygons
                    poPolygon = poGeom as OGRPolygon;
                    numRingsTotal = poPolygon.getNumInteriorRings()+1;

                    /*-------------------------------------------------
                     * If pasSecHdrs was not NULL then we have to write out
                     * the section headers.
                     *------------------------------------------------*/
                    if (bFlag)
                    {
                        if (AppendSecHdrs(poPolygon, ref ppasSecHdrs, poMAPFile, ref iLastSect) != 0)
                            return 0;
                    }
                }
            }

            /*-------------------------------------------------
             * If pasSecHdrs was not NULL, then it must now be filled with
             * the right number of TABMAPCoordSecHdrs each describing as many
             * vertices as there are in the corresponding TABRegion ring.
             *
             * We still have to update the nDataOffset and 
             * nVertexOffset now.
             *------------------------------------------------*/
            int hdrsize;
            
            if (m_nMapInfoType == 47 ||
                m_nMapInfoType == 46 ||
                m_nMapInfoType == 62 ||
                m_nMapInfoType == 61)
                hdrsize = 28;
            else
                hdrsize = 24;
            hdrsize = hdrsize * numRingsTotal;
		
            if (bFlag)
            {
                int nRingVertexOffset = 0;
			
                if (iLastSect != numRingsTotal)
                {
                    CPLErrorClass._CPLAssert("iLastSect == numRingsTotal", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
                }
                for (int iPlineSect = 0; iPlineSect < numRingsTotal; iPlineSect++)
                {
                    ppasSecHdrs[iPlineSect].nDataOffset = hdrsize + 
                        nRingVertexOffset * 4 * 2;
                    ppasSecHdrs[iPlineSect].nVertexOffset = nRingVertexOffset;
                
                    nRingVertexOffset += ppasSecHdrs[iPlineSect].numVertices;
                }
            }

            return numRingsTotal;
        }

        /**********************************************************************
         *                   AppendSecHdrs()
         *
         * Write TABMAPCoordSecHdr structures describing the SRC poRegion polygon
         * in the provided destination array of TABMAPCoordSecHdr.
         *
         * The pasSecHdrs array may be NULL on initial call and will be 
         * created by this method.
         * In any case this method may have to realloc the pasSecHdrs
         * array if it is not large enough to hold the SecHdrs.
         * 
         * iLastSect should be the next entry where to write in the array.
         *
         * This method returns 0 on success, and -1 on error.
         **********************************************************************/
        private int AppendSecHdrs(OGRPolygon poPolygon, ref TABMAPCoordSecHdr[] pasSecHdrs, 
            TABMAPFile poMapFile, ref int iLastRing)
        {
            int         numRings;
            int         iRing;
            OGREnvelope sEnvelope = null;

            numRings = poPolygon.getNumInteriorRings()+1;
        
            /* -------------------------------------------------------------
             * Create and/or realloc the pasSecHdrs array
             * Note that we allocate/reallocate using numRings + the
             * iLastRing counter to be sure that we have enough room.
             * ------------------------------------------------------------*/
            if (null != pasSecHdrs)
            {
                //Allocate the list with whatever values we previously had.
                List<TABMAPCoordSecHdr> secHdrs = new List<TABMAPCoordSecHdr>(pasSecHdrs);
                if ((iLastRing + numRings) > secHdrs.Count)
                {
                    TABMAPCoordSecHdr[] temp = new TABMAPCoordSecHdr[(iLastRing + numRings) - secHdrs.Count];
                    secHdrs.AddRange(temp);
                }
                else if ((iLastRing + numRings) < secHdrs.Count)
                {
                    secHdrs.RemoveRange(iLastRing + numRings, secHdrs.Count - (iLastRing + numRings));

                }
                pasSecHdrs = secHdrs.ToArray();
            }
            else
            {
                pasSecHdrs = new TABMAPCoordSecHdr[iLastRing + numRings]; // Should be done only once
            }

            for (iRing = 0; iRing < numRings; iRing++)
            {    
                // Loop over all rings... first one is the exterior ring
                OGRLinearRing poRing;
                sEnvelope = new OGREnvelope();

                if (iRing == 0)
                    poRing = poPolygon.getExteriorRing();
                else
                    poRing = poPolygon.getInteriorRing(iRing - 1);
                if (poRing == null)
                {
                    CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrorClass.CPLE_AssertionFailed, "Assertion Failed: Encountered NULL ring in OGRPolygon");
                    return -1;
                }

                poRing.getEnvelope(sEnvelope);

                pasSecHdrs[iLastRing].numVertices = poRing.getNumPoints();
                if (iRing == 0)
                    pasSecHdrs[iLastRing].numHoles = numRings - 1; // only for exterior ring
                else
                    pasSecHdrs[iLastRing].numHoles = 0;

                // The following are not definitive... 
                // They'll be updated later when the Coord block position
                // is known
                poMapFile.Coordsys2Int(sEnvelope.MinX, sEnvelope.MinY, ref pasSecHdrs[iLastRing].nXMin, ref pasSecHdrs[iLastRing].nYMin, false);
                poMapFile.Coordsys2Int(sEnvelope.MaxX, sEnvelope.MaxY, ref pasSecHdrs[iLastRing].nXMax, ref pasSecHdrs[iLastRing].nYMax, false);

                iLastRing++;
            }

            return 0;
        }
		#region Constructors
        /**********************************************************************
         *                   TABRegion::TABRegion()
         *
         * Constructor.
         **********************************************************************/
		public TABRegion(OGRFeatureDefn poDefnIn):base(poDefnIn)
        {
            m_featureBrush = new TABFeatureBrushBase();
            m_featurePen = new TABFeaturePenBase();

		    m_bCenterIsSet = false;
		    m_bSmooth      = false;
        }
        #endregion

		#region Class Definition
        /**********************************************************************
         *                   TABRegion::GetFeatureClass()
         *
         * Returns TABFCRegion enum.
         *
         * This method is used to identify the type of object and to obtain
         * a TABFeature class with the proper implementation of the Get/SetFieldXXX
         * methods from this class (unique for each type of features since it 
         * depends on the nature of the features).
         * 
         * Returns the TABFeatureClass enum value.
         **********************************************************************/
        public override TABFeatureClass GetFeatureClass()
        {
            return TABFeatureClass.TABFCRegion;
        }
		#endregion

		#region Feature Geometry
        /**********************************************************************
         *                   TABRegion::ValidateMapInfoType()
         *
         * Determine which type of Region object should be instantiated
         * based on the geometry.
         * REGION, V450 REGION, or V800 REGION
         **********************************************************************/
          public override int ValidateMapInfoType(TABMAPFile poMapFile)
        {
            OGRGeometry     poGeom;
            
            /*-------------------------------------------------
             * Check the OGR Geometry object: reject NULL geometries
             * and geometries of an invalid type.
             *------------------------------------------------*/
            poGeom = GetGeometryRef();
            if (poGeom != null && 
                (GlobalFunction.wkbFlatten((int)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbPolygon ||
                GlobalFunction.wkbFlatten((int)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbMultiPolygon))
            {
                // We need to compute the number of points in all rings to determine
                // the type of the output object.  If one of the rings is empty
                // then use numPoints for the entire polygon, but do not fail.
                int        numCoordTotal = 0;        // See TAB_REGION_PLINE_REQUIRES_V800
                int        numRingsTotal;
                int        iRing;
            
                numRingsTotal = GetNumRings();
                for(iRing=0; iRing<numRingsTotal; iRing++)
                {
                    OGRLinearRing selectedLinearRing = GetRingRef(iRing);
                    if (selectedLinearRing != null)
                        numCoordTotal += selectedLinearRing.getNumPoints();
                }
            
                if (GlobalFunction.TAB_REGION_PLINE_REQUIRES_V800(numRingsTotal, numCoordTotal))
                    m_nMapInfoType = (int)TABGeometryType.TAB_GEOM_V800_REGION;
                else if (numCoordTotal > 32767)
                    m_nMapInfoType = (int)TABGeometryType.TAB_GEOM_V450_REGION; // 47
                else
                    m_nMapInfoType = (int)TABGeometryType.TAB_GEOM_REGION;   // 14: 
            }
            else
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrorClass.CPLE_AssertionFailed, "TABRegion: Missing or Invalid Geometry!");
                m_nMapInfoType = (int)TABGeometryType.TAB_GEOM_NONE;
            }

            ValidateCoordType(poMapFile);
            return m_nMapInfoType;
        }

        /**********************************************************************
         *                   TABRegion::CloneTABFeature()
         *
         * Duplicate a TABFeature object.
         * 
         * Returns a newly allocated object or NULL if failed.
         *
         * This method can be used to force the object to be converted to
         * a different feature class: just pass in an OGRFeatureDefn from
         * another feature type.
         **********************************************************************/
        public override TABFeature CloneTABFeature(OGRFeatureDefn poNewDefn)
        {
            TABRegion poNew = new TABRegion((poNewDefn != null) ? poNewDefn : GetDefnRef());

            CopyTABFeatureBase(poNew);

            poNew.CsDefaultPen = GetPenDefRef();
            poNew.CsDefaultBrush = GetBrushDefRef();

            poNew.m_bSmooth = m_bSmooth;

            poNew.m_bCenterIsSet = m_bCenterIsSet;
            poNew.m_dCenterX= m_dCenterX;
            poNew.m_dCenterY= m_dCenterY;

            return poNew;
        }

		#endregion

		#region Accessors
        /**********************************************************************
         *                     TABRegion::GetNumRings()
         *
         * Count the actual rings that we're going to write out to the file
         * for as many polygons the geometry contains (only supports Polygons
         * and MultiPolygons).
         * This may not match the number of rings in the geometry, because
         * MapInfo needs V450 object to hold more than 31K coordinates and the
         * sections need to be in order (i.e. holes must come right after their
         * polygon exterior ring).
         *
         * Returns the number of rings counted, 0 if empty or invalid geometry.
         **********************************************************************/
        public int GetNumRings()
        {
            TABMAPCoordSecHdr[] ppasSecHdrs = null;
		
            return ComputeNumRings(ref ppasSecHdrs, null, false);
        }
        
        /**********************************************************************
         *                     TABRegion::GetRingRef()
         *
         * Returns a pointer to an OGRLinearRing for a single ring in the 
         * geometry, or NULL if none found.
         *
         * Note that the returned OGRLinearRing is internal to the geometry 
         * and should not be modified. The ring is associated with the geometry,
         * do not destroy one without the other...
         *
         * Typical code to loop over all rings in a region and extract the
         * coordinates:
         *
         *  TABRegion *pgeometry;
         *  int       iRing, numRings, iPoint, numPoints;
         *  OGRLinearRing *polyline;
         * 
         *  numRings = pgeometry.GetNumRings();
         *
         *  for(iRing=0; iRing<numRings; iRing++)
         *  {
         *      polyline = pgeometry.GetRingRef(iRing);
         *
         *      numPoints = polyline.getNumPoints();
         *      for(iPoint=0; iPoint<numPoints; iPoint++)
         *      {
         *         x = polyline.getX(iPoint);
         *         y = polyline.getY(iPoint);
         *      }
         *  }
         *
         **********************************************************************/
        public OGRLinearRing GetRingRef(int nRequestedRingIndex)
        {
            OGRGeometry      poGeom;
            OGRLinearRing    poTABRing = null;


            poGeom = GetGeometryRef();
            if (poGeom != null && 
                (GlobalFunction.wkbFlatten((int)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbPolygon || 
                GlobalFunction.wkbFlatten((int)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbMultiPolygon))
            {
                OGRPolygon      poPolygon = null;
                OGRMultiPolygon poMultiPolygon = null;
                int   iCurRingIndex = 0;
                int   numRingsInPoly=0;
                int   numPolygons=0;
                
                if (GlobalFunction.wkbFlatten((int)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbMultiPolygon)
                {
                    poMultiPolygon = poGeom as OGRMultiPolygon;
                    numPolygons = poMultiPolygon.getNumGeometries();
                }
                else
                {
                    // Handle regular Polygons
                    poPolygon = poGeom as OGRPolygon;
                    numPolygons = 1;
                }
			
                iCurRingIndex = 0;
                for(int iPart = 0; poTABRing == null && iPart < numPolygons; iPart++)
                {
                    if (poMultiPolygon != null)
                    {
                        poPolygon = (OGRPolygon)poMultiPolygon.getGeometryRef(iPart);
                    }
                    else
                    {
                        poPolygon = poGeom as OGRPolygon;
                    }

                    numRingsInPoly = poPolygon.getNumInteriorRings();

                    if (iCurRingIndex == nRequestedRingIndex)
                    {
                        poTABRing = poPolygon.getExteriorRing();
                    }
                    else if (nRequestedRingIndex > iCurRingIndex &&
                             nRequestedRingIndex - (iCurRingIndex+1) < numRingsInPoly)
                    {
                        poTABRing = poPolygon.getInteriorRing(nRequestedRingIndex - (iCurRingIndex+1));
                    }
						
                    iCurRingIndex += numRingsInPoly+1;
                }
            }

            return poTABRing;
        }
		#endregion

		#region Map File Access
        /**********************************************************************
         *                   TABRegion::ReadGeometryFromMAPFile()
         *
         * Fill geometry and representation (color, etc...) using the 
         * contents of the passed TABMAPObjHdr (from the .MAP) and 
         * TABMAPCoordBlock (from .MAP) objects.
         * The poMapFile is used to read additional object blocks from
         * the .MAP file (for multisegment regions).
         * Return 0 on success, -1 on error.
         *
         * This method relies on TABMAPFile::ReadObj() to setup the TABMAPObjHdr, 
         * and TABMAPCoordBlock objects appropriately before it is called: it will 
         * not work if these objects are set to a different feature.
         * 
         * If bCoordBlockDataOnly is set to TRUE then only the inline coordinate
         * data will be read, and the representation (pen, brush, etc...) will
         * be skipped.  This is used for geometry type conversions where
         * the representation won't change, only the geometry.
         *
         ***********************************************************************
         * OPTIMISATION: To minimize the number of copies of the coordinates in memory:
         * This function will put its result directly into a "passed" ObjHdr and
         * CoordBlock instead of using its own internal object and forcing us to copy
         * the data afterwards.  The ObjHdr and CoordBlock are used through the
         * BinXXX classes and we should not keep copies of these objects anywhere
         * else.
         **********************************************************************/
        public override int ReadGeometryFromMAPFile(TABMAPFile poMapFile, TABMAPObjHdr poObjHdr, 
                                                    bool bCoordBlockDataOnly, ref TABMAPCoordBlock ppoCoordBlock)
        {
        
            /*-----------------------------------------------------
             * Read Type-specific data
             *----------------------------------------------------*/

            double      dX = 0, dY = 0;
		    double      dXMin = 0, dYMin = 0, dXMax = 0, dYMax = 0;
            double      dLabelX = 0, dLabelY = 0;

            OGRGeometry     poGeom;
            OGRLinearRing   poRing;
		
            TABMAPCoordBlock poCoordBlock = null;
        
            /*-----------------------------------------------------
             * First of all, determine which type of Region it is
             *----------------------------------------------------*/
            m_nMapInfoType = poObjHdr.m_nType;

            if (m_nMapInfoType == (int)TABGeometryType.TAB_GEOM_REGION ||
                m_nMapInfoType == (int)TABGeometryType.TAB_GEOM_REGION_C ||
                m_nMapInfoType == (int)TABGeometryType.TAB_GEOM_V450_REGION ||
                m_nMapInfoType == (int)TABGeometryType.TAB_GEOM_V450_REGION_C ||
                m_nMapInfoType == (int)TABGeometryType.TAB_GEOM_V800_REGION ||
                m_nMapInfoType == (int)TABGeometryType.TAB_GEOM_V800_REGION_C)
            {
                /*-------------------------------------------------
                 * Fetch data into local vars first
                 *------------------------------------------------*/
                int     nVertexOffset = 0;
                int       numLineSections=0, iSection=0;
                OGRMultiPolygon poMulti = null;
                OGRPolygon      poPolygon = null;
                bool bCompr = false;
                int             nVersion;
                int nCoordBlockPtr;

                /* -------------------------------------------------------------
                 * Read Region rest of header... differs for V450 or Multiple Region
                 * ------------------------------------------------------------*/
                bCompr = poObjHdr.IsCompressedType();
                nVersion = GlobalFunction.TAB_GEOM_GET_VERSION(m_nMapInfoType);

                TABMAPObjPLine poPline = null;
                poPline =  poObjHdr as TABMAPObjPLine;

                nCoordBlockPtr = poPline.m_nCoordBlockPtr;
                numLineSections= poPline.m_numLineSections;
                m_bSmooth      = poPline.m_bSmooth;

                poMapFile.Int2Coordsys(poPline.m_nLabelX, poPline.m_nLabelY, ref dLabelX, ref dLabelY);
                SetCenter(dLabelX, dLabelY);

                m_nComprOrgX = poPline.m_nComprOrgX;
                m_nComprOrgY = poPline.m_nComprOrgY;
            
                poMapFile.Int2Coordsys(poPline.m_nMinX, poPline.m_nMinY, ref dXMin, ref dYMin);
                poMapFile.Int2Coordsys(poPline.m_nMaxX, poPline.m_nMaxY, ref dXMax, ref dYMax);

                if (!bCoordBlockDataOnly)
                {
                    /*-------------------------------------------------
                     * Read Pen style - handles V450/Multiple Pline types
                     *------------------------------------------------*/
                    m_featurePen.M_nPenDefIndex = poPline.m_nPenId;

                    poMapFile.ReadPenDef(m_featurePen.M_nPenDefIndex, m_featurePen.CsDefaultPen);

                    /*-------------------------------------------------
                     * Read region brush style
                     *------------------------------------------------*/
                    m_featureBrush.M_nBrushDefIndex = poPline.m_nBrushId;
                    poMapFile.ReadBrushDef(m_featureBrush.M_nBrushDefIndex, m_featureBrush.CsDefaultBrush);
                }

                /*-------------------------------------------------
                 * Read the coordinate blocks for each line section.
                 *------------------------------------------------*/
                if (numLineSections < 0)
                {
                    CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrorClass.CPLE_FileIO, "Invalid number of sections in region at offset {0}", nCoordBlockPtr);
                    return -1;
                }

                TABMAPCoordSecHdr[] pasSecHdrs = new TABMAPCoordSecHdr[numLineSections];        // Array to hold Section headers
            
                if (ppoCoordBlock != null)
                {
                    poCoordBlock = ppoCoordBlock;
                }
                else
                {
                    poCoordBlock = poMapFile.GetCoordBlock(nCoordBlockPtr);
                }
                if (poCoordBlock != null)
                     poCoordBlock.SetComprCoordOrigin(m_nComprOrgX, m_nComprOrgY);

                if (poCoordBlock == null ||
                    poCoordBlock.ReadCoordSecHdrs(bCompr, nVersion, numLineSections, pasSecHdrs, ref nVertexOffset) != 0)
                {
                    CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrorClass.CPLE_FileIO, "Failed reading coordinate data at offset {0}", nCoordBlockPtr);
                    pasSecHdrs = null;
                    return -1;
                }

                if (nVertexOffset < 0 || nVertexOffset > int.MaxValue / 2)
                {
                    CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrorClass.CPLE_FileIO, "Invalid coordinate data at offset {0}", nCoordBlockPtr);
                    pasSecHdrs = null;
                    return -1;
                }

                for (iSection = 0; iSection < numLineSections; iSection++)
                {
                    if (pasSecHdrs[iSection].numVertices < 0 ||
                        pasSecHdrs[iSection].nVertexOffset < 0 ||
                        (long)pasSecHdrs[iSection].nVertexOffset + (long)pasSecHdrs[iSection].numVertices > (long)nVertexOffset)
                    {
                        CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrorClass.CPLE_FileIO, "Invalid coordinate data at offset {0}", nCoordBlockPtr);
                        pasSecHdrs = null;
                        return -1;
                    }
                }

                int[] panCoord = new int[nVertexOffset * 2];

                if (poCoordBlock.ReadIntCoords(bCompr, nVertexOffset, panCoord) != 0)
                {
                    CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrorClass.CPLE_FileIO, "Failed reading coordinate data at offset {0}", nCoordBlockPtr);
                    pasSecHdrs = null;
                    panCoord = null;
                    return -1;
                }

                /*-------------------------------------------------
                 * store coordinates now... We also assemble the OGRPolygon Geometry
                 * but don't attach it to m_poGeometry yet to avoid recomputing
                 * the bounding rect for the geometry each time we build it 
                 * successfully.
                 *
                 * OTHER NOTE: The MapInfo approach to holes is somewhat 
                 * counter-intuitive because the first ring must indicate
                 * the number of holes inside of it.  For this reason, we'll
                 * read in all sections once so that we can recognize holes while
                 * we're assembling the OGRPolygons.
                 *------------------------------------------------*/
                int numPolygons = 0;
                // First loop to compute the number of polygons
                for (iSection = 0; iSection < numLineSections; iSection++)
                {
                    if (pasSecHdrs[iSection].numHoles < 0 ||
                        pasSecHdrs[iSection].numHoles > numLineSections - 1 - iSection)
                    {
                        CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrorClass.CPLE_FileIO, "Invalid number of holes in region at offset {0}", nCoordBlockPtr);
                        pasSecHdrs = null;
                        panCoord = null;
                        return -1;
                    }
                    numPolygons++;
                    iSection += pasSecHdrs[iSection].numHoles;
                }
                if(numPolygons > 1)
                    poGeom = poMulti = new OGRMultiPolygon();
                else
                    poGeom = null;

                int numHoles = 0;       
                poPolygon = null; 
                for (iSection = 0; iSection < numLineSections; iSection++)
                {
                    if (poPolygon == null)
                        poPolygon = new OGRPolygon();
								
                    if (numHoles < 1)
                        numHoles = pasSecHdrs[iSection].numHoles;
                    else
                        numHoles--;
                
                    int numVertices  = pasSecHdrs[iSection].numVertices; 

                    // Fill vertices for curSection
                    int iBlockPoints = 0;       // Coord offset to pass to ReadCoordBlock
                    int iOffset = pasSecHdrs[iSection].nVertexOffset * 2;

                    int[] panCoordLocal = new int[panCoord.Length - iOffset];
                    for(int i = 0; i < panCoord.Length - iOffset; i++)
                    {
                        panCoordLocal[i] = panCoord[iOffset + i];
                    }
				
                    poRing = new OGRLinearRing();
                    poRing.setNumPoints(numVertices);

                    iBlockPoints = 0;
                    for(int i=0; i<numVertices; i++)
                    {
                        poMapFile.Int2Coordsys(panCoordLocal[iBlockPoints], panCoordLocal[iBlockPoints+1], ref dX, ref dY);

                        poRing.setPoint(i, dX, dY);

                        iBlockPoints +=2;
                    }

                    // Attach ring to current polygon.
                    poPolygon.addRingDirectly(poRing);
                    poRing = null;
				
                    if (numHoles < 1)
                    {
                        // No hole after this ring... attach poPolygon to the
                        // (multi)polygon geometry
                        if (numPolygons > 1)
                        {
                            poMulti.addGeometryDirectly(poPolygon);
                        }
                        else
                        {
                            // Only one part... no OGRMultiPolygon needed
                            poGeom = poPolygon;
                            if (iSection != numLineSections-1)
                            {
                                CPLErrorClass._CPLAssert("iSection == numLineSections-1", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
                            }
                        }
                        poPolygon = null;
                    }
                }
            
                /*-------------------------------------------------
                 * Cleanup
                 *------------------------------------------------*/
                pasSecHdrs = null;
                panCoord = null;
            }
            else
            {
                /*-------------------------------------------------
                 * Should never happen!
                 *------------------------------------------------*/
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrorClass.CPLE_AssertionFailed, "ReadGeometryFromMAPFile(): unsupported geometry type {0} ({1}2.2x)", m_nMapInfoType, m_nMapInfoType);
                return -1;
            }

            /*-----------------------------------------------------
             * Keep MBR info... OGR Poly MBR will be initialized from this
             * when needed.
             *----------------------------------------------------*/
            SetGeometryDirectly(poGeom);
        
            SetMBR(dXMin, dYMin, dXMax, dYMax);

            /*-----------------------------------------------------
             * Keep MBR info as read from file too.
             *----------------------------------------------------*/
            SetIntMBR(poObjHdr.m_nMinX, poObjHdr.m_nMinY, poObjHdr.m_nMaxX, poObjHdr.m_nMaxY);

            if (ppoCoordBlock != null)
            {
                ppoCoordBlock = poCoordBlock;
            }
            return 0;
        }

        /**********************************************************************
         *                   TABRegion::WriteGeometryToMAPFile()
         *
         * Write Region object and additional blocks to the .MAP file, 
         * using the current geometry and representation (pen, etc...) of the object.
         * Return 0 on success, -1 on error.
         *
         * This method relies on TABMAPFile::WriteObj() to do some of the work,
         * and will use feature info (i.e. representation) already stored in 
         * the TABMAPObjHdr.  The current feature geometry will be added to the
         * coordinate blocks appropriately and the TABMAPObjHdr may be updated
         * by this method before it is passed on to the TABMAPFile::WriteObj() method.
         * 
         * If bCoordBlockDataOnly is set to TRUE then only the inline coordinate
         * data will be written, and the representation (pen, brush, etc...) will
         * be skipped.  This is used for geometry type conversions where
         * the representation won't change, only the geometry.
         *
         ***********************************************************************
         * OPTIMISATION: To minimize the number of copies of the coordinates in memory:
         * This function will directly fill the "passed in" ObjHdr and CoordBlock
         * instead of using its own internal object and forcing us to copy
         * the data afterwards.  The ObjHdr and CoordBlock are used through the
         * BinXXX classes and we should not keep any copies of these objects anywhere
         * else.
         **********************************************************************/
        public override int WriteGeometryToMAPFile(TABMAPFile poMapFile, TABMAPObjHdr poObjHdr, 
                                                   bool bCoordBlockDataOnly, ref TABMAPCoordBlock ppoCoordBlock)
        {
            int     nStatus = 0;
            int     nX = 0, nY = 0;
        
            /*-----------------------------------------------------
             * First of all, determine which type of Region we want to write.
             *----------------------------------------------------*/
            OGRGeometry poGeom;
            TABMAPCoordBlock poCoordBlock = null;

            /*-------------------------------------------------
             * Validate all of our internals?
             *------------------------------------------------*/
            if (m_nMapInfoType != poObjHdr.m_nType)
            {
                CPLErrorClass._CPLAssert("m_nMapInfoType == poObjHdr.m_nType", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
            }
        
            poGeom = GetGeometryRef();

            /*-------------------------------------------------
             * Only a region type with a Polygon or MultiPolygon geometry
             * is written.  Don't commit the updated headers and 
             * field values to disk until we're done in case an error
             * occurs in the middle... less risk of having us leave
             * a corrupted file.
             *------------------------------------------------*/
            if (poGeom != null && 
                (m_nMapInfoType == (int)TABGeometryType.TAB_GEOM_REGION ||
                 m_nMapInfoType == (int)TABGeometryType.TAB_GEOM_REGION_C ||
                 m_nMapInfoType == (int)TABGeometryType.TAB_GEOM_V450_REGION ||
                 m_nMapInfoType == (int)TABGeometryType.TAB_GEOM_V450_REGION_C ||
                 m_nMapInfoType == (int)TABGeometryType.TAB_GEOM_V800_REGION ||
                 m_nMapInfoType == (int)TABGeometryType.TAB_GEOM_V800_REGION_C) &&
                (GlobalFunction.wkbFlatten((int)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbPolygon || 
                 GlobalFunction.wkbFlatten((int)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbMultiPolygon))
            {
                int numCoord = 0;
            
                /*-------------------------------------------------
                 * Compute the total number of coordinates and rings
                 * so that we can decide which object type to use.
                 *------------------------------------------------*/
                int numRings = 0;
                bool bComprCoord = false;
                int iRing = 0;
                int iVertex=0;
                int numVertices = 0;
                int numPointsTotal = 0;
                int numRingsTotal = 0;

                int nCoordSize = 0;
                int nCoordBlock = 0;
                TABMAPCoordSecHdr[] pasSecHdrs = new TABMAPCoordSecHdr[0];

                double dLabelX = 0, dLabelY = 0;
            
                bComprCoord = poObjHdr.IsCompressedType();

                 /*-------------------------------------------------
                 * Initialize the coordinate block to use
                 *------------------------------------------------*/
                if (ppoCoordBlock != null)
                {
                    poCoordBlock = ppoCoordBlock;
                }
                else
                {
                    poCoordBlock = poMapFile.GetCurCoordBlock();
                }

                poCoordBlock.StartNewFeature();
                nCoordBlock = poCoordBlock.GetCurAddress();
                poCoordBlock.SetComprCoordOrigin(m_nComprOrgX, m_nComprOrgY);
                /*-------------------------------------------------
                 * Now write the section headers to the feature's coordinate
                 * block: returns number of rings actually written
                 *------------------------------------------------*/
                pasSecHdrs = new TABMAPCoordSecHdr[0];

                numRingsTotal = ComputeNumRings(ref pasSecHdrs, poMapFile, true);
                if (numRingsTotal == 0)
                    nStatus = -1;    // Something went wrong!

                int version = GlobalFunction.TAB_GEOM_GET_VERSION(m_nMapInfoType);
                if (nStatus == 0)
                    nStatus=poCoordBlock.WriteCoordSecHdrs(version, 
                                                        numRingsTotal,  
                                                        pasSecHdrs,
                                                        bComprCoord);

                pasSecHdrs = null;
                if (nStatus != 0)
                    return nStatus;

                /*-------------------------------------------------
                 * Loop on line sections... 
                 * Note that since R/+ regions are defined independently for
                 * each ring, then we need to always write numLineSections = numRings
                 *------------------------------------------------*/
                for( iRing = 0; iRing < numRingsTotal; iRing++ )
                {
                    OGRLinearRing poRing = GetRingRef(iRing);
                    if (poRing == null)
                    {
                        CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrorClass.CPLE_AssertionFailed, "TABRegion: Object Geometry contains null rings!");
                        return -1;
                    }

                    numVertices = poRing.getNumPoints();

                    /*-------------------------------------------------
                     * Write the vertices.
                     *------------------------------------------------*/
                    for( iVertex = 0; nStatus == 0 && iVertex < numVertices; iVertex++ )
                    {
                        poMapFile.Coordsys2Int(poRing.getX(iVertex), poRing.getY(iVertex), ref nX, ref nY, false);

                        if ((nStatus=poCoordBlock.WriteIntCoord(nX, nY,
                                                                      bComprCoord)) != 0)
                        {
                             return(nStatus);
                        }
                    }
                } /* for each line section */

                /*-------------------------------------------------
                 * Update poObjHdr TABMAPObjHdr members... members are updated
                 * but we don't commit to disk yet. 
                 *------------------------------------------------*/

                nCoordSize = (int)poCoordBlock.GetFeatureDataSize();

                TABMAPObjPLine poPline = poObjHdr as TABMAPObjPLine;
                poPline.m_nCoordBlockPtr = nCoordBlock;
                poPline.m_nCoordDataSize = nCoordSize;
                poPline.m_numLineSections= numRingsTotal;
                poPline.m_bSmooth = m_bSmooth;

                poPline.SetMBR(m_nXMin, m_nYMin, m_nXMax, m_nYMax);

                dLabelX = 0;
                dLabelY = 0;
                if (GetCenter(ref dLabelX, ref dLabelY) != -1)
                {
                    poMapFile.Coordsys2Int(dLabelX, dLabelY, ref poPline.m_nLabelX, ref poPline.m_nLabelY, false);
                }
                else
                {
                    poPline.m_nLabelX = m_nComprOrgX;
                    poPline.m_nLabelY = m_nComprOrgY;
                }
                poPline.m_nComprOrgX = m_nComprOrgX;
                poPline.m_nComprOrgY = m_nComprOrgY;

                /*-------------------------------------------------
                 * Write pen and brush styles used and update corresponding
                 * fields in the poObjHdr.  
                 *------------------------------------------------*/
                if (!bCoordBlockDataOnly)
                {
                    m_featurePen.M_nPenDefIndex = poMapFile.WritePenDef(m_featurePen.CsDefaultPen);
                    poPline.m_nPenId = (byte)m_featurePen.M_nPenDefIndex;

                    m_featureBrush.M_nBrushDefIndex = poMapFile.WriteBrushDef(m_featureBrush.CsDefaultBrush);
                    poPline.m_nBrushId = (byte)m_featureBrush.M_nBrushDefIndex;
                }

            } // end if parts in top if block
            else
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrorClass.CPLE_AssertionFailed, "TABRegion: Object contains an invalid Geometry!");
                return -1;
            }

            /*-------------------------------------------------
             * Check for Error exit: Assert here causes failures looking for -1.
             *------------------------------------------------*/
            if (CPLErrorClass.CPLGetLastErrorNo() != 0)
                return -1;

            if (ppoCoordBlock != null)
            {
                ppoCoordBlock = poCoordBlock;
            }
            return 0;
        }
        #endregion

		#region MIF File Access
        /**********************************************************************
         *                   TABRegion::ReadGeometryFromMIFFile()
         *
         * Fill geometry and representation (color, etc...) using the 
         * contents of the MIFFile.
         *
         * The format of the .mif file is something like:
         * 	REGION 1 # 2 vertices
         *  11
         *  7074179 594782
         *  7154179 594783
         *  7154179 458542
         *  7074179 458543
         *  10069003 3816240
         *  10162423 3819649
         *  10186589 3802524
         *  10083858 3804461
         *  PEN (1,2,16711680)
         *  BRUSH (39,16777152,16777152)
         *   CENTER 9.89e+006 4.17483e+006
         *
         * Return 0 on success, -1 on error.
         **********************************************************************/
        public override int ReadGeometryFromMIFFile(MIDDATAFile fp)
        {
            double  dX=0, dY=0;

            OGRLinearRing poRing;
            OGRGeometry   poGeom = null;
            OGRPolygon   poPolygon = null;
            OGRMultiPolygon poMultiPolygon = null;
            int numParts = 0;
            int iPart = 0, iVertex = 0;
            string pszLine;

            m_bSmooth = false;

            List<string> papszToken;

            /*-------------------------------------------------
             * Read first line to determine number of rings
             * It should read something like "REGION 1"
             *------------------------------------------------*/
            pszLine = fp.GetLastLine();
            papszToken = CPLString.CSLTokenizeString2(pszLine," \t", (int)CSLT.CSLT_HONOURSTRINGS);
            if (CPLString.CSLCount(papszToken) == 2)
                numParts = int.Parse(papszToken[1]);     // nParts
            papszToken = null;
	
            // Load all rings of the region
            OGRLinearRing[] apoRings = new OGRLinearRing[numParts];
            for(iPart=0; iPart < numParts; iPart++)  
            {
				int tmpVari = 0;
			
                //For each loop
                if ((pszLine = fp.GetLine()) != null)
                {
                    tmpVari = int.Parse(pszLine);
                }
                poRing = new OGRLinearRing();
                poRing.setNumPoints(tmpVari);

                for( iVertex = 0; iVertex < tmpVari; iVertex++ )
                {
                    pszLine = fp.GetLine();
                    if (pszLine != null)
                    {
                        papszToken = CPLString.CSLTokenizeStringComplex(pszLine, " ,\t", true, false);
                        if (CPLString.CSLCount(papszToken) == 2)
                        {
                            dX = fp.GetXTrans(System.Convert.ToDouble(papszToken[0], System.Globalization.CultureInfo.InvariantCulture));
                            dY = fp.GetYTrans(System.Convert.ToDouble(papszToken[1], System.Globalization.CultureInfo.InvariantCulture));
                            poRing.setPoint(iVertex, dX, dY);
                        }
                        papszToken = null;
                    }
                }

                apoRings[iPart] = poRing;
                poRing = null;
            }

            // The file does not mark holes: a ring is a hole of the smallest ring around it
            // when that ring is no hole itself, and any other ring starts a polygon of its own.
            // Rings are taken largest first, so the rings around a ring are taken before it.
            int[] anOuter = new int[numParts];
            List<int> anTaken = new List<int>();
            foreach (int i in Enumerable.Range(0, numParts).OrderByDescending(n => apoRings[n].get_Area()))
            {
                OGRPoint oPoint = new OGRPoint(apoRings[i].getX(0), apoRings[i].getY(0));
                int iTaken = anTaken.FindLastIndex(n => mitab_geometry.OGRPointInRing(oPoint, apoRings[n]));
                anOuter[i] = (iTaken >= 0 && anOuter[anTaken[iTaken]] < 0) ? anTaken[iTaken] : -1;
                anTaken.Add(i);
            }

            int numPolygons = anOuter.Count(n => n < 0);
            if (numPolygons > 1)
                poGeom = poMultiPolygon = new OGRMultiPolygon();
            else
                poGeom = null;

            // Each polygon in file order, then its holes in file order
            OGRPolygon[] apoPolygons = new OGRPolygon[numParts];
            for (iPart = 0; iPart < numParts; iPart++)
            {
                if (anOuter[iPart] >= 0)
                    continue;
                apoPolygons[iPart] = poPolygon = new OGRPolygon();
                poPolygon.addRingDirectly(apoRings[iPart]);
                if (numPolygons > 1)
                    poMultiPolygon.addGeometryDirectly(poPolygon);
                else
                    poGeom = poPolygon;
            }
            for (iPart = 0; iPart < numParts; iPart++)
            {
                if (anOuter[iPart] >= 0)
                    apoPolygons[anOuter[iPart]].addRingDirectly(apoRings[iPart]);
            }
            SetGeometryDirectly(poGeom);
			
            OGREnvelope geomEnv = new OGREnvelope();
            poGeom.getEnvelope(geomEnv);
            SetMBR(geomEnv.MinX, geomEnv.MinY, geomEnv.MaxX, geomEnv.MaxY);
            /*-------------------------------------------------
             * Read extra parameters
             *------------------------------------------------*/
            while((pszLine = fp.GetLine()) != null && 
                   !fp.IsValidFeature( pszLine ) )
            {
                // It would be possible to reorder the file structure
                // but it would be more complicated.
                papszToken = CPLString.CSLTokenizeStringComplex(pszLine, "() ,", 
                                                       true, false );
                if (CPLString.CSLCount(papszToken) > 1)
                {
                    if (GlobalFunction.EQUALN( papszToken[0], "PEN", 3 ))
                    {
                        if (CPLString.CSLCount(papszToken) == 4)
                        {
                            SetPenWidthMIF(int.Parse(papszToken[1]));
                            SetPenPattern((byte)int.Parse(papszToken[2]));
                            SetPenColor(int.Parse(papszToken[3]));
                        }
                    }
                    else if (GlobalFunction.EQUALN( papszToken[0], "BRUSH", 5 ) )
                    {
                        if (CPLString.CSLCount(papszToken) >= 3)
                        {
                            SetBrushFGColor(int.Parse(papszToken[2]));
                            SetBrushPattern((byte)int.Parse(papszToken[1]));
                            if (CPLString.CSLCount(papszToken) == 4)
                                SetBrushBGColor(int.Parse(papszToken[3]));
                            else
                                SetBrushTransparent(1);  // No background color,
                            // so use transparent brush.
                        }
                    }
                    else if (GlobalFunction.EQUALN( papszToken[0], "CENTER", 6 ))
                    {
                        if (CPLString.CSLCount(papszToken) == 3)
                        {
                            SetCenter(fp.GetXTrans(System.Convert.ToDouble(papszToken[1], System.Globalization.CultureInfo.InvariantCulture)),
                                       fp.GetYTrans(System.Convert.ToDouble(papszToken[2], System.Globalization.CultureInfo.InvariantCulture)));
                        }
                    }
                }
                papszToken = null;
            }

            return 0;
        }

        /**********************************************************************
         *                   TABRegion::WriteGeometryToMIFFile()
         *
         * Write the geometry and representation of the TABRegion to the open MIFFile.
         *
         * .MIF geometry files look like this:
         *      REGION 1 # 2 vertices
         *      11
         *      7074179 594782
         *      7154179 594783
         *      7154179 458542
         *      7074179 458543
         *      10069003 3816240
         *      10162423 3819649
         *      10186589 3802524
         *      10083858 3804461
         *      PEN (1,2,16711680)
         *      BRUSH (39,16777152,16777152)
         *         Center 9.89e+006 4.17483e+006
         *
         * Return 0 on success, -1 on error.
         **********************************************************************/
        public override int WriteGeometryToMIFFile(MIDDATAFile fp)
        {
            int     iPart,iVertex, numPoints;

            /*-------------------------------------------------
             * Check the OGR Geometry object... valid Polygon type ?
             *------------------------------------------------*/

            OGRGeometry poGeom = GetGeometryRef();
            if (poGeom != null && 
                (GlobalFunction.wkbFlatten((int)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbPolygon ||
                GlobalFunction.wkbFlatten((int)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbMultiPolygon))
            {
                int numRings = GetNumRings();
                fp.WriteLine("Region {0}\n", numRings);

                /*-------------------------------------------------
                 * Write coordinates  
                 *------------------------------------------------*/
                for (iPart = 0; iPart < numRings; iPart++)
                {
                    OGRLinearRing poRing = GetRingRef(iPart);
                    if (poRing == null)
                    {
                        CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrorClass.CPLE_AssertionFailed, "TABRegion: Object Geometry contains NULL rings!");
                        return -1;
                    }

                    numPoints = poRing.getNumPoints();
                    fp.WriteLine("  {0}\n", numPoints);
                    for(iVertex = 0; iVertex < numPoints; iVertex++)
                        fp.WriteLine("{0} {1}\n", poRing.getX(iVertex), poRing.getY(iVertex));
                }

                /*-------------------------------------------------
                 * Write style clauses
                 *------------------------------------------------*/
                if (GetPenPattern() != 0)
                {
                    fp.WriteLine("    Pen ({0},{1},{2})\n", GetPenWidthMIF(), GetPenPattern(), GetPenColor());
                }
                if (GetBrushPattern() != 0)
                {
                    if (GetBrushTransparent() == 0)
                    {
                        fp.WriteLine("    Brush ({0},{1},{2})\n", GetBrushPattern(), GetBrushFGColor(), GetBrushBGColor());
                    }
                    else
                    {
                        fp.WriteLine("    Brush ({0},{1})\n", GetBrushPattern(), GetBrushFGColor());
                    }
                }
                if (m_bCenterIsSet)
                    fp.WriteLine("    Center {0} {1}\n", m_dCenterX, m_dCenterY);
            }
            else
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrorClass.CPLE_AssertionFailed, "TABRegion: Object contains an invalid Geometry!");
                return -1;
            }
            return 0;
        }
		#endregion

		#region Debug/CoverageToMIF
        /**********************************************************************
         *                   TABRegion::GetStyleString()
         *
         * Returns style string (which depends on geometry of region) and
         * stores this style string in m_pszStyleString.
         * If a style String is already stored, don't recompute it.
         **********************************************************************/
        public override string GetStyleString()
        {
            if (m_pszStyleString == null)
            {   
                string pszPenStyle = GetPenStyleString();
                string pszBrushStyle = GetBrushStyleString();
                m_pszStyleString = CPLString.CPLSPrintf("{0};{1}", pszBrushStyle, pszPenStyle);
                pszPenStyle = null;
                pszBrushStyle = null;
            }
            return m_pszStyleString;
        }


        /**********************************************************************
         *                   TABRegion::DumpMIF()
         *
         * Dump geometry and attribute portion of a TABRegion object in a format
         * compatible with .MIF contents.
         *
         * Note that this function is reserved for debugging purposes.
         **********************************************************************/
        public override void DumpMIF(Stream fsOut)
        {
            int     iPart,iVertex, numPoints;
            StreamWriter fp;
        
            if (fsOut == null)
                fp = new StreamWriter(Console.OpenStandardOutput());
            else
                fp = new StreamWriter(fsOut);

            /*-------------------------------------------------
             * Check the OGR Geometry object... valid Polygon type ?
             *------------------------------------------------*/
            OGRGeometry poGeom = GetGeometryRef();
            if (poGeom != null &&
                 (GlobalFunction.wkbFlatten((int)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbPolygon ||
                GlobalFunction.wkbFlatten((int)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbMultiPolygon))
            {
                int numRings = GetNumRings();
                fp.Write("REGION {0}\n", numRings);

                /*-------------------------------------------------
                 * Write coordinates  
                 *------------------------------------------------*/
                for (iPart = 0; iPart < numRings; iPart++)
                {
                    OGRLinearRing poRing = GetRingRef(iPart);
                    if (poRing == null)
                    {
                        CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrorClass.CPLE_AssertionFailed, "TABRegion: Object Geometry contains NULL rings!");
                        return;
                    }

                    numPoints = poRing.getNumPoints();
                    fp.Write(" {0}\n", numPoints);
                    for(iVertex = 0; iVertex < numPoints; iVertex++)
                        fp.Write("{0,15} {1,15}\n", poRing.getX(iVertex), poRing.getY(iVertex));                
                }
            }
            else
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrorClass.CPLE_AssertionFailed, "TABRegion: Missing or Invalid Geometry!");
                return;
            }

            if (m_bCenterIsSet)
                fp.Write("Center {0,15} {1,15}\n", m_dCenterX, m_dCenterY);
        
            DumpPenDef(null);
            DumpBrushDef(null);
                    
            fp.Flush();
        }

		#endregion

		#region Miscellaneous
        public int GetCenter(ref double dX, ref double dY)
        {
            if (!m_bCenterIsSet)
            {
                /*-------------------------------------------------
                 * Use OGRPolygon' label point function; for a
                 * MULTIPOLYGON the first polygon is used.
                 *------------------------------------------------*/
                OGRPoint poPoint = new OGRPoint();
                OGRGeometry poGeom = GetGeometryRef();
                OGRPolygon poPolygon = null;
                if (poGeom == null)
                    return -1;

                //Support multi-polygon by using the first polygon for our center point.
                if (GlobalFunction.wkbFlatten((int)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbMultiPolygon)
                {
                    OGRMultiPolygon poMultiPoly = poGeom as OGRMultiPolygon;
                    if (poMultiPoly.getNumGeometries() > 0)
                        poPolygon = poMultiPoly.getGeometryRef(0) as OGRPolygon;
                }
                else if (GlobalFunction.wkbFlatten((int)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbPolygon)
                {
                    poPolygon = poGeom as OGRPolygon;
                }
			
                mitab_geometry geometryHelper = new mitab_geometry();
                if (poPolygon != null && geometryHelper.OGRPolygonLabelPoint(poPolygon, poPoint) == OGRErr.OGRERR_NONE)
                {
                    m_dCenterX = poPoint.getX();
                    m_dCenterY = poPoint.getY();
                }
                else
                {
                    // Use centroid of bounding box
                    OGREnvelope geomEnv = new OGREnvelope();
                    poGeom.getEnvelope(geomEnv);
                    m_dCenterX = (geomEnv.MaxX + geomEnv.MinX)/2;
                    m_dCenterY = (geomEnv.MaxY + geomEnv.MinY)/2;
                }
                m_bCenterIsSet=true;
            }

            if (!m_bCenterIsSet)
                return -1;
        
            dX = m_dCenterX;
            dY = m_dCenterY;
            return 0;
        }

        public void SetCenter(double dX, double dY)
        {
            m_dCenterX = dX;
            m_dCenterY = dY;
            m_bCenterIsSet = true;
        }
		#endregion

		#region base (TABRegion/TABText)

        public virtual int	GetBrushDefIndex()
        {
            return m_featureBrush.GetBrushDefIndex();
        }
          
        public virtual TABBrushDef GetBrushDefRef()
        {
            return m_featureBrush.GetBrushDefRef();
        }
          
        public virtual int GetBrushFGColor() 
        {
            return m_featureBrush.GetBrushFGColor();
        }
        
        public virtual int GetBrushBGColor()
        {
            return m_featureBrush.GetBrushBGColor();
        }
        
        public virtual byte GetBrushPattern()
        {
            return m_featureBrush.GetBrushPattern();
        }
        
        public virtual byte GetBrushTransparent()
        {
            return m_featureBrush.GetBrushTransparent();
        }
        
        public virtual void SetBrushFGColor(int clr)
        {
            m_featureBrush.SetBrushFGColor(clr);
        }
        
        public virtual void SetBrushBGColor(int clr)
        {
            m_featureBrush.SetBrushBGColor(clr);
        }
        
        public virtual void SetBrushPattern(byte val)
        {
            m_featureBrush.SetBrushPattern(val);
        }
        
        public virtual void SetBrushTransparent(byte val)
        {
            m_featureBrush.SetBrushTransparent(val);
        }

        public virtual string	GetBrushStyleString()
        {
            return m_featureBrush.GetBrushStyleString();
        }
          
        public virtual void SetBrushFromStyleString(string pszStyleString)
        {
            m_featureBrush.SetBrushFromStyleString(pszStyleString);
        }
          
        public virtual void DumpBrushDef(FileStream fpOut)
        {
            m_featureBrush.DumpBrushDef(fpOut);
        }


        public virtual int	GetPenDefIndex()
        {
            return m_featurePen.GetPenDefIndex();
        }
        
        public virtual TABPenDef GetPenDefRef()
        {
            return m_featurePen.GetPenDefRef();
        }
        
        public virtual byte GetPenWidthPixel()
        {
            return m_featurePen.GetPenWidthPixel();
        }
        
        public virtual double GetPenWidthPoint()
        {
            return m_featurePen.GetPenWidthPoint();
        }
        
        public virtual int	GetPenWidthMIF()
        {
            return m_featurePen.GetPenWidthMIF();
        }
        
        public virtual byte GetPenPattern()
        {
            return m_featurePen.GetPenPattern();
        }
        
        public virtual int	GetPenColor()
        {
            return m_featurePen.GetPenColor();
        }
        
        public virtual string	GetPenStyleString()
        {
            return m_featurePen.GetPenStyleString();
        }
        
        public virtual void SetPenWidthPixel(byte val)
        {
            m_featurePen.SetPenWidthPixel(val);
        }
        
        public virtual void SetPenWidthPoint(double val)
        {
            m_featurePen.SetPenWidthPoint(val);
        }
        
        public virtual void SetPenWidthMIF(int val)
        {
            m_featurePen.SetPenWidthMIF(val);
        }
        
        public virtual void SetPenPattern(byte val)
        {
            m_featurePen.SetPenPattern(val);
        }
        
        public virtual void SetPenColor(int clr)
        {
            m_featurePen.SetPenColor(clr);
        }
        public virtual void SetPenFromStyleString(string pszStyleString)
        {
            m_featurePen.SetPenFromStyleString(pszStyleString);
        }
          
        public virtual void DumpPenDef(FileStream fpOut)
        {
            m_featurePen.DumpPenDef(fpOut);
        }

		#endregion
       #region Properties (TABRegion/TABText)

        public TABPenDef CsDefaultPen
        {
            get
            {
                return m_featurePen.CsDefaultPen;
            }
            set
            {
                m_featurePen.CsDefaultPen = value;
            }
        }

        public TABBrushDef CsDefaultBrush
        {
            get
            {
                return m_featureBrush.CsDefaultBrush;
            }
            set
            {
                m_featureBrush.CsDefaultBrush = value;
            }
        }

        public int   M_nPenDefIndex
        {
            get
            {
                return m_featurePen.M_nPenDefIndex;
            }
            set
            {
                m_featurePen.M_nPenDefIndex = value;
            }
        }
        
        public int		M_nBrushDefIndex
        {
            get
            {
                return m_featureBrush.M_nBrushDefIndex;
            }
            set
            {
                m_featureBrush.M_nBrushDefIndex = value;
            }
        }
		#endregion
    }
}

using System;
using System.Collections.Generic;
using System.IO;

namespace DalreNia.CalteTo.Core
{
	/*=====================================================================
	 * Start of class TABMultiPoint
    
    =====================================================================*/

	class TABMultiPoint : TABPoint
	{
		public TABMultiPoint(OGRFeatureDefn poDefnIn)
            : base(poDefnIn)
		{
			m_bCenterIsSet = false;
		}
		#region Overrides
		///************************************************************************/
		///*                            GetFeatureClass()                         */
		///************************************************************************/
		public override TABFeatureClass GetFeatureClass()
		{
			return TABFeatureClass.TABFCMultiPoint;
		}
		/// <summary>
		///  Validate() and set m_nMapInfoType to the best possible value 
		///              given the current feature definition and geometry.
		///  This function takes into account the optional field values, 
		///              supported geometry types and coordinate ranges.
		/// </summary>
		public override int ValidateMapInfoType(TABMAPFile poMapFile)
		{
			OGRGeometry poGeom = GetGeometryRef();
			if (poGeom != null && GlobalFunction.wkbFlatten((uint)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbMultiPoint)
			{
				OGRMultiPoint poMultiPoint = (OGRMultiPoint)poGeom;
				if (poMultiPoint.getNumGeometries() > TAB_MULTIPOINT_650_MAX_VERTICES) // size of multipoint buffer
					m_nMapInfoType = 68;
				else
					m_nMapInfoType = 53;
			}
			else
			{
				CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed, "TABMultiPoint: Missing or Invalid Geometry!");
				m_nMapInfoType = 0;
			}
			ValidateCoordType(poMapFile);
			return m_nMapInfoType;
		}
		///**********************************************************************
		///*                     CloneTABFeature()
		///**********************************************************************
		public override TABFeature CloneTABFeature(OGRFeatureDefn poNewDefn)
		{
			TABMultiPoint poNew = new TABMultiPoint((poNewDefn != null) ? poNewDefn : GetDefnRef());
			CopyTABFeatureBase(poNew);

			poNew.M_SSymbolDef = GetSymbolDefRef();

			poNew.m_bCenterIsSet = m_bCenterIsSet;
			poNew.m_dCenterX = m_dCenterX;
			poNew.m_dCenterY = m_dCenterY;

			return poNew;
		}
		#endregion Overrides

		#region Specials
		///**********************************************************************
		///*                     GetXY()
		///*
		///* Returns the ith point in dX,YX.
		///*
		///* Returns 0 on success, -1 on error.
		///**********************************************************************
		public int GetXY(int i, ref double dX, ref double dY)
		{
			OGRGeometry poGeom = GetGeometryRef();
			if (poGeom != null && GlobalFunction.wkbFlatten((uint)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbMultiPoint)
			{
				OGRMultiPoint poMultiPoint = (OGRMultiPoint)poGeom;
				if (i >= 0 && i < poMultiPoint.getNumGeometries() && (poGeom = poMultiPoint.getGeometryRef(i)) != null && GlobalFunction.wkbFlatten((uint)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbPoint)
				{
					OGRPoint poPointRef = (OGRPoint)poGeom;
					dX = poPointRef.getX();
					dY = poPointRef.getY();
				}
			}
			else
			{
				CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed, "TABMultiPoint: Missing or Invalid Geometry!");
				dX = dY = 0.0;
				return -1;
			}
			return 0;   // OK
		}
		
		public int GetNumPoints()
		{
			OGRGeometry poGeom = GetGeometryRef();
			if (poGeom != null && GlobalFunction.wkbFlatten((uint)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbMultiPoint)
			{
				OGRMultiPoint poMultiPoint = (OGRMultiPoint)poGeom;
				return poMultiPoint.getNumGeometries();
			}
			else
			{
				CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed, "TABMultiPoint: Missing or Invalid Geometry!");
				return 0;
			}
		}
		/// <summary>
		///  Returns the coordinates of the 'center' of this object.
		///  For Multipoint type, this will be stored in the label, 
		///              however center and label do not have exactly the same functions and 
		///              they may differ.
		/// </summary>
		public int GetCenter(ref double dX, ref double dY)
		{
			if (!m_bCenterIsSet && GetNumPoints() > 0) // Not set by client, preset from 1st point
			{
				if (GetXY(0, ref m_dCenterX, ref m_dCenterY) == 0)
					m_bCenterIsSet = true;
			}

			if (!m_bCenterIsSet) // No center available and probably no points... return error
				return -1;

			dX = m_dCenterX;
			dY = m_dCenterY;

			return 0;
		}
		/// <summary>
		///  Sets the object label coordinate.
		/// </summary>
		public void SetCenter(double dX, double dY)
		{
			m_dCenterX = dX;
			m_dCenterY = dY;

			m_bCenterIsSet = true;
		}
		#endregion Specials

		#region Read Parse

		///**********************************************************************
		///*                     ReadGeometryFromMAPFile()
		///*
		///* Fill the geometry and representative point for the current object
		///* using the offset in the .MAP file previously set with SetFeatureDefnRef()
		///* If poCoordBlock is passed with a valid object then it will be used,
		///* otherwise the block will be read from the .MAP file according to the
		///* offset in the object header.
		///*
		///* This method is normally called from theine ReadFeature() in
		///* ogrtabfile.cpp after the object type had been identified and an object
		///* of the right type instantiated.
		///*
		///* Returns 0 on success, -1 on error.
		///**********************************************************************
		public override int ReadGeometryFromMAPFile(TABMAPFile poMapFile, TABMAPObjHdr poObjHdr, bool bCoordBlockDataOnly, ref TABMAPCoordBlock ppoCoordBlock)
		{
			bool bCompressedCoordsys = false;
			double dX0 = 0.0, dY0 = 0.0, dX1 = 0.0, dY1 = 0.0;

			// these variables are renamed to avoid the abigious between
			// 'TABMapFile::' and 'TABMultiPoint::'.
			int xVar = 0, yVar = 0;
			double doXVar = 0.0, doYVar = 0.0;

			OGRGeometry dstGeometry = null;

			bCompressedCoordsys = poObjHdr.IsCompressedType();

			// Reset coordblock ptr
			TABMAPCoordBlock poBlock = null;

			m_nMapInfoType = poObjHdr.m_nType;

			if (m_nMapInfoType == 53 ||
				m_nMapInfoType == 52 ||
				m_nMapInfoType == 68 ||
				m_nMapInfoType == 67)
			{
				TABMAPObjMultiPoint objMultiPoint = (TABMAPObjMultiPoint)poObjHdr;

				poMapFile.Int2Coordsys(objMultiPoint.m_nMinX, objMultiPoint.m_nMinY, ref dX0, ref dY0);
				poMapFile.Int2Coordsys(objMultiPoint.m_nMaxX, objMultiPoint.m_nMaxY, ref dX1, ref dY1);

				// Fetch symbol definition
				if (!bCoordBlockDataOnly)
				{
					M_NSymbolDefIndex = objMultiPoint.m_nSymbolId;
					poMapFile.ReadSymbolDef(M_NSymbolDefIndex, M_SSymbolDef);
				}

				// Center of multipoint is the label
				// Note: The label coordinates may be modified later by MITAB.
				poMapFile.Int2Coordsys(objMultiPoint.m_nLabelX, objMultiPoint.m_nLabelY,
										ref doXVar, ref doYVar);
				SetCenter(doXVar, doYVar);

				m_nComprOrgX = objMultiPoint.m_nComprOrgX;
				m_nComprOrgY = objMultiPoint.m_nComprOrgY;

				// Fetch Coordinates and create the OGRMultiPoint
				OGRMultiPoint poMultiPoint = new OGRMultiPoint();
				dstGeometry = poMultiPoint;

				if (ppoCoordBlock != null && ppoCoordBlock != null)
					poBlock = ppoCoordBlock;
				else
					poBlock = poMapFile.GetCoordBlock(objMultiPoint.m_nCoordBlockPtr);
				poBlock.SetComprCoordOrigin(m_nComprOrgX, m_nComprOrgY);

				for (int i = 0; i < objMultiPoint.m_nNumPoints; i++)
				{
					if (poBlock.ReadIntCoord(bCompressedCoordsys, ref xVar, ref yVar) != 0)
					{
						CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO, string.Format("Failed reading coordinate data at offset {0}", objMultiPoint.m_nCoordBlockPtr));
						return -1;
					}

					poMapFile.Int2Coordsys(xVar, yVar, ref doXVar, ref doYVar);
					OGRPoint poMultiPointItem = new OGRPoint(doXVar, doYVar);
					if (poMultiPoint.addGeometryDirectly((OGRGeometry)poMultiPointItem) != OGRErr.OGRERR_NONE)
					{
						CPLErrorClass._CPLAssert("false", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
					}
				}
			}
			else
			{
				CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed, string.Format("ReadGeometryFromMAPFile(): unsupported geometry type {0} ({1}2.2x)", m_nMapInfoType, m_nMapInfoType));
				return -1;
			}

			// Set geometries
			SetGeometryDirectly(dstGeometry);

			SetMBR(dX0, dY0, dX1, dY1);

			SetIntMBR(poObjHdr.m_nMinX, poObjHdr.m_nMinY,poObjHdr.m_nMaxX, poObjHdr.m_nMaxY);

			if (ppoCoordBlock != null)
				ppoCoordBlock = poBlock;

			return 0;
		}
		///**********************************************************************
		///*                     WriteGeometryToMAPFile()
		///*
		///* Write the geometry and representative point for the current object
		///* to an object block in the .MAP file and the coord. block ptr in the
		///* .MAP header.  If poCoordBlock is passed with a valid object then it
		///* will be used, otherwise the block will be read from the file.
		///*
		///* The object header, block type, numpoints, center int coord are already set 
		///* as well as symbdef index, coordordsys, which are already available in
		///* poObjHdr.
		///**********************************************************************
		public override int WriteGeometryToMAPFile(TABMAPFile poMapFile, TABMAPObjHdr poObjHdr, bool bCoordBlockDataOnly, ref TABMAPCoordBlock ppoCoordBlock)
		{
			int nStatus = 0, xVar = 0, yVar = 0, i = 0;    // Coordsys related vars

			if (!(m_nMapInfoType == poObjHdr.m_nType))
			{
				CPLErrorClass._CPLAssert("m_nMapInfoType == poObjHdr.m_nType", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
			}

			OGRGeometry geometryref = GetGeometryRef();
			OGRMultiPoint poMultiPoint;

			TABMAPObjMultiPoint objMultiPoint = (TABMAPObjMultiPoint)poObjHdr;

			// Fetch geometry, create the OGRMultiPoint
			if (geometryref != null && GlobalFunction.wkbFlatten((uint)geometryref.getGeometryType()) == OGRwkbGeometryType.wkbMultiPoint)
			{
				poMultiPoint = (OGRMultiPoint)geometryref;
			}
			else
			{
				CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed, "TABMultiPoint: Missing or Invalid Geometry!");
				return -1;
			}

			objMultiPoint.m_nNumPoints = poMultiPoint.getNumGeometries();

			bool bCompressedCoordsys = poObjHdr.IsCompressedType();

			// We will store all coordinates in a temporary buffer, store the number of
			// points in the object header and write it all at once
			TABMAPCoordBlock poBlock;
			if (ppoCoordBlock != null)
				poBlock = ppoCoordBlock;
			else
				poBlock = poMapFile.GetCurCoordBlock();

			// Make sure the coord block is up to date.
			poBlock.StartNewFeature();
			objMultiPoint.m_nCoordBlockPtr = poBlock.GetCurAddress();

			// Tell the coordinate block what type of coordsys and coordinatesorigin we use.
			poBlock.SetComprCoordOrigin(m_nComprOrgX, m_nComprOrgY);

			i = 0;
			nStatus = 0;
			OGRPoint poPoint;
			while (nStatus == 0 && i < objMultiPoint.m_nNumPoints)
			{
				geometryref = poMultiPoint.getGeometryRef(i);
				if (geometryref != null && GlobalFunction.wkbFlatten((uint)geometryref.getGeometryType()) == OGRwkbGeometryType.wkbPoint)
				{
					poPoint = (OGRPoint)geometryref;
					poMapFile.Coordsys2Int(poPoint.getX(), poPoint.getY(), ref xVar, ref yVar, (false)); // check bounds?

					// Use first point as label
					if (i == 0)
					{
						objMultiPoint.m_nLabelX = xVar;
						objMultiPoint.m_nLabelY = yVar;
					}
					if ((nStatus = poBlock.WriteIntCoord(xVar, yVar, (bCompressedCoordsys))) != 0)
						return nStatus;
					i++;   // next point please
				}
				else
				{
					CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed, "TABMultiPoint: Invalid Geometry, expecting OGRPoint!");
					return -1;
				}
			}

			objMultiPoint.m_nComprOrgX = m_nComprOrgX;
			objMultiPoint.m_nComprOrgY = m_nComprOrgY;

			// Size of point data
			objMultiPoint.m_nCoordDataSize = poBlock.GetFeatureDataSize();

			// Object MBR 
			objMultiPoint.SetMBR(m_nXMin, m_nYMin, m_nXMax, (m_nYMax));

			// label position
			double dX1 = 0.0, dY1 = 0.0;
			if (GetCenter(ref dX1, ref dY1) != -1)
				poMapFile.Coordsys2Int(dX1, dY1, ref objMultiPoint.m_nLabelX,
										ref objMultiPoint.m_nLabelY,
										((objMultiPoint.m_nLabelY != 0) ? true : false));

			// Symbol definition are stored in a separate block that is used by multiple
			// objects that share the same symbol style.  poMapFile->WriteSymbolDef() will
			// find if the needed symbol definition block already exists and add a new block
			// if needed.
			// We do not rewrite Symbol def stuff for each feature only once
			// (otherwise the feature data pointers get messed up)
			if (!bCoordBlockDataOnly)
			{
				M_NSymbolDefIndex = poMapFile.WriteSymbolDef(M_SSymbolDef);
				objMultiPoint.m_nSymbolId = (byte)M_NSymbolDefIndex;
			}

			if (CPLErrorClass.CPLGetLastErrorNo() != 0)
				return -1;

			// Store pointer to coordblock in the mapfile header if it is being used
			// otherwise let the caller do it.
			if (ppoCoordBlock != null)
				ppoCoordBlock = poBlock;

			return 0;
		}
		///**********************************************************************
		///*                     ReadGeometryFromMIFFile()
		///* Fill the geometry and representative point for the current object
		///* using data in the passed text file object.
		///*
		///* The MIDDataFile pointer points to a slightly modified version of the
		///* .MID file opened in TABFile::Open() after the field defs have been read:
		///*
		///* We use it to read the geometry part in the object definition in the
		///* .MIF file using the methods provided by the MIDDATAFile class:
		///*
		///* Returns 0 on success, -1 on error.
		///**********************************************************************
		public override int ReadGeometryFromMIFFile(MIDDATAFile fp)
		{
			string pszLine;
			OGRPoint poPoint;
			OGRMultiPoint poMultiPoint;
			List<string> papszToken;
			OGREnvelope sEnvelope = new OGREnvelope();

			papszToken = CPLString.CSLTokenizeString2(fp.GetLastLine(), " \t", CSLT_HONOURSTRINGS);
			if (CPLString.CSLCount(papszToken) != 2)
			{
				papszToken.Clear();
				return -1;
			}

			int numPoints = Convert.ToInt32(papszToken[1]);

			poMultiPoint = new OGRMultiPoint();

			papszToken.Clear();
			papszToken = null;

			double dX, dY;
			int i;
			dX = dY = 0.0;
			for (i = 0; i < numPoints; i++)
			{
				pszLine = fp.GetLine();

				papszToken = CPLString.CSLTokenizeString2(fp.GetLastLine(), " \t", CSLT_HONOURSTRINGS);
				if (CPLString.CSLCount(papszToken) != 2)
				{
					papszToken.Clear();
					papszToken = null;
					return -1;
				}

				dX = fp.GetXTrans(Convert.ToDouble(papszToken[0], System.Globalization.CultureInfo.InvariantCulture));
				dY = fp.GetYTrans(Convert.ToDouble(papszToken[1], System.Globalization.CultureInfo.InvariantCulture));

				poPoint = new OGRPoint(dX, dY);
				if (poMultiPoint.addGeometryDirectly(poPoint) != OGRErr.OGRERR_NONE)
				{
					CPLErrorClass._CPLAssert("false", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
				}

				// Use first point as label
				if (i == 0)
				{
					SetCenter(dX, dY);
				}
				papszToken.Clear();
				papszToken = null;
			}

			// Add the multipoint object to the feature
			if (SetGeometryDirectly(poMultiPoint) != OGRErr.OGRERR_NONE)
			{
				CPLErrorClass._CPLAssert("false", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
			}
			poMultiPoint.getEnvelope(sEnvelope);
			SetMBR(sEnvelope.MinX, sEnvelope.MinY, sEnvelope.MaxX, (sEnvelope.MaxY));

			// Read pen/brush/symbol clauses if available
			while ((pszLine = fp.GetLine()) != null && fp.IsValidFeature(pszLine) == false)
			{
				papszToken = CPLString.CSLTokenizeStringComplex(pszLine, " ,()\t", true, false);
				if (CPLString.CSLCount(papszToken) == 4 &&
					GlobalFunction.EQUAL(papszToken[0], "SYMBOL"))
				{
					SetSymbolNo((short)Convert.ToInt32(papszToken[1]));
					SetSymbolColor(Convert.ToInt32(papszToken[2]));
					SetSymbolSize((short)Convert.ToInt32(papszToken[3]));
				}
				papszToken.Clear();
				papszToken = null;
			}
			return 0;
		}
		///**********************************************************************
		///*                     WriteGeometryToMIFFile()
		///*
		///* Write out the geometry part for the current object to the passed object.
		///* 
		///* Returns 0 on success, -1 on error.
		///**********************************************************************
		public override int WriteGeometryToMIFFile(MIDDATAFile fp)
		{
			OGRGeometry geometryref = GetGeometryRef();
			if (geometryref != null && GlobalFunction.wkbFlatten((uint)geometryref.getGeometryType()) == OGRwkbGeometryType.wkbMultiPoint)
			{
				OGRMultiPoint poMultiPoint = (OGRMultiPoint)geometryref;
				int numPoints = poMultiPoint.getNumGeometries();
				fp.WriteLine("MultiPoint %d\n", numPoints);
				OGRPoint poPoint;
				for (int i = 0; i < numPoints; i++)
				{
					geometryref = poMultiPoint.getGeometryRef(i);
					if (geometryref != null && GlobalFunction.wkbFlatten((uint)geometryref.getGeometryType()) == OGRwkbGeometryType.wkbPoint)
					{
						poPoint = (OGRPoint)geometryref;
						fp.WriteLine("%.15g %.15g\n", poPoint.getX(), poPoint.getY());
					}
					else
					{
						CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed, "TABMultiPoint: Missing or Invalid Geometry!");
						return -1;
					}
				}

				fp.WriteLine("    Symbol (%d,%d,%d)\n", GetSymbolNo(), GetSymbolColor(), GetSymbolSize());
			}
			return 0;
		}
		///**********************************************************************
		///*                   DumpMIF()
		///*
		///* This method sends a dump of the feature geometry in a format
		///* quite similar to the .MIF format to the output stream specified (fpOut)
		///* If fpOut == NULL then output goes to stdout.
		///* A complete .MIF file can be created by simply calling the DumpMIF()
		///* method of each feature after the header was written.  The method writes
		///* a trailing LF after the object definition.
		///*
		///* This method is used mostly in debugging and this version supports
		///* POINT, LINE, PLINE and REGION only, but the méthod can be extended to
		///* support all feature types eventually.
		///*
		///* A few examples:
		///*    POINT -97.56140 49.8336
		///*      Symbol (35,0,12)
		///* --------------------------------------------
		///*     LINE -97.5568 49.6593 -97.2553 49.8573
		///*      Pen (2,2,0)
		///* --------------------------------------------
		///*    PLINE 6
		///*    -49.64 123.64 
		///*    -49.36 432.383 
		///*    143.947 421.324 
		///*    200.342 120.932 
		///*    114.332 32.3273 
		///*    -49.64 123.64 
		///*      Smooth
		///*      Pen (2,2,0)
		///* --------------------------------------------
		///*    REGION 2
		///*      5
		///*        -97.5568 49.6593
		///*        -97.2553 49.8573
		///*        -97.5088 49.8336
		///*        -97.5568 49.6593
		///*        -97.5568 49.6593
		///*      3
		///*        -97.4425 49.7624
		///*        -97.3806 49.7938
		///*        -97.3859 49.741
		///*    Pen (2,2,0)
		///*      Brush (2,16777215,16777215)
		///* --------------------------------------------
		///* 
		///**********************************************************************
		public override void DumpMIF(Stream fsOut)
		{
			OGRGeometry poGeom;
			OGRMultiPoint poMPoint;
			StreamWriter fpOut;

			if (fsOut == null)
				fpOut = new StreamWriter(Console.OpenStandardOutput());
			else
				fpOut = new StreamWriter(fsOut);

			poGeom = GetGeometryRef();
			if (poGeom != null && GlobalFunction.wkbFlatten((uint)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbMultiPoint)
				poMPoint = (OGRMultiPoint)poGeom;
			else
			{
				CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed, "TABMultiPoint: Missing or Invalid Geometry!");
				return;
			}

			fpOut.Write("MULTIPOINT {0}\n", poMPoint.getNumGeometries());
			for (int i = 0; i < poMPoint.getNumGeometries(); i++)
			{
				poGeom = poMPoint.getGeometryRef(i);
				if (poGeom != null && GlobalFunction.wkbFlatten((uint)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbPoint)
				{
					OGRPoint poPoint = (OGRPoint)poGeom;
					fpOut.Write("  {0,15} {1,15}\n", poPoint.getX(), poPoint.getY());
				}
				else
				{
					CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed, "TABMultiPoint: Invalid Geometry, expecting OGRPoint!");
					return;
				}
			}

			// Dump Symbol def 
			fpOut.Flush();
			DumpSymbolDef(fsOut);

			// Dump optional center values ( point label coordinates )
			if (m_bCenterIsSet)
				fpOut.Write("Center {0,15} {1,15}\n", m_dCenterX, m_dCenterY);

			fpOut.Flush();

		}
		#endregion Read Parse

		private const int CSLT_HONOURSTRINGS = 1;
		private const int CSLT_ALLOWEMPTYTOKENS = 2;
		private const int CSLT_PRESERVEQUOTES = 4;
		private const int CSLT_PRESERVEESCAPES = 8;

		private bool m_bCenterIsSet;
		private double m_dCenterX;
		private double m_dCenterY;
	}               // TABMultiPoint

	/*=====================================================================
 * class TABMAPCoordBlock
 *====================================================================*/

	class TABMAPCoordBlock : TABRawBinBlock
	{
		public TABMAPCoordBlock(TABAccess eAccessMode)
			: base(eAccessMode, true)
		{
			m_nComprOrgX = m_nComprOrgY = m_nNextCoordBlock = m_numDataBytes = 0;
			m_nMinX = 1000000000;
			m_nMinY = 1000000000;
			m_nMaxX = -1000000000;
			m_nMaxY = -1000000000;
			m_nFeatureXMin = 1000000000;
			m_nFeatureYMin = 1000000000;
			m_nFeatureXMax = -1000000000;
			m_nFeatureYMax = -1000000000;
			m_numBlocksInChain = 1;
			m_poBlockManagerRef = null;
			m_nTotalDataSize = 0;
			m_nFeatureDataSize = 0;
		}

		public override int InitBlockFromData(byte[] pabyBuf, int nBlockSize, int nSizeUsed, bool bMakeCopy, FileStream fsSrc, int nOffset)
		{
			int nStatus = base.InitBlockFromData(pabyBuf, nBlockSize, nSizeUsed, bMakeCopy, fsSrc, nOffset);
			if (nStatus != 0)
				return nStatus;

			if (m_nBlockType != 3)
			{
				CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO, "InitBlockFromData(): Invalid Block Type: got {0} expected {1}", m_nBlockType, 3);
				m_pabyBuf = null;
				return -1;
			}

			GotoByteInBlock(2);
			m_numDataBytes = ReadInt16();
			m_nNextCoordBlock = ReadInt32();
			m_nSizeUsed = m_numDataBytes + MAP_COORD_HEADER_SIZE;

			GotoByteInBlock(MAP_COORD_HEADER_SIZE);

			return 0;
		}

		public override int InitNewBlock(FileStream fsSrc, int nBlockSize, int nFileOffset)
		{
			CPLErrorClass.CPLErrorReset();

			if (base.InitNewBlock(fsSrc, nBlockSize, nFileOffset) != 0)
				return -1;

			m_nNextCoordBlock = 0;
			m_numDataBytes = 0;
			m_nMinX = 1000000000;
			m_nMinY = 1000000000;
			m_nMaxX = -1000000000;
			m_nMaxY = -1000000000;

			// Warning : Should	we	make sure nBlockSize	is the current block size?
			if (m_eAccess != TABAccess.TABRead)
			{
				GotoByteInBlock(0);
				WriteInt16(3);
				WriteInt16(0);
				WriteInt32(0);
			}

			if (CPLErrorClass.CPLGetLastErrorType() == CPLErrEnum.CE_Failure)
				return -1;

			return 0;
		}

		public override int CommitToFile()
		{
			int nStatus = 0;
			CPLErrorClass.CPLErrorReset();

			if (m_pabyBuf == null)
			{
				CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed, "CommitToFile(): Block has not been initialized yet!");
				return -1;
			}

			GotoByteInBlock(0);

			WriteInt16(3);
			WriteInt16((short)(m_nSizeUsed - MAP_COORD_HEADER_SIZE));
			WriteInt32(m_nNextCoordBlock);

			if (CPLErrorClass.CPLGetLastErrorType() == CPLErrEnum.CE_Failure)
				nStatus = CPLErrorClass.CPLGetLastErrorNo();

			if (nStatus == 0)
				nStatus = base.CommitToFile();
			return nStatus;
		}

		public override int GetBlockClass()
		{
			return 3;
		}

		public void SetMAPBlockManagerRef(TABBinBlockManager poBlockManager)
		{
			m_poBlockManagerRef = poBlockManager;
		}

		public override int ReadBytes(int numBytes, byte[] pabyDstBuf)
		{
			int nStatus;

			if (m_pabyBuf != null && m_nCurPos >= m_numDataBytes + MAP_COORD_HEADER_SIZE &&
					m_nNextCoordBlock > 0)
			{
				// We're at the end of the current buffer (or past it), but there are 
				// more coord blocks, so follow the chain...
				if ((nStatus = GotoByteInFile(m_nNextCoordBlock, true, false)) != 0)
				{
					return nStatus;
				}

				GotoByteInBlock(MAP_COORD_HEADER_SIZE);

				m_numBlocksInChain++;
			}

			if (m_pabyBuf != null && m_nCurPos < m_numDataBytes + MAP_COORD_HEADER_SIZE &&
						m_nCurPos + numBytes > m_numDataBytes + MAP_COORD_HEADER_SIZE && m_nNextCoordBlock > 0)
			{
				// Data to read is spanning multiple blocks ... split read op.
				int nBytesToReadNow = m_numDataBytes + MAP_COORD_HEADER_SIZE - m_nCurPos;
				int nBytesToReadAfter;
				nStatus = base.ReadBytes(nBytesToReadNow, pabyDstBuf);
				if (nStatus == 0)
				{
					nBytesToReadAfter = numBytes - nBytesToReadNow;
					byte[] pabyTmpDstBuf = new byte[nBytesToReadAfter];
					nStatus = ReadBytes(nBytesToReadAfter, pabyTmpDstBuf);

					if (pabyDstBuf != null && pabyTmpDstBuf != null &&
						pabyDstBuf.Length >= nBytesToReadAfter && pabyTmpDstBuf.Length >= nBytesToReadAfter)
					{
						System.Buffer.BlockCopy(pabyTmpDstBuf, 0, pabyDstBuf, nBytesToReadNow, nBytesToReadAfter);
					}
				}
				return nStatus;
			}
			else
			{
				return base.ReadBytes(numBytes, pabyDstBuf);
			}
		}

		public override int WriteBytes(int nBytesToWrite, byte[] pabySrcBuf)
		{
			if (m_eAccess == TABAccess.TABRead)
			{
				CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO, "WriteBytes(): Block does not support write operations.");
				return -1;
			}

			if (m_poBlockManagerRef != null &&
						m_nBlockSize - m_nCurPos < nBytesToWrite)
			{
				// We're too close from the end of the block ... we need to write the
				// remainder of this block (if any), start a new block and keep writing there
				if (nBytesToWrite <= m_nBlockSize - MAP_COORD_HEADER_SIZE)
				{
					// The amount of data demanded fits in a single block
					// Fetch an existing next block (if found in free blocks list) or 
					// get new one at the end of the file

					if (m_nNextCoordBlock != 0) // Were we already writing to the next block?
					{
						if (m_eAccess != TABAccess.TABReadWrite)
							CPLErrorClass._CPLAssert("m_eAccess == FileAccess.ReadWrite", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
						if (CommitToFile() != 0 ||
							ReadFromFile(m_fs, m_nNextCoordBlock, m_nBlockSize) != 0)
						{
							return -1;
						}
					}
					else // Need to allocate a new block
					{
						int nNewBlockAddress = m_poBlockManagerRef.AllocNewBlock();
						SetNextCoordBlock(nNewBlockAddress);
						if (CommitToFile() != 0 ||
							InitNewBlock(m_fs, m_nBlockSize, nNewBlockAddress) != 0)
						{
							return -1;
						}
						m_numBlocksInChain++;
					}
				}
				else
				{
					// Data to write spans multiple blocks...
					int nStatus = 0;
					while (nStatus == 0 && nBytesToWrite > 0)
					{
						int nBytes = m_nBlockSize - MAP_COORD_HEADER_SIZE;
						if (m_nBlockSize - m_nCurPos > 0)
							nBytes = m_nBlockSize - m_nCurPos;

						nBytes = (nBytes < nBytesToWrite) ? nBytes : nBytesToWrite;

						nStatus = base.WriteBytes(nBytes, pabySrcBuf);
						nBytesToWrite -= nBytes;

						// move to next src byte
						byte[] pabyTmpSrcBuf = new byte[pabySrcBuf.Length - nBytes];
						if (pabyTmpSrcBuf != null && pabySrcBuf != null && pabyTmpSrcBuf.Length >= pabySrcBuf.Length - nBytes && pabySrcBuf.Length >= pabySrcBuf.Length - nBytes)
							System.Array.Copy(pabySrcBuf, nBytes, pabyTmpSrcBuf, 0, pabySrcBuf.Length - nBytes);
						pabySrcBuf = pabyTmpSrcBuf;
					}
					return nStatus;
				}
			}

			// If we are past the MAP_COORD_HEADER_SIZE then track the size of data written
			// The first MAP_COORD_HEADER_SIZE bytes correspond to the Coord block header.
			if (m_nCurPos >= MAP_COORD_HEADER_SIZE)
			{
				m_nTotalDataSize += nBytesToWrite;
				m_nFeatureDataSize += nBytesToWrite;
			}

			// Data will fit in current block, so just call the base class
			return base.WriteBytes(nBytesToWrite, pabySrcBuf);
		}

		public void SetComprCoordOrigin(int nX, int nY)
		{
			m_nComprOrgX = nX;
			m_nComprOrgY = nY;
		}

		public int ReadIntCoord(bool bCompressed, ref int nX, ref int nY)
		{
			/* -------------------------------------------------------------
			 * Read a pair of integer coordinates stored in the format defined
			 * by m_bCoordType: if TABCMTCompressed then coordinate values are
			 * stored on 16 bits relatively to the origin defined in the header.
			 * if TABCMTUncompressed we read 32 bits coordinates directly.
			 * ------------------------------------------------------------*/
			if (bCompressed)
			{
				nX = m_nComprOrgX + ReadInt16();
				nY = m_nComprOrgY + ReadInt16();
			}
			else
			{
				nX = ReadInt32();
				nY = ReadInt32();
			}

			if (CPLErrorClass.CPLGetLastErrorType() == CPLErrEnum.CE_Failure)
				return -1;

			return 0;
		}

		public int ReadIntCoords(bool bCompressed, int numCoordPairs,
					  int[] panXY)
		{
			/* -------------------------------------------------------------
			 * Bulk read of several pairs of integer coordinates in TAB format
			 * ------------------------------------------------------------*/
			int i;
			int nNumValues = numCoordPairs * 2;

			if (bCompressed)
			{
				for (i = 0; i < nNumValues; i += 2)
				{
					panXY[i] = m_nComprOrgX + ReadInt16();
					panXY[i + 1] = m_nComprOrgY + ReadInt16();
					if (CPLErrorClass.CPLGetLastErrorType() != CPLErrEnum.CE_None)
						return -1;
				}
			}
			else
			{
				for (i = 0; i < nNumValues; i += 2)
				{
					panXY[i] = ReadInt32();
					panXY[i + 1] = ReadInt32();
				}
			}

			return 0;
		}

		public int ReadCoordSecHdrs(bool bCompressed, int nVersion, int numSections,
							  TABMAPCoordSecHdr[] pasHdrs, ref int numVerticesTotal)
		{
			/* -------------------------------------------------------------
			 * Read Coord. section headers into the supplied array.
			 * numSections should be set prior to calling this method.
			 * 
			 * Returns 0 on success, or -1 on error.
			 * 
			 * ------------------------------------------------------------*/
			CPLErrorClass.CPLErrorReset();
			int i;
			numVerticesTotal = 0;

			if (numSections > 0 && (pasHdrs == null || numSections > pasHdrs.Length))
			{
				CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed,
										"Invalid number of MULTIPLINE/REGION sections.");
				return -1;
			}

			// 650 Ranges files have 32 bit number of vertices per section
			// 800 files have 32 bit number of holes per section
			int numHeaderBytes;
			if (nVersion < 450)
				numHeaderBytes = 24 * numSections;
			else
				numHeaderBytes = 28 * numSections;

			for (i = 0; i < numSections; i++)
			{
				if (nVersion >= 450)
					pasHdrs[i].numVertices = ReadInt32();
				else
					pasHdrs[i].numVertices = ReadInt16();

				if (nVersion >= 800)
					pasHdrs[i].numHoles = ReadInt32();
				else
					pasHdrs[i].numHoles = ReadInt16();

				// Section MBR
				ReadIntCoord(bCompressed, ref pasHdrs[i].nXMin, ref pasHdrs[i].nYMin);
				ReadIntCoord(bCompressed, ref pasHdrs[i].nXMax, ref pasHdrs[i].nYMax);
				pasHdrs[i].nDataOffset = ReadInt32();
				if (CPLErrorClass.CPLGetLastErrorType() != CPLErrEnum.CE_None)
					return -1;

				if (pasHdrs[i].numVertices < 0 ||
					numVerticesTotal > int.MaxValue - pasHdrs[i].numVertices)
				{
					CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed,
											"Corrupt file: invalid number of vertices in MULTIPLINE/REGION section.");
					return -1;
				}

				// Also keep track of total number of vertices
				numVerticesTotal += pasHdrs[i].numVertices;

				// Convert nDataOffset to number of vertices from start of PLINE object
				pasHdrs[i].nVertexOffset = (pasHdrs[i].nDataOffset - numHeaderBytes) / 8;
			}

			// Now that we know numVerticesTotal, let's do some validation
			for (i = 0; i < numSections; i++)
			{
				if (pasHdrs[i].nVertexOffset < 0 ||
					pasHdrs[i].nVertexOffset > numVerticesTotal - pasHdrs[i].numVertices)
				{
					CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed,
											"Unsupported case or corrupt file: MULTIPLINE/REGION object vertices do not appear to be grouped together.");
					return -1;
				}
			}

			return 0;

		}
		public int WriteCoordSecHdrs(int nVersion, int numSections,
							  TABMAPCoordSecHdr[] pasHdrs, bool bCompressed)
		{
			/* -------------------------------------------------------------
			 * Write the Coord. section headers
			 * 
			 * Returns 0 on success, -1 if an error occured.
			 * ------------------------------------------------------------*/

			CPLErrorClass.CPLErrorReset();

			for (int i = 0; i < numSections; i++)
			{
				if (nVersion >= 450)
					WriteInt32(pasHdrs[i].numVertices);
				else
					WriteInt16((short)pasHdrs[i].numVertices);

				if (nVersion >= 800)
					WriteInt32(pasHdrs[i].numHoles);
				else
					WriteInt16((short)pasHdrs[i].numHoles);

				WriteIntCoord(pasHdrs[i].nXMin, pasHdrs[i].nYMin, bCompressed);
				WriteIntCoord(pasHdrs[i].nXMax, pasHdrs[i].nYMax, bCompressed);
				WriteInt32(pasHdrs[i].nDataOffset);

				if (CPLErrorClass.CPLGetLastErrorType() == CPLErrEnum.CE_Failure)
					return -1;
			}

			return 0;
		}

		public void SetNextCoordBlock(int nNextCoordBlockAddress)
		{
			m_nNextCoordBlock = nNextCoordBlockAddress;
		}

		public int GetNextCoordBlock()
		{
			return m_nNextCoordBlock;
		}

		public int WriteIntCoord(int nX, int nY, bool bCompressed)
		{
			/* -------------------------------------------------------------
			 * Write a pair of integer coordinates in the format defined
			 * by m_bCoordType: if TABCMTCompressed then coordinate values are
			 * stored on 16 bits relatively to the origin defined in the header.
			 * if TABCMTUncompressed we write 32 bits coordinates directly.
			 * ------------------------------------------------------------*/
			if (!bCompressed && (WriteInt32(nX) != 0 || WriteInt32(nY) != 0) ||
				bCompressed && (WriteInt16((short)(nX - m_nComprOrgX)) != 0 ||
								WriteInt16((short)(nY - m_nComprOrgY)) != 0))
			{
				return -1;
			}

			// Keep track of object MBR
			if (nX < m_nMinX)
				m_nMinX = nX;
			if (nX > m_nMaxX)
				m_nMaxX = nX;
			if (nY < m_nMinY)
				m_nMinY = nY;
			if (nY > m_nMaxY)
				m_nMaxY = nY;

			// Keep track of current feature's MBR
			if (nX < m_nFeatureXMin)
				m_nFeatureXMin = nX;
			if (nX > m_nFeatureXMax)
				m_nFeatureXMax = nX;
			if (nY < m_nFeatureYMin)
				m_nFeatureYMin = nY;
			if (nY > m_nFeatureYMax)
				m_nFeatureYMax = nY;

			return 0;
		}

		public int GetNumBlocksInChain()
		{
			return m_numBlocksInChain;
		}

		public void SeekEnd()
		{
			m_nCurPos = m_nSizeUsed;
		}

		public void StartNewFeature()
		{
			m_nFeatureDataSize = 0;
			m_nFeatureXMin = 1000000000;
			m_nFeatureYMin = 1000000000;
			m_nFeatureXMax = -1000000000;
			m_nFeatureYMax = -1000000000;
		}

		public int GetFeatureDataSize()
		{
			return m_nFeatureDataSize;
		}

		/*----------------------------------------------------------------------
		 *        All methods that follow are data members and their accessors
		 *---------------------------------------------------------------------*/
		private const int MAP_COORD_HEADER_SIZE = 8;

		// Size of the .map block data portion
		protected int m_numDataBytes;
		// Pointer to next block containing coords, in chain... or 0 if last.
		protected int m_nNextCoordBlock;

		// count of mapcoord block in chain
		protected int m_numBlocksInChain;
		// Origin of the coordinates to use with compressed coords stored in the
		// current object block.
		protected int m_nComprOrgX, m_nComprOrgY;

		// MBR of all coordinates in the current object block.
		protected int m_nMinX, m_nMinY, m_nMaxX, m_nMaxY;

		// allow for block overflow protection
		protected TABBinBlockManager m_poBlockManagerRef;

		// records how much data has been written to the file object
		protected int m_nTotalDataSize;
		protected int m_nFeatureDataSize;

		// used to temporarily keep the feature's MBR (used when splitting blocks)
		protected int m_nFeatureXMin, m_nFeatureYMin, m_nFeatureXMax, m_nFeatureYMax;
	}                    // TABMAPCoordBlock

}             // namespace DalreNia.CalteTo.Core

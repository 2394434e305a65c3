/*
 * Exposes a MapInfo TAB/MIF dataset library as flat, handle-style calls: mitab_c_open or
 * mitab_c_create returns an IMapInfoFile that the caller passes back into every later dataset
 * call, and feature calls take a TABFeature built against that dataset's layer definition. Writing
 * follows a fixed order: create the dataset, add fields, create a feature, fill its geometry with
 * mitab_c_set_points or mitab_c_set_arc, set fields and style, then call mitab_c_write_feature.
 * Reading walks ids from mitab_c_next_feature_id and gets cloned features. Projection, datum and
 * affine accessors copy fixed-size arrays between TABProjInfo and caller arrays. The _vb variants
 * cut strings to a caller length and return that length.
 */
namespace DalreNia.CalteTo.Core
{
	using System;
	using System.IO;

	/// <summary>
	/// Holds no instance fields, so every method works only on its arguments and on the library
	/// objects they reference.
	/// </summary>
	internal class MitabAPI
	{
		/// <summary>
		/// Returned unchanged by mitab_c_getlibversion; nothing else in the class reads it.
		/// </summary>
		static public readonly int MITAB_VERSION_INT = 1007000;

		/// <summary>
		/// The constructor is private, so callers outside the class reach the methods only through
		/// mitapi.
		/// </summary>
		private MitabAPI()
		{
		}

		/// <summary>
		/// The single shared instance; since the class has no state, sharing it between callers
		/// shares nothing but the library's own global state.
		/// </summary>
		static public readonly MitabAPI mitapi = new MitabAPI();

		// mitab/mitab_capi.h
		public int mitab_c_getlibversion()
		{
			// Returns the constant and never asks the library for its version.
			return MITAB_VERSION_INT;
		} // mitab_c_getlibversion

		public int mitab_c_getlasterrorno()
		{
			// Reads the error number kept by CPLErrorClass, which is how a caller can learn why
			// mitab_c_open or mitab_c_create returned null after they installed the quiet handler.
			return CPLErrorClass.CPLGetLastErrorNo();
		} // mitab_c_getlasterrorno

		public IMapInfoFile mitab_c_open(string pszFilename, System.Text.Encoding encoding)
		{
			// reimplementation of
			// public static int mitab_c_open(string pszFilename,  NumberRef hFile)

			CPLErrorClass.CPLSetErrorHandler(new CPLErrorHandler(CPLErrorClass.CPLQuietErrorHandler));
			// The quiet error handler is installed before the open so that errors raised while
			// opening go to it, and nothing here restores the previous handler afterwards. The
			// encoding and the false flag are passed straight to SmartOpen, which decides what
			// kind of dataset object to return.
			return IMapInfoFile.SmartOpen(pszFilename, false, encoding);
		} // mitab_c_open

		/// <summary>
		/// Closes the dataset; the handle must not be null, because Close is called on it without a
		/// check.
		/// </summary>
		public void mitab_c_close(IMapInfoFile handle)
		{
			{
				IMapInfoFile tempObject_8;
				tempObject_8 = handle;
				tempObject_8.Close();
				// Clearing the local copy does not touch the caller's reference, which still
				// points at the closed dataset and should not be used for further calls.
				tempObject_8 = null;
			}
		} // mitab_c_close

		/// <summary>
		/// Any zero value among north, south, east and west is allowed, but bounds are applied only
		/// when at least one of the four is nonzero.
		/// </summary>
		public IMapInfoFile mitab_c_create(string filename, string mif_or_tab, string mif_projection, double north, double south, double east, double west, System.Text.Encoding encoding)
		{
			// reimplementation of
			// static int mitab_c_create(string filename,
			//				   string mif_or_tab, string mif_projection,
			//				  double north, double south, double east, double west, 
			//				  NumberRef hFile)

			IMapInfoFile dataset = null;

			// Installed here as in mitab_c_open, so failures while creating are also reported only
			// through mitab_c_getlasterrorno.
			CPLErrorClass.CPLSetErrorHandler(new CPLErrorHandler(CPLErrorClass.CPLQuietErrorHandler));

			// Is this a mif file or a tab file?
			if (null == mif_or_tab || string.Compare(mif_or_tab, "mif", true) != 0)
			{
				// Instantiate a TABFile
				dataset = new TABFile();
				// A null mif_or_tab or any string other than "mif" (compared case-insensitively)
				// selects TABFile: "MIF" or "mif" gives a MIFFile, while "tab", "" or "xyz" all
				// give a TABFile.
				dataset.Encoding = encoding;
			}
			else
			{
				// Instantiate a MIFFile
				dataset = new MIFFile();
				dataset.Encoding = encoding;
			}

			// Assigned once more after the branch so that both file kinds carry the requested
			// encoding before Open runs.
			dataset.Encoding = encoding;

			// This always has to be a new file
			if (0 != dataset.Open(filename, FileAccess.Write, false))
			{
				// Open reports failure with any nonzero status; the half-opened dataset is closed
				// and null returned, so the caller never gets a dataset that failed to open.
				dataset.Close();
				return null;
			}

			// Set the mif coordinate system if needed
			if (null != mif_projection && (0 < mif_projection.Length))
			{
				// A null or empty projection string leaves the coordinate system unset; otherwise
				// it is applied right after the open and before any bounds.
				dataset.SetMIFCoordSys(mif_projection);
			}

			// Set bounds if required (if any value is non-zero)
			if (north != 0.0 || south != 0.0 || east != 0.0 || west != 0.0)
				dataset.SetBounds(west, south, east, north);

			// The bounds above go to SetBounds as west, south, east, north, that is minimum x,
			// minimum y, maximum x, maximum y; for example north 50, south 40, east 10, west 0
			// becomes SetBounds(0, 40, 10, 50).
			return dataset;
		} // mitab_c_create

		public int mitab_c_set_quick_spatial_index_mode(IMapInfoFile dataset)
		{
			IMapInfoFile tempDataset_13;
			tempDataset_13 = dataset;
			// Turns quick spatial index mode on; there is no way to turn it off through this
			// class, and the library's status is returned unchanged.
			int returnVal = tempDataset_13.SetQuickSpatialIndexMode(true);
			return returnVal;
		} // mitab_c_set_quick_spatial_index_mode

		/// <summary>
		/// Returns the index of the new field, or -1 when AddFieldNative fails.
		/// </summary>
		public int mitab_c_add_field(IMapInfoFile dataset, string field_name, TABFieldType field_type, int width, int precision, bool indexed, bool unique)
		{
			IMapInfoFile tempDataset_15;
			tempDataset_15 = dataset;
			// On success the new field is taken to be the last one: a dataset with two fields gets
			// a third, the count becomes 3, and 2 is returned.
			if (-1 == tempDataset_15.AddFieldNative(field_name, field_type, width, precision, indexed, unique))
				return -1;
			else
				return tempDataset_15.GetLayerDefn().GetFieldCount() - 1;
		} // mitab_c_add_field

		public void mitab_c_destroy_feature(TABFeature feature)
		{
			// Assigning null changes only this method's copy of the reference; the feature is
			// released only when no other reference to it remains.
			feature = null;
		} // mitab_c_destroy_feature

		public int mitab_c_next_feature_id(IMapInfoFile handle, int last_feature_id)
		{
			IMapInfoFile tempHandle_17;
			tempHandle_17 = handle;
			// The returned id is fed back as last_feature_id on the next call to step through the
			// dataset's features one by one.
			int _mitab_c_next_feature_id = tempHandle_17.GetNextFeatureId(last_feature_id);
			return _mitab_c_next_feature_id;
		} // mitab_c_next_feature_id

		public TABFeature mitab_c_read_feature(IMapInfoFile handle, int feature_id)
		{
			// Returns null when GetFeatureRef finds no feature for feature_id; only a found
			// feature is cloned.
			TABFeature feature = null;
			IMapInfoFile tempHandle_25;
			tempHandle_25 = handle;
			// Get the feature
			feature = tempHandle_25.GetFeatureRef(feature_id);

			// Clone the feature to avoid having it destroyed with the dataset
			if (!(null == feature))
			{
				// The clone is what the caller receives, so changes to it do not touch the object
				// the dataset handed out.
				feature = feature.CloneTABFeature(null);
			}

			return feature;
		} // mitab_c_read_feature

		public bool mitab_c_write_feature(IMapInfoFile handle, TABFeature feature)
		{
			IMapInfoFile tempHandle_29;
			tempHandle_29 = handle;
			TABFeature tempFeature_29;
			tempFeature_29 = feature;
			int tempSetFeature_29;
			// The feature is passed with -1 as its id; only a -1 result from SetFeature counts as
			// failure, and every other status becomes true.
			tempSetFeature_29 = tempHandle_29.SetFeature(tempFeature_29, -1);
			if (-1 == tempSetFeature_29)
				return false;
			return true;
		} // mitab_c_write_feature

		/// <summary>
		/// feature_type is compared with each TABFeatureClass value cast to int; a value that
		/// matches none of them leaves the feature null, and null is returned.
		/// </summary>
		public TABFeature mitab_c_create_feature(IMapInfoFile handle, int feature_type)
		{
			IMapInfoFile tempHandle_31;
			tempHandle_31 = handle;
			TABFeature feature = null;
			if (null == tempHandle_31.GetLayerDefn())
			{
				// A dataset without a layer definition gets one integer field named "NDX", width
				// 10 and precision 0, so that the feature constructors below receive a definition
				// rather than null.
				tempHandle_31.AddFieldNative("NDX", TABFieldType.TABFInteger, 10, 0, false, false);
			}
			if (feature_type == (int)TABFeatureClass.TABFCNone)
				feature = new TABFeature(tempHandle_31.GetLayerDefn());
			else if (feature_type == (int)TABFeatureClass.TABFCPoint)
				feature = new TABPoint(tempHandle_31.GetLayerDefn());
			else if (feature_type == (int)TABFeatureClass.TABFCFontPoint)
				feature = new TABFontPoint(tempHandle_31.GetLayerDefn());
			else if (feature_type == (int)TABFeatureClass.TABFCCustomPoint)
				feature = new TABCustomPoint(tempHandle_31.GetLayerDefn());
			else if (feature_type == (int)TABFeatureClass.TABFCText)
			{
				TABText tf3;
				tf3 = new TABText(tempHandle_31.GetLayerDefn());
				// Text features start with a placeholder string; mitab_c_set_text replaces it.
				tf3.SetTextString("Default Text".ToCharArray());
				feature = tf3;
			}
			else if (feature_type == (int)TABFeatureClass.TABFCPolyline)
				feature = new TABPolyline(tempHandle_31.GetLayerDefn());
			else if (feature_type == (int)TABFeatureClass.TABFCArc)
				feature = new TABArc(tempHandle_31.GetLayerDefn());
			else if (feature_type == (int)TABFeatureClass.TABFCRegion)
				feature = new TABRegion(tempHandle_31.GetLayerDefn());
			else if (feature_type == (int)TABFeatureClass.TABFCRectangle)
				feature = new TABRectangle(tempHandle_31.GetLayerDefn());
			else if (feature_type == (int)TABFeatureClass.TABFCEllipse)
				feature = new TABEllipse(tempHandle_31.GetLayerDefn());
			else if (feature_type == (int)TABFeatureClass.TABFCMultiPoint)
				feature = new TABMultiPoint(tempHandle_31.GetLayerDefn());
			else if (feature_type == (int)TABFeatureClass.TABFCCollection)
				feature = new TABCollection(tempHandle_31.GetLayerDefn());
			// Every created feature is bound to the dataset's layer definition as it was at this
			// moment.
			return feature;
		} // mitab_c_create_feature

		public void mitab_c_set_field(TABFeature feature, int field_index, string field_value)
		{
			TABFeature tempFeature_33;
			tempFeature_33 = feature;
			// The value is handed over as a string and SetField converts it for the field's type;
			// field_index is not checked against the field count here.
			tempFeature_33.SetField(field_index, field_value);
		} // mitab_c_set_field

		/// <summary>
		/// Called once per part with parts numbered from 0; each call reads vertex_count values
		/// from index 0 of x and y, so both arrays need at least that many elements.
		/// </summary>
		public void mitab_c_set_points(TABFeature feature, int part, int vertex_count, double[] x, double[] y)
		{
			// This function has to handle all TABFeature types and create the 
			// corresponding geometry to store vertices in feature.

			TABFeature tempFeature_39;
			tempFeature_39 = feature;
			// Point, font point, custom point and text features take a single vertex; x[0] and
			// y[0] are read whatever vertex_count is, so both arrays need at least one element.
			if (TABFeatureClass.TABFCPoint == tempFeature_39.GetFeatureClass() || TABFeatureClass.TABFCFontPoint == tempFeature_39.GetFeatureClass() || TABFeatureClass.TABFCCustomPoint == tempFeature_39.GetFeatureClass() || TABFeatureClass.TABFCText == tempFeature_39.GetFeatureClass())
			{
				if (!(1 == vertex_count))
				{
					// A count other than 1 is passed to _CPLAssert with the source file and line
					// taken from CPLErrorClass.sf.
					CPLErrorClass._CPLAssert("vertex_count == 1", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
				}
				tempFeature_39.SetGeometryDirectly(new OGRPoint(x[0], y[0]));
			}
			else if (TABFeatureClass.TABFCPolyline == tempFeature_39.GetFeatureClass())
			{
				OGRLineString poLine;
				poLine = new OGRLineString();
				// The null argument leaves the line without z values; 0 is the starting offset
				// into x, y and z.
				poLine.setPoints(vertex_count, x, 0, y, 0, null, 0);
				// Polyline parts build up in steps: part 0 (or any part when the feature has no
				// geometry yet) sets a plain line string, part 1 turns it into a multi-line string
				// holding both, and later parts append to that; parts 0, 1, 2 give a LineString,
				// then a MultiLineString of 2, then one of 3.
				if (tempFeature_39.GetGeometryRef() != null && 0 < part)
				{
					OGRGeometry poGeometry;
					poGeometry = tempFeature_39.GetGeometryRef();
					if (poGeometry.getGeometryType() == OGRwkbGeometryType.wkbLineString && part == 1)
					{
						OGRMultiLineString poML;
						poML = new OGRMultiLineString();
						poML.addGeometry(poGeometry);
						poML.addGeometryDirectly(poLine);
						// The new multi-line string replaces the single line string as the
						// feature's geometry.
						tempFeature_39.SetGeometryDirectly(poML);
					}
					else if (poGeometry.getGeometryType() == OGRwkbGeometryType.wkbMultiLineString)
					{
						if (!(1 < part))
						{
							// A multi-line string already exists only after part 1, so an append
							// here is expected to carry part 2 or higher.
							CPLErrorClass._CPLAssert("part > 1", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
						}
						OGRMultiLineString poML;
						poML = (OGRMultiLineString)poGeometry;
						poML.addGeometryDirectly(poLine);
					}
				}
				else
				{
					if (!(0 == part))
					{
						CPLErrorClass._CPLAssert("part == 0", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
					}
					// With no earlier geometry this line becomes the feature's whole geometry,
					// replacing nothing.
					tempFeature_39.SetGeometryDirectly(poLine);
				}
			}
			else
			{
				// Region, rectangle and multipoint features are handled below; any other class
				// matches none of the branches and its geometry is left unchanged.
				OGRLinearRing poRing;
				OGRPolygon poPolygon;
				OGRPolygon poTmpPolygon;
				OGRMultiPolygon poMultiPolygon;
				int nCurPartIndex;
				int numRingsTotal;
				poRing = new OGRLinearRing();
				// Here it's a bit more complicated: we may be reusing or extending a 
				// geometry that already exists, and if the geom is a multipolygon we 
				// also have to pick the correct polygon
				poPolygon = null;
				poTmpPolygon = null;
				poMultiPolygon = null;
				nCurPartIndex = 0;
				numRingsTotal = 0;
				{
					// ... Check TABType to figure out what to do with vertices...
					if (tempFeature_39.GetFeatureClass() == TABFeatureClass.TABFCRegion)
					{
						// For a region, each call's vertices form one ring.
						poRing.setPoints(vertex_count, x, 0, y, 0, null, 0);
						if (tempFeature_39.GetGeometryRef() != null && part > 0)
						{
							// Get the last geometry (we may have as many as part+1)
							poMultiPolygon = (OGRMultiPolygon)tempFeature_39.GetGeometryRef();
							// The existing geometry is cast to OGRMultiPolygon, which throws
							// InvalidCastException if it holds any other type; the new ring goes
							// into the last polygon, the one added most recently.
							nCurPartIndex = poMultiPolygon.getNumGeometries() - 1;
							poPolygon = (OGRPolygon)poMultiPolygon.getGeometryRef(nCurPartIndex);
							int i;
							i = 0;
							// Counts every ring in the region, one exterior plus its interior
							// rings per polygon: a region whose only polygon has an outer ring and
							// one hole gives 2, so the next ring must arrive as part 2.
							while (i < poMultiPolygon.getNumGeometries())
							{
								poTmpPolygon = (OGRPolygon)poMultiPolygon.getGeometryRef(i);
								if (poTmpPolygon != null)
									numRingsTotal += poTmpPolygon.getNumInteriorRings() + 1;
								i++;
							}
							if (!(part == numRingsTotal))
							{
								CPLErrorClass._CPLAssert("part == numRingsTotal", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
							}
							// Add ring to that polygon
							poPolygon.addRingDirectly(poRing);
						}
						else
						{
							// Part 0 always starts a new polygon whose first ring is this one,
							// added to the feature's multipolygon or to a fresh one; later parts
							// then add rings to that polygon.
							if (0 < part)
							{
								CPLErrorClass._CPLAssert("part <= 0", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
							}
							// Use existing geometry or create a new one
							if (tempFeature_39.GetGeometryRef() != null)
								poMultiPolygon = (OGRMultiPolygon)tempFeature_39.GetGeometryRef();
							else
								poMultiPolygon = new OGRMultiPolygon();
							poPolygon = new OGRPolygon();
							poPolygon.addRingDirectly(poRing);
							// When the feature already had geometry the existing multipolygon was
							// extended in place, so it is set on the feature only the first time.
							poMultiPolygon.addGeometryDirectly(poPolygon);
							// Set Geometry if this is the first part
							if (tempFeature_39.GetGeometryRef() == null)
								tempFeature_39.SetGeometryDirectly(poMultiPolygon);
						}
					}
					else if (tempFeature_39.GetFeatureClass() == TABFeatureClass.TABFCRectangle)
					{
						// Rect parts are in 2 parts ... use only the first 
						if (tempFeature_39.GetGeometryRef() == null && part == 0)
						{
							// A rectangle takes its ring only from part 0 while it has no
							// geometry; any later call, including a second part 0, is ignored.
							poPolygon = new OGRPolygon();
							poRing.setPoints(vertex_count, x, 0, y, 0, null, 0);
							poPolygon.addRingDirectly(poRing);
							tempFeature_39.SetGeometryDirectly(poPolygon);
						}
					}
					else if (tempFeature_39.GetFeatureClass() == TABFeatureClass.TABFCMultiPoint)
					{
						OGRPoint poPoint;
						OGRMultiPoint poMultiPoint;
						// An existing geometry is cast to OGRMultiPoint, which throws
						// InvalidCastException for any other type, so repeated calls keep adding
						// to one multipoint.
						poMultiPoint = null;
						// Get a pointer to an existing OGRMultiPoint geometry or create 
						// a new one...
						if (tempFeature_39.GetGeometryRef() != null)
							poMultiPoint = (OGRMultiPoint)tempFeature_39.GetGeometryRef();
						else
							poMultiPoint = new OGRMultiPoint();
						// Now add points
						int i;
						i = 0;
						// Every vertex becomes its own point, so a call with vertex_count 3 adds
						// three points, and a second call with 2 brings the total to five.
						for (; i < vertex_count; i++)
						{
							poPoint = new OGRPoint(x[i], y[i]);
							poMultiPoint.addGeometryDirectly(poPoint);
						}
						// Setting the geometry again is needed the first time; when the multipoint
						// already existed the same object is set again.
						tempFeature_39.SetGeometryDirectly(poMultiPoint);
					}
				}
			}
		} // mitab_c_set_points

		/// <summary>
		/// Only arc and ellipse features are changed; every other class is left as it is.
		/// </summary>
		public void mitab_c_set_arc(TABFeature feature, double center_x, double center_y, double x_radius, double y_radius, double start_angle, double end_angle)
		{
			TABFeature tempFeature_44;
			tempFeature_44 = feature;
			if (TABFeatureClass.TABFCArc == tempFeature_44.GetFeatureClass())
			{
				TABArc poArc;
				poArc = (TABArc)tempFeature_44;
				// The arc's shape lives in these fields and the angle setters, not in its
				// geometry.
				poArc.m_dCenterX = center_x;
				poArc.m_dCenterY = center_y;
				poArc.m_dXRadius = x_radius;
				poArc.m_dYRadius = y_radius;
				poArc.SetStartAngle(start_angle);
				poArc.SetEndAngle(end_angle);
				OGRPoint poCenter;
				poCenter = new OGRPoint(center_x, center_y);
				// The geometry of an arc is only its center point.
				poArc.SetGeometry(poCenter);
			}
			else if (TABFeatureClass.TABFCEllipse == tempFeature_44.GetFeatureClass())
			{
				TABEllipse poEllipse;
				poEllipse = (TABEllipse)tempFeature_44;
				// The ellipse's shape is kept in these fields, while its geometry is the bounding
				// rectangle built below.
				poEllipse.m_dCenterX = center_x;
				poEllipse.m_dCenterY = center_y;
				poEllipse.m_dXRadius = x_radius;
				poEllipse.m_dYRadius = y_radius;
				OGRPolygon poPolygon;
				poPolygon = new OGRPolygon();
				OGRLinearRing poRing;
				poRing = new OGRLinearRing();
				// Five points form a closed ring whose last point repeats the first: center (10,
				// 20) with radii 3 and 2 gives (7, 18), (7, 22), (13, 22), (13, 18), (7, 18).
				poRing.setNumPoints(5);
				poRing.setPoint(0, center_x - x_radius, center_y - y_radius);
				poRing.setPoint(1, center_x - x_radius, center_y + y_radius);
				poRing.setPoint(2, center_x + x_radius, center_y + y_radius);
				poRing.setPoint(3, center_x + x_radius, center_y - y_radius);
				poRing.setPoint(4, center_x - x_radius, center_y - y_radius);
				poPolygon.addRingDirectly(poRing);
				poEllipse.SetGeometryDirectly(poPolygon);
			}
		} // mitab_c_set_arc

		/// <summary>
		/// The feature is cast to TABText before its class is checked, so it must be a TABText
		/// instance or the cast throws InvalidCastException; text must not be null.
		/// </summary>
		public void mitab_c_set_text(TABFeature feature, ref string text)
		{
			TABText tempFeature_47;
			tempFeature_47 = (TABText)feature;
			if (TABFeatureClass.TABFCText == tempFeature_47.GetFeatureClass())
			{
				char[] textChars;
				// One should note this may be dangerous, as the returned string 
				//may be made invalid if the TABFeature destination is freed, or
				//if the text string is resized within the TABText string itself.
				textChars = text.ToCharArray();
				tempFeature_47.SetTextString(textChars);
				// The caller's string is replaced by one built from the same character array given
				// to SetTextString.
				text = new string(textChars);
			}
		} // mitab_c_set_text

		/// <summary>
		/// Returns "" for a TABText whose class is not text; like every text getter here, it casts
		/// first, so the feature must be a TABText.
		/// </summary>
		public string mitab_c_get_text(TABFeature feature)
		{
			TABText tempFeature_49;
			tempFeature_49 = (TABText)feature;
			if (TABFeatureClass.TABFCText == tempFeature_49.GetFeatureClass())
				return new string(tempFeature_49.GetTextString());
			return "";
		} // mitab_c_get_text

		/// <summary>
		/// Returns at most l characters of the text and their count: with text "Harbour", l = 4
		/// gives "Harb" and 4, and l = 20 gives the whole string and 7. A negative l makes
		/// Substring throw. For a non-text class the caller's string is left as it was and 0 is
		/// returned.
		/// </summary>
		public int mitab_c_get_text_vb(TABFeature feature, ref string text, int l)
		{
			TABText tempFeature_51;
			tempFeature_51 = (TABText)feature;
			if (TABFeatureClass.TABFCText == tempFeature_51.GetFeatureClass())
			{
				string fullText = new string(tempFeature_51.GetTextString());
				text = fullText.Substring(0, Math.Min(l, fullText.Length));
				return text.Length;
			}
			return 0;
		} // mitab_c_get_text_vb

		public void mitab_c_set_text_display(TABFeature feature, double angle, double height, double width, int fg_color, int bg_color, int justification, int spacing, int linetype)
		{
			TABText tempFeature_53;
			tempFeature_53 = (TABText)feature;
			if (tempFeature_53.GetFeatureClass() == TABFeatureClass.TABFCText)
			{
				// The angle is always applied, including 0.
				tempFeature_53.SetTextAngle(angle);
				// Height and width are applied only when positive, so 0 or a negative value keeps
				// the current size.
				if (height > 0.0)
					tempFeature_53.SetTextBoxHeight(height);
				if (width > 0.0)
					tempFeature_53.SetTextBoxWidth(width);
				// For each remaining argument, -1 leaves the current value in place, and any other
				// value is applied; justification, spacing and line type are cast to their enums
				// without a range check.
				if (!(fg_color == -1))
					tempFeature_53.SetFontFGColor(fg_color);
				if (!(bg_color == -1))
					tempFeature_53.SetFontBGColor(bg_color);
				if (!(justification == -1))
					tempFeature_53.SetTextJustification((TABTextJust)justification);
				if (!(spacing == -1))
					tempFeature_53.SetTextSpacing((TABTextSpacing)spacing);
				if (!(linetype == -1))
					tempFeature_53.SetTextLineType((TABTextLineType)linetype);
			}
		} // mitab_c_set_text_display

		/// <summary>
		/// A null projInfo leaves all outputs untouched. Otherwise the three ids and six projection
		/// parameters are copied out, so adProjParams needs at least six elements.
		/// </summary>
		public void mitab_c_get_projection_info(TABProjInfo projInfo, ref int nProjId, ref int nEllipsoidId, ref int nUnitsId, double[] adProjParams)
		{
			if (!(null == projInfo))
			{
				TABProjInfo tempProjInfo_14;
				tempProjInfo_14 = projInfo;
				nProjId = projInfo.ProjId;
				nEllipsoidId = projInfo.EllipsoidId;
				nUnitsId = projInfo.UnitsId;
				int i;
				for (i = 0; i < 6; i++)
				{
					adProjParams[i] = tempProjInfo_14.ProjParams[i];
				}
			} // !NULL
		} // mitab_c_get_projection_info

		/// <summary>
		/// Like the other text getters below, this casts to TABText first, then returns 0 or 0.0
		/// when the class is not text, a value a real text feature can also have.
		/// </summary>
		public double mitab_c_get_text_angle(TABFeature feature)
		{
			TABText tempFeature_57;
			tempFeature_57 = (TABText)feature;
			if (tempFeature_57.GetFeatureClass() == TABFeatureClass.TABFCText)
			{
				return tempFeature_57.GetTextAngle();
			}
			return 0.0;
		} // mitab_c_get_text_angle

		public double mitab_c_get_text_height(TABFeature feature)
		{
			TABText tempFeature_59;
			tempFeature_59 = (TABText)feature;
			if (tempFeature_59.GetFeatureClass() == TABFeatureClass.TABFCText)
			{
				// Returns the text box height as stored, which mitab_c_set_text_display changes
				// only for positive heights.
				return tempFeature_59.GetTextBoxHeight();
			}
			return 0.0;
		} // mitab_c_get_text_height

		public double mitab_c_get_text_width(TABFeature feature)
		{
			TABText tempFeature_61;
			tempFeature_61 = (TABText)feature;
			if (tempFeature_61.GetFeatureClass() == TABFeatureClass.TABFCText)
			{
				// Returns the text box width as stored, which mitab_c_set_text_display changes
				// only for positive widths.
				return tempFeature_61.GetTextBoxWidth();
			}
			return 0.0;
		} // mitab_c_get_text_width

		public int mitab_c_get_text_fgcolor(TABFeature feature)
		{
			TABText tempFeature_63;
			tempFeature_63 = (TABText)feature;
			if (tempFeature_63.GetFeatureClass() == TABFeatureClass.TABFCText)
			{
				// The color is returned as the int the feature holds, in the same form
				// mitab_c_set_text_display accepts.
				return tempFeature_63.GetFontFGColor();
			}
			return 0;
		} // mitab_c_get_text_fgcolor

		public int mitab_c_get_text_bgcolor(TABFeature feature)
		{
			TABText tempFeature_65;
			tempFeature_65 = (TABText)feature;
			if (tempFeature_65.GetFeatureClass() == TABFeatureClass.TABFCText)
			{
				return tempFeature_65.GetFontBGColor();
			}
			return 0;
		} // mitab_c_get_text_bgcolor

		public int mitab_c_get_text_justification(TABFeature feature)
		{
			TABText tempFeature_67;
			tempFeature_67 = (TABText)feature;
			if (tempFeature_67.GetFeatureClass() == TABFeatureClass.TABFCText)
			{
				// The enums are returned as their int values, the same numbers
				// mitab_c_set_text_display accepts back.
				return (int)tempFeature_67.GetTextJustification();
			}
			return 0;
		} // mitab_c_get_text_justification

		public int mitab_c_get_text_spacing(TABFeature feature)
		{
			TABText tempFeature_69;
			tempFeature_69 = (TABText)feature;
			if (tempFeature_69.GetFeatureClass() == TABFeatureClass.TABFCText)
			{
				return (int)tempFeature_69.GetTextSpacing();
			}
			return 0;
		} // mitab_c_get_text_spacing

		public int mitab_c_get_text_linetype(TABFeature feature)
		{
			TABText tempFeature_71;
			tempFeature_71 = (TABText)feature;
			if (tempFeature_71.GetFeatureClass() == TABFeatureClass.TABFCText)
			{
				return (int)tempFeature_71.GetTextLineType();
			}
			return 0;
		} // mitab_c_get_text_linetype

		/// <summary>
		/// Applies the font name only to text, font point and custom point features; any other
		/// class is accepted and ignored, with no cast before the check.
		/// </summary>
		public void mitab_c_set_font(TABFeature feature, string fontname)
		{
			TABFeature tempFeature_73;
			tempFeature_73 = feature;
			ITABFeatureFont poFontFeature;
			poFontFeature = null;
			if (tempFeature_73.GetFeatureClass() == TABFeatureClass.TABFCText)
			{
				poFontFeature = (TABText)tempFeature_73;
			}
			else if (tempFeature_73.GetFeatureClass() == TABFeatureClass.TABFCFontPoint)
			{
				poFontFeature = (TABFontPoint)tempFeature_73;
			}
			else if (tempFeature_73.GetFeatureClass() == TABFeatureClass.TABFCCustomPoint)
			{
				poFontFeature = (TABCustomPoint)tempFeature_73;
			}
			if (!(null == poFontFeature))
				poFontFeature.SetFontName(fontname);
		} // mitab_c_set_font

		/// <summary>
		/// Returns "" for classes without a font; otherwise the name the feature holds.
		/// </summary>
		public string mitab_c_get_font(TABFeature feature)
		{
			TABFeature tempFeature_75;
			tempFeature_75 = feature;
			ITABFeatureFont poFontFeature;
			poFontFeature = null;
			if (tempFeature_75.GetFeatureClass() == TABFeatureClass.TABFCText)
			{
				poFontFeature = (TABText)tempFeature_75;
			}
			else if (tempFeature_75.GetFeatureClass() == TABFeatureClass.TABFCFontPoint)
			{
				poFontFeature = (TABFontPoint)tempFeature_75;
			}
			else if (tempFeature_75.GetFeatureClass() == TABFeatureClass.TABFCCustomPoint)
			{
				poFontFeature = (TABCustomPoint)tempFeature_75;
			}
			if (!(null == poFontFeature))
				return poFontFeature.GetFontNameRef();
			return "";
		} // mitab_c_get_font

		/// <summary>
		/// The feature is cast to TABRegion before its class is checked, so it must be a TABRegion
		/// instance even when it is an ellipse or rectangle.
		/// </summary>
		public void mitab_c_set_brush(TABFeature feature, int fg_color, int bg_color, int pattern, int transparent)
		{
			TABRegion tempFeature_77;
			tempFeature_77 = (TABRegion)feature;
			if (tempFeature_77.GetFeatureClass() == TABFeatureClass.TABFCRegion ||
				tempFeature_77.GetFeatureClass() == TABFeatureClass.TABFCEllipse || tempFeature_77.GetFeatureClass() == TABFeatureClass.TABFCRectangle)
			{
				tempFeature_77.SetBrushFGColor(fg_color);
				tempFeature_77.SetBrushBGColor(bg_color);
				// Pattern and transparency are cut to a byte, so in an unchecked context 258
				// becomes 2.
				tempFeature_77.SetBrushPattern((byte)pattern);
				tempFeature_77.SetBrushTransparent((byte)transparent);
			}
		} // mitab_c_set_brush

		public int mitab_c_get_brush_fgcolor(TABFeature feature)
		{
			TABRegion tempFeature_79;
			tempFeature_79 = (TABRegion)feature;
			if (tempFeature_79.GetFeatureClass() == TABFeatureClass.TABFCRegion ||
				tempFeature_79.GetFeatureClass() == TABFeatureClass.TABFCEllipse || tempFeature_79.GetFeatureClass() == TABFeatureClass.TABFCRectangle)
			{
				return tempFeature_79.GetBrushFGColor();
			}
			return 0;
		} // mitab_c_get_brush_fgcolor

		public int mitab_c_get_brush_bgcolor(TABFeature feature)
		{
			TABRegion tempFeature_81;
			tempFeature_81 = (TABRegion)feature;
			if (tempFeature_81.GetFeatureClass() == TABFeatureClass.TABFCRegion ||
				tempFeature_81.GetFeatureClass() == TABFeatureClass.TABFCEllipse || tempFeature_81.GetFeatureClass() == TABFeatureClass.TABFCRectangle)
			{
				return tempFeature_81.GetBrushBGColor();
			}
			return 0;
		} // mitab_c_get_brush_bgcolor

		public int mitab_c_get_brush_pattern(TABFeature feature)
		{
			TABRegion tempFeature_83;
			tempFeature_83 = (TABRegion)feature;
			if (tempFeature_83.GetFeatureClass() == TABFeatureClass.TABFCRegion ||
				tempFeature_83.GetFeatureClass() == TABFeatureClass.TABFCEllipse || tempFeature_83.GetFeatureClass() == TABFeatureClass.TABFCRectangle)
			{
				return tempFeature_83.GetBrushPattern();
			}
			// A non-brush class gives pattern 1 rather than 0, unlike the other brush getters.
			return 1;
		} // mitab_c_get_brush_pattern

		public int mitab_c_get_brush_transparent(TABFeature feature)
		{
			TABRegion tempFeature_85;
			tempFeature_85 = (TABRegion)feature;
			if (tempFeature_85.GetFeatureClass() == TABFeatureClass.TABFCRegion ||
				tempFeature_85.GetFeatureClass() == TABFeatureClass.TABFCEllipse || tempFeature_85.GetFeatureClass() == TABFeatureClass.TABFCRectangle)
			{
				return tempFeature_85.GetBrushTransparent();
			}
			return 0;
		} // mitab_c_get_brush_transparent

		/// <summary>
		/// Maps six classes (polyline, region, rectangle, arc, ellipse, text) to their pen
		/// interface; the separate ifs each test the same single class, so at most one assignment
		/// happens and other classes are ignored.
		/// </summary>
		public void mitab_c_set_pen(TABFeature feature, int width, int pattern, int color)
		{
			TABFeature tempFeature_87;
			tempFeature_87 = feature;
			ITABFeaturePen poPenFeature;
			poPenFeature = null;
			if (tempFeature_87.GetFeatureClass() == TABFeatureClass.TABFCPolyline)
				poPenFeature = (TABPolyline)tempFeature_87;
			if (tempFeature_87.GetFeatureClass() == TABFeatureClass.TABFCRegion)
				poPenFeature = (TABRegion)tempFeature_87;
			if (tempFeature_87.GetFeatureClass() == TABFeatureClass.TABFCRectangle)
				poPenFeature = (TABRectangle)tempFeature_87;
			if (tempFeature_87.GetFeatureClass() == TABFeatureClass.TABFCArc)
				poPenFeature = (TABArc)tempFeature_87;
			if (tempFeature_87.GetFeatureClass() == TABFeatureClass.TABFCEllipse)
				poPenFeature = (TABEllipse)tempFeature_87;
			if (tempFeature_87.GetFeatureClass() == TABFeatureClass.TABFCText)
				poPenFeature = (TABText)tempFeature_87;
			if (poPenFeature != null)
			{
				// Width goes through the MIF form of the setter, matching mitab_c_get_pen_width,
				// while the pattern is cut to a byte.
				poPenFeature.SetPenWidthMIF(width);
				poPenFeature.SetPenPattern((byte)pattern);
				poPenFeature.SetPenColor(color);
			}
		} // mitab_c_set_pen

		public int mitab_c_get_pen_color(TABFeature feature)
		{
			TABFeature tempFeature_89;
			tempFeature_89 = feature;
			ITABFeaturePen poPenFeature;
			poPenFeature = null;
			if (tempFeature_89.GetFeatureClass() == TABFeatureClass.TABFCPolyline)
				poPenFeature = (TABPolyline)tempFeature_89;
			if (tempFeature_89.GetFeatureClass() == TABFeatureClass.TABFCRegion)
				poPenFeature = (TABRegion)tempFeature_89;
			if (tempFeature_89.GetFeatureClass() == TABFeatureClass.TABFCRectangle)
				poPenFeature = (TABRectangle)tempFeature_89;
			if (tempFeature_89.GetFeatureClass() == TABFeatureClass.TABFCArc)
				poPenFeature = (TABArc)tempFeature_89;
			if (tempFeature_89.GetFeatureClass() == TABFeatureClass.TABFCEllipse)
				poPenFeature = (TABEllipse)tempFeature_89;
			if (tempFeature_89.GetFeatureClass() == TABFeatureClass.TABFCText)
				poPenFeature = (TABText)tempFeature_89;
			// Returns 0 for a class without a pen; the width and pattern getters below use the
			// same six-class mapping and fallback.
			if (poPenFeature != null)
			{
				return poPenFeature.GetPenColor();
			}
			return 0;
		} // mitab_c_get_pen_color

		public int mitab_c_get_pen_width(TABFeature feature)
		{
			TABFeature tempFeature_91;
			tempFeature_91 = feature;
			ITABFeaturePen poPenFeature;
			poPenFeature = null;
			if (tempFeature_91.GetFeatureClass() == TABFeatureClass.TABFCPolyline)
				poPenFeature = (TABPolyline)tempFeature_91;
			if (tempFeature_91.GetFeatureClass() == TABFeatureClass.TABFCRegion)
				poPenFeature = (TABRegion)tempFeature_91;
			if (tempFeature_91.GetFeatureClass() == TABFeatureClass.TABFCRectangle)
				poPenFeature = (TABRectangle)tempFeature_91;
			if (tempFeature_91.GetFeatureClass() == TABFeatureClass.TABFCArc)
				poPenFeature = (TABArc)tempFeature_91;
			if (tempFeature_91.GetFeatureClass() == TABFeatureClass.TABFCEllipse)
				poPenFeature = (TABEllipse)tempFeature_91;
			if (tempFeature_91.GetFeatureClass() == TABFeatureClass.TABFCText)
				poPenFeature = (TABText)tempFeature_91;
			if (poPenFeature != null)
			{
				return poPenFeature.GetPenWidthMIF();
			}
			return 0;
		} // mitab_c_get_pen_width

		public int mitab_c_get_pen_pattern(TABFeature feature)
		{
			TABFeature tempFeature_93;
			tempFeature_93 = feature;
			ITABFeaturePen poPenFeature;
			poPenFeature = null;
			if (tempFeature_93.GetFeatureClass() == TABFeatureClass.TABFCPolyline)
				poPenFeature = (TABPolyline)tempFeature_93;
			if (tempFeature_93.GetFeatureClass() == TABFeatureClass.TABFCRegion)
				poPenFeature = (TABRegion)tempFeature_93;
			if (tempFeature_93.GetFeatureClass() == TABFeatureClass.TABFCRectangle)
				poPenFeature = (TABRectangle)tempFeature_93;
			if (tempFeature_93.GetFeatureClass() == TABFeatureClass.TABFCArc)
				poPenFeature = (TABArc)tempFeature_93;
			if (tempFeature_93.GetFeatureClass() == TABFeatureClass.TABFCEllipse)
				poPenFeature = (TABEllipse)tempFeature_93;
			if (tempFeature_93.GetFeatureClass() == TABFeatureClass.TABFCText)
				poPenFeature = (TABText)tempFeature_93;
			if (poPenFeature != null)
			{
				return poPenFeature.GetPenPattern();
			}
			return 0;
		} // mitab_c_get_pen_pattern

		/// <summary>
		/// Casts to TABPoint before the class check, so the feature must be a TABPoint instance;
		/// symbol number and size are cut to short.
		/// </summary>
		public void mitab_c_set_symbol(TABFeature feature, int symbol_no, int symbol_size, int symbol_color)
		{
			TABPoint tempFeature_95;
			tempFeature_95 = (TABPoint)feature;
			if (tempFeature_95.GetFeatureClass() == TABFeatureClass.TABFCPoint ||
				tempFeature_95.GetFeatureClass() == TABFeatureClass.TABFCFontPoint || tempFeature_95.GetFeatureClass() == TABFeatureClass.TABFCCustomPoint || tempFeature_95.GetFeatureClass() == TABFeatureClass.TABFCMultiPoint)
			{
				tempFeature_95.SetSymbolNo((short)symbol_no);
				tempFeature_95.SetSymbolSize((short)symbol_size);
				tempFeature_95.SetSymbolColor(symbol_color);
			}
		} // mitab_c_set_symbol

		/// <summary>
		/// Unlike mitab_c_set_symbol, only point and multipoint classes are read here, so a font or
		/// custom point returns 0 even after its symbol was set.
		/// </summary>
		public int mitab_c_get_symbol_color(TABFeature feature)
		{
			TABPoint tempFeature_97;
			tempFeature_97 = (TABPoint)feature;
			if (tempFeature_97.GetFeatureClass() == TABFeatureClass.TABFCPoint ||
				tempFeature_97.GetFeatureClass() == TABFeatureClass.TABFCMultiPoint)
			{
				return tempFeature_97.GetSymbolColor();
			}
			return 0;
		} // mitab_c_get_symbol_color

		public int mitab_c_get_symbol_no(TABFeature feature)
		{
			TABPoint tempFeature_99;
			tempFeature_99 = (TABPoint)feature;
			if (tempFeature_99.GetFeatureClass() == TABFeatureClass.TABFCPoint ||
				tempFeature_99.GetFeatureClass() == TABFeatureClass.TABFCMultiPoint)
			{
				return tempFeature_99.GetSymbolNo();
			}
			return 0;
		} // mitab_c_get_symbol_no

		public int mitab_c_get_symbol_size(TABFeature feature)
		{
			TABPoint tempFeature_101;
			tempFeature_101 = (TABPoint)feature;
			if (tempFeature_101.GetFeatureClass() == TABFeatureClass.TABFCPoint ||
				tempFeature_101.GetFeatureClass() == TABFeatureClass.TABFCMultiPoint)
			{
				return tempFeature_101.GetSymbolSize();
			}
			// A class other than point or multipoint gives size 1, not 0.
			return 1;
		} // mitab_c_get_symbol_size

		/// <summary>
		/// A null feature gives 0; otherwise the TABFeatureClass value as an int, the same
		/// numbering that mitab_c_create_feature accepts.
		/// </summary>
		public int mitab_c_get_type(TABFeature feature)
		{
			TABFeature tempFeature_103;
			tempFeature_103 = feature;
			if (tempFeature_103 != null)
				return (int)tempFeature_103.GetFeatureClass();
			return 0;
		} // mitab_c_get_type

		public double mitab_c_get_vertex_y(TABFeature feature, int part, int vertex)
		{
			return 0.0;
		} // mitab_c_get_vertex_y

		public int mitab_c_get_field_count(IMapInfoFile handle)
		{
			IMapInfoFile tempHandle_107;
			tempHandle_107 = handle;
			OGRFeatureDefn poDefn;
			// The definition is assigned inside the condition and read only after the null checks
			// pass, so a null handle or a missing definition gives 0.
			if (tempHandle_107 != null && (poDefn = tempHandle_107.GetLayerDefn()) != null)
				return poDefn.GetFieldCount();
			return 0;
		} // mitab_c_get_field_count

		public int mitab_c_get_feature_count(IMapInfoFile handle)
		{
			IMapInfoFile tempHandle_111;
			tempHandle_111 = handle;
			if (tempHandle_111 != null)
				return tempHandle_111.GetFeatureCount(true);
			return 0;
		} // mitab_c_get_feature_count

		public int mitab_c_get_field_type(IMapInfoFile handle, int field)
		{
			IMapInfoFile tempHandle_113;
			tempHandle_113 = handle;
			if (tempHandle_113 != null)
				return (int)tempHandle_113.GetNativeFieldType(field);
			return 0;
		} // mitab_c_get_field_type

		public string mitab_c_get_field_name(IMapInfoFile handle, int field)
		{
			IMapInfoFile tempHandle_115;
			tempHandle_115 = handle;
			OGRFeatureDefn poDefn;
			OGRFieldDefn poField = default(OGRFieldDefn);
			// Each step is assigned inside the condition, so a null handle, definition or field
			// definition at any point in the chain gives the fallback without reading further.
			if (tempHandle_115 != null && (poDefn = tempHandle_115.GetLayerDefn()) != null && (poField = poDefn.GetFieldDefn(field)) != null)
			{
				return poField.GetNameRef();
			}
			return "";
		} // mitab_c_get_field_name

		public int mitab_c_get_field_width(IMapInfoFile handle, int field)
		{
			IMapInfoFile tempHandle_119;
			tempHandle_119 = handle;
			OGRFeatureDefn poDefn;
			OGRFieldDefn poField = default(OGRFieldDefn);
			if (tempHandle_119 != null && (poDefn = tempHandle_119.GetLayerDefn()) != null && (poField = poDefn.GetFieldDefn(field)) != null)
			{
				// Same chain as the name lookup, with 0 as the fallback width.
				return poField.GetWidth();
			}
			return 0;
		} // mitab_c_get_field_width

		public int mitab_c_get_field_precision(IMapInfoFile handle, int field)
		{
			IMapInfoFile tempHandle_123;
			tempHandle_123 = handle;
			OGRFeatureDefn poDefn;
			OGRFieldDefn poField = default(OGRFieldDefn);
			if (tempHandle_123 != null && (poDefn = tempHandle_123.GetLayerDefn()) != null && (poField = poDefn.GetFieldDefn(field)) != null)
			{
				// Same chain again, with 0 as the fallback precision.
				return poField.GetPrecision();
			}
			return 0;
		} // mitab_c_get_field_precision

		public string mitab_c_get_mif_coordsys(IMapInfoFile dataset)
		{
			string coordsys;
			coordsys = null;
			IMapInfoFile tempDataset_127;
			tempDataset_127 = dataset;
			OGRSpatialReference poSRS;
			// Null when there is no handle or the dataset has no spatial reference; otherwise the
			// reference is converted to a MIF CoordSys string.
			if (tempDataset_127 != null && (poSRS = tempDataset_127.GetSpatialRef()) != null)
			{
				coordsys = null;
				coordsys = MitabCoordsys.MITABSpatialRef2CoordSys(poSRS);
				return coordsys;
			}
			return null;
		} // mitab_c_get_mif_coordsys

		public string mitab_c_get_extended_mif_coordsys(IMapInfoFile dataset)
		{
			string coordsys;
			coordsys = null;
			IMapInfoFile tempDataset_129;
			tempDataset_129 = dataset;
			OGRSpatialReference poSRS;
			if (tempDataset_129 != null && (poSRS = tempDataset_129.GetSpatialRef()) != null)
			{
				// Uses the same conversion as mitab_c_get_mif_coordsys, so both methods give the
				// same string for a dataset.
				coordsys = MitabCoordsys.MITABSpatialRef2CoordSys(poSRS);
				return coordsys;
			}
			return null;
		} // mitab_c_get_extended_mif_coordsys

		/// <summary>
		/// A null projInfo is ignored. The ids are cut to bytes (256 becomes 0 in an unchecked
		/// context), and exactly six parameters are copied in, so adProjParams needs at least six
		/// elements.
		/// </summary>
		public void mitab_c_set_projection_info(TABProjInfo projInfo, int nProjId, int nEllipsoidId, int nUnitsId, double[] adProjParams)
		{
			if (projInfo != null)
			{
				TABProjInfo tempProjInfo_138;
				tempProjInfo_138 = projInfo;
				tempProjInfo_138.ProjId = (byte)nProjId;
				tempProjInfo_138.EllipsoidId = (byte)nEllipsoidId;
				tempProjInfo_138.UnitsId = (byte)nUnitsId;
				int i;
				for (i = 0; i < 6; i++)
				{
					tempProjInfo_138.ProjParams[i] = adProjParams[i];
				}
			}
		} // mitab_c_set_projection_info

		/// <summary>
		/// Only the elements of adDatumParams are written, never the reference, so it must already
		/// hold at least five elements; a null projInfo leaves every output untouched.
		/// </summary>
		public void mitab_c_get_datum_info(TABProjInfo projInfo, ref double dDatumShiftX, ref double dDatumShiftY, ref double dDatumShiftZ, ref double[] adDatumParams)
		{
			if (projInfo != null)
			{
				TABProjInfo tempProjInfo_141;
				tempProjInfo_141 = projInfo;
				dDatumShiftX = tempProjInfo_141.DatumShiftX;
				dDatumShiftY = tempProjInfo_141.DatumShiftY;
				dDatumShiftZ = tempProjInfo_141.DatumShiftZ;
				int i;
				for (i = 0; i < 5; i++)
				{
					adDatumParams[i] = tempProjInfo_141.DatumParams[i];
				}
			}
		} // mitab_c_get_datum_info

		public void mitab_c_set_datum_info(TABProjInfo projInfo, double dDatumShiftX, double dDatumShiftY, double dDatumShiftZ, double[] adDatumParams)
		{
			if (projInfo != null)
			{
				TABProjInfo tempProjInfo_144;
				tempProjInfo_144 = projInfo;
				tempProjInfo_144.DatumShiftX = dDatumShiftX;
				tempProjInfo_144.DatumShiftY = dDatumShiftY;
				tempProjInfo_144.DatumShiftZ = dDatumShiftZ;
				int i;
				for (i = 0; i < 5; i++)
				{
					// Copies exactly five datum parameters, matching mitab_c_get_datum_info.
					tempProjInfo_144.DatumParams[i] = adDatumParams[i];
				}
			}
		} // mitab_c_set_datum_info

		/// <summary>
		/// Returns 1 and fills the unit and six parameters only when affine data is flagged; a null
		/// projInfo or a zero flag returns 0 and leaves both outputs as they were.
		/// </summary>
		public int mitab_c_get_affine_params(TABProjInfo projInfo, ref int nAffineUnits, ref double[] adAffineParams)
		{
			if (projInfo != null)
			{
				TABProjInfo tempProjInfo_147;
				tempProjInfo_147 = projInfo;
				if (tempProjInfo_147.AffineFlag == 0)
					return 0;
				nAffineUnits = tempProjInfo_147.AffineUnits;
				adAffineParams[0] = tempProjInfo_147.AffineParamA;
				adAffineParams[1] = tempProjInfo_147.AffineParamB;
				adAffineParams[2] = tempProjInfo_147.AffineParamC;
				adAffineParams[3] = tempProjInfo_147.AffineParamD;
				adAffineParams[4] = tempProjInfo_147.AffineParamE;
				adAffineParams[5] = tempProjInfo_147.AffineParamF;
				return 1;
			}
			else
				return 0;
		} // mitab_c_get_affine_params

		public void mitab_c_set_affine_params(TABProjInfo projInfo, int nAffineUnits, double[] adAffineParams)
		{
			if (projInfo != null)
			{
				TABProjInfo tempProjInfo_152;
				tempProjInfo_152 = projInfo;
				// Setting the flag makes a later mitab_c_get_affine_params report the parameters
				// written here.
				tempProjInfo_152.AffineFlag = 1;
				tempProjInfo_152.AffineUnits = (byte)nAffineUnits;
				tempProjInfo_152.AffineParamA = adAffineParams[0];
				tempProjInfo_152.AffineParamB = adAffineParams[1];
				tempProjInfo_152.AffineParamC = adAffineParams[2];
				tempProjInfo_152.AffineParamD = adAffineParams[3];
				tempProjInfo_152.AffineParamE = adAffineParams[4];
				tempProjInfo_152.AffineParamF = adAffineParams[5];
			}
		} // mitab_c_set_affine_params

		/// <summary>
		/// Reuses the full string getter and cuts it to length characters; when that getter returns
		/// null, coordsys is left unchanged and 0 is returned.
		/// </summary>
		public int mitab_c_get_extended_mif_coordsys_vb(IMapInfoFile dataset, ref string coordsys, int length)
		{
			string fullCoordsys = mitab_c_get_extended_mif_coordsys(dataset);
			if (fullCoordsys == null)
				return 0;
			coordsys = fullCoordsys.Substring(0, Math.Min(length, fullCoordsys.Length));

			return coordsys.Length;
		} // mitab_c_get_extended_mif_coordsys_vb

		public int mitab_c_get_mif_coordsys_vb(IMapInfoFile dataset, ref string coordsys, int length)
		{
			IMapInfoFile tempDataset_154;
			tempDataset_154 = dataset;
			OGRSpatialReference poSRS;
			if (tempDataset_154 != null && (poSRS = tempDataset_154.GetSpatialRef()) != null)
			{
				// Builds the same string as mitab_c_get_mif_coordsys and returns at most length
				// characters, along with the count.
				string fullCoordsys = MitabCoordsys.MITABSpatialRef2CoordSys(poSRS);
				coordsys = fullCoordsys.Substring(0, Math.Min(length, fullCoordsys.Length));
				return coordsys.Length;
			}
			return 0;
		} // mitab_c_get_mif_coordsys_vb

		public int mitab_c_load_coordsys_table(string filename)
		{
			// Passes the filename through and returns the loader's status unchanged.
			return MitabBounds.MITABLoadCoordSysTable(filename);
		} // mitab_c_load_coordsys_table

		/// <summary>
		/// Returns -1 unless the feature is a collection and the region is a region. With make_copy
		/// nonzero the collection receives a clone; with 0 it takes the caller's own region object,
		/// which then belongs to both.
		/// </summary>
		public int mitab_c_set_collection_region(TABFeature feature, TABFeature region, int make_copy)
		{
			TABFeature tempFeature_158;
			tempFeature_158 = feature;
			TABFeature tempRegion_158;
			tempRegion_158 = region;
			if (tempFeature_158.GetFeatureClass() == TABFeatureClass.TABFCCollection && tempRegion_158.GetFeatureClass() == TABFeatureClass.TABFCRegion)
			{
				TABCollection poCollection;
				poCollection = (TABCollection)tempFeature_158;
				if (make_copy != 0 && tempRegion_158 != null)
					tempRegion_158 = tempRegion_158.CloneTABFeature(null);
				return poCollection.SetRegionDirectly((TABRegion)tempRegion_158);
			}
			return -1;
		} // mitab_c_set_collection_region

		/// <summary>
		/// Same rules as mitab_c_set_collection_region, for a polyline: -1 on a class mismatch, a
		/// clone only when make_copy is nonzero.
		/// </summary>
		public int mitab_c_set_collection_polyline(TABFeature feature, TABFeature polyline, int make_copy)
		{
			TABFeature tempFeature_161;
			tempFeature_161 = feature;
			TABFeature tempPolyline_161;
			tempPolyline_161 = polyline;
			if (tempFeature_161.GetFeatureClass() == TABFeatureClass.TABFCCollection && tempPolyline_161.GetFeatureClass() == TABFeatureClass.TABFCPolyline)
			{
				TABCollection poCollection;
				poCollection = (TABCollection)tempFeature_161;
				if (make_copy != 0 && tempPolyline_161 != null)
					tempPolyline_161 = tempPolyline_161.CloneTABFeature(null);
				return poCollection.SetPolylineDirectly((TABPolyline)tempPolyline_161);
			}
			return -1;
		} // mitab_c_set_collection_polyline

		/// <summary>
		/// Same rules again, for a multipoint.
		/// </summary>
		public int mitab_c_set_collection_multipoint(TABFeature feature, TABFeature multipoint, int make_copy)
		{
			TABFeature tempFeature_164;
			tempFeature_164 = feature;
			TABFeature tempMultipoint_164;
			tempMultipoint_164 = multipoint;
			if (tempFeature_164.GetFeatureClass() == TABFeatureClass.TABFCCollection && tempMultipoint_164.GetFeatureClass() == TABFeatureClass.TABFCMultiPoint)
			{
				TABCollection poCollection;
				poCollection = (TABCollection)tempFeature_164;
				if (make_copy != 0 && tempMultipoint_164 != null)
					tempMultipoint_164 = tempMultipoint_164.CloneTABFeature(null);
				return poCollection.SetMultiPointDirectly((TABMultiPoint)tempMultipoint_164);
			}
			return -1;
		} // mitab_c_set_collection_multipoint
		/// <summary>
		/// A null feature gives ""; otherwise the feature converts the field to text itself.
		/// </summary>
		public string mitab_c_get_field_as_string(TABFeature feature, int field)
		{
			TABFeature tempFeature_167;
			tempFeature_167 = feature;
			if (!(null == tempFeature_167))
			{
				return tempFeature_167.GetFieldAsString(field);
			}
			return "";
		} // mitab_c_get_field_as_string

		/// <summary>
		/// A null handle gives false, the same answer as a field that is not indexed.
		/// </summary>
		public bool mitab_c_is_field_indexed(IMapInfoFile handle, int field)
		{
			IMapInfoFile tempHandle_169;
			tempHandle_169 = handle;
			if (!(null == tempHandle_169))
			{
				return tempHandle_169.IsFieldIndexed(field);
			}
			return false;
		} // mitab_c_is_field_indexed

		/// <summary>
		/// A null handle gives false, the same answer as a field that is not unique.
		/// </summary>
		public bool mitab_c_is_field_unique(IMapInfoFile handle, int field)
		{
			IMapInfoFile tempHandle_171;
			tempHandle_171 = handle;
			if (!(null == tempHandle_171))
			{
				return tempHandle_171.IsFieldUnique(field);
			}
			return false;
		} // mitab_c_is_field_unique

		/// <summary>
		/// Cuts the field text to at most l characters and returns the count: value "Lisbon" with l
		/// = 3 gives "Lis" and 3. A null feature leaves value unchanged and returns 0.
		/// </summary>
		public int mitab_c_get_field_as_string_vb(TABFeature feature, int field, ref string value, int l)
		{
			TABFeature tempFeature_173;
			tempFeature_173 = feature;
			if (!(null == tempFeature_173))
			{
				string fullValue = tempFeature_173.GetFieldAsString(field);
				value = fullValue.Substring(0, Math.Min(l, fullValue.Length));
				return value.Length;
			}
			return 0;
		} // mitab_c_get_field_as_string_vb

		public double mitab_c_get_field_as_double(TABFeature feature, int field)
		{
			TABFeature tempFeature_175;
			tempFeature_175 = feature;
			if (!(null == tempFeature_175))
			{
				double _mitab_c_get_field_as_double = tempFeature_175.GetFieldAsDouble(field);
				return _mitab_c_get_field_as_double;
			}
			// A null feature gives -1E+30, a value callers can test for.
			return -1E+30;
		} // mitab_c_get_field_as_double

		/// <summary>
		/// The dataset must not be null, since GetProjInfo is called without a check; a fresh
		/// TABProjInfo is filled and returned only when the status is 0, otherwise null.
		/// </summary>
		public TABProjInfo mitab_c_get_projinfo(IMapInfoFile dataset)
		{
			IMapInfoFile tempDataset_177;
			tempDataset_177 = dataset;
			TABProjInfo projinfo = new TABProjInfo();
			if (0 == (tempDataset_177.GetProjInfo(projinfo)))
			{
				return projinfo;
			}
			return null;
		} // mitab_c_get_projinfo

		public int mitab_c_set_projinfo(IMapInfoFile dataset, TABProjInfo projinfo)
		{
			IMapInfoFile tempDataset_179;
			tempDataset_179 = dataset;
			TABProjInfo tempProjinfo_179;
			tempProjinfo_179 = projinfo;
			// A null dataset or projinfo gives -1 without a call; otherwise the library's status
			// is returned.
			if (!(null == tempDataset_179 || null == tempProjinfo_179))
			{
				return tempDataset_179.SetProjInfo(tempProjinfo_179);
			}
			return -1;
		} // mitab_c_set_projinfo

		public string ReadFieldAsString(IMapInfoFile file, int columnNum, int recordNum)
		{
			// A TAB table is read straight from its .DAT file, any other (MIF) through its feature.
			TABFile tabFile = file as TABFile;
			// For the feature path recordNum is zero-based, since feature ids start one higher:
			// recordNum 0 reads feature 1. If GetFeatureRef returns null, the field read throws
			// NullReferenceException.
			return tabFile != null ? tabFile.ReadFieldAsString(columnNum, recordNum) : file.GetFeatureRef(recordNum + 1).GetFieldAsString(columnNum);
		}// ReadFieldAsString
	} // MitabAPI
} // namespace

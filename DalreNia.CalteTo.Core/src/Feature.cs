using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Data.SqlTypes;
using System.Reflection;
using IGeometry = NetTopologySuite.Geometries.Geometry;
using GeoAPI.Operations.Buffer;
using Microsoft.SqlServer.Types;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using NetTopologySuite.Operation.Valid;

namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// Represents a single feature(includes id, featureSourceColumnValues, and shape).
	/// </summary>
	[Serializable]
	public class Feature
	{
		private const int defaultQuadrantSegments = 8;
		private const string GEOM_EMPTY = "GEOMETRYCOLLECTION EMPTY";

		[Obfuscation(Exclude = true)]
		private byte[] wellKnownBinary;
		[Obfuscation(Exclude = true)]
		private string id;
		[Obfuscation(Exclude = true)]
		private object tag;
		[Obfuscation(Exclude = true)]
		private Dictionary<string, string> columnValues;
		[Obfuscation(Exclude = true)]
		private RectangleShape boundingBox;
		[Obfuscation(Exclude = true)]
		private static bool? canMakeValidFlag;

		/// <summary>
		/// Creates an empty feature.
		/// </summary>
		public Feature()
			: this(null, null, (IEnumerable<string>)null, null)
		{
		}

		/// <summary>
		/// Creates a feature from a shape.
		/// </summary>
		/// <param name="baseShape">The shape used to create the feature.</param>
		public Feature(BaseShape baseShape)
			: this(baseShape.GetWellKnownBinary(), baseShape.Id, (IEnumerable<string>)null, baseShape.Tag)
		{
		}

		/// <summary>
		/// Creates a feature from well known binary.
		/// </summary>
		/// <param name="wellKnownBinary">The well known binary of the shape.</param>
		public Feature(byte[] wellKnownBinary)
			: this(wellKnownBinary, null, (IEnumerable<string>)null, null)
		{
		}

		/// <summary>
		/// Creates a feature from well known binary and an id.
		/// </summary>
		/// <param name="wellKnownBinary">The well known binary of the shape.</param>
		/// <param name="id">The id of the feature.</param>
		public Feature(byte[] wellKnownBinary, string id)
			: this(wellKnownBinary, id, (IEnumerable<string>)null, null)
		{
		}

		/// <summary>
		/// Creates a feature from well known text.
		/// </summary>
		/// <param name="wellKnownText">The well known text of the shape.</param>
		public Feature(string wellKnownText)
			: this(BaseShape.CreateShapeFromWellKnownData(wellKnownText).GetWellKnownBinary(), Guid.NewGuid().ToString(), (IEnumerable<string>)null, null)
		{
		}

		/// <summary>
		/// Creates a feature from well known text and an id.
		/// </summary>
		/// <param name="wellKnownText">The well known text of the shape.</param>
		/// <param name="id">The id of the feature.</param>
		public Feature(string wellKnownText, string id)
			: this(BaseShape.CreateShapeFromWellKnownData(wellKnownText).GetWellKnownBinary(), id, (IEnumerable<string>)null, null)
		{
		}

		/// <summary>
		/// Creates a feature from a shape and its column values.
		/// </summary>
		/// <param name="baseShape">The shape used to create the feature.</param>
		/// <param name="columnValues">The column values of the feature.</param>
		public Feature(BaseShape baseShape, IDictionary<string, string> columnValues)
			: this(baseShape.GetWellKnownBinary(), baseShape.Id, columnValues, baseShape.Tag)
		{
		}

		/// <summary>
		/// Creates a feature from a shape and its column values in the form "name:value".
		/// </summary>
		/// <param name="baseShape">The shape used to create the feature.</param>
		/// <param name="columnValues">The column values of the feature.</param>
		public Feature(BaseShape baseShape, IEnumerable<string> columnValues)
			: this(baseShape.GetWellKnownBinary(), baseShape.Id, columnValues, baseShape.Tag)
		{
		}

		/// <summary>
		/// Creates a feature from well known text, an id and column values.
		/// </summary>
		/// <param name="wellKnownText">The well known text of the shape.</param>
		/// <param name="id">The id of the feature.</param>
		/// <param name="columnValues">The column values of the feature.</param>
		public Feature(string wellKnownText, string id, IDictionary<string, string> columnValues)
			: this(BaseShape.CreateShapeFromWellKnownData(wellKnownText).GetWellKnownBinary(), id, columnValues, null)
		{
		}

		/// <summary>
		/// Creates a feature from well known text, an id and column values in the form "name:value".
		/// </summary>
		/// <param name="wellKnownText">The well known text of the shape.</param>
		/// <param name="id">The id of the feature.</param>
		/// <param name="columnValues">The column values of the feature.</param>
		public Feature(string wellKnownText, string id, IEnumerable<string> columnValues)
			: this(BaseShape.CreateShapeFromWellKnownData(wellKnownText).GetWellKnownBinary(), id, columnValues, null)
		{
		}

		/// <summary>
		/// Creates a feature from well known binary, an id and column values in the form "name:value".
		/// </summary>
		/// <param name="wellKnownBinary">The well known binary of the shape.</param>
		/// <param name="id">The id of the feature.</param>
		/// <param name="columnValues">The column values of the feature.</param>
		public Feature(byte[] wellKnownBinary, string id, IEnumerable<string> columnValues)
			: this(wellKnownBinary, id, columnValues, null)
		{
		}

		private Feature(byte[] wellKnownBinary, string id, IEnumerable<string> columnValues, object tag)
		{
			// Column names are matched without regard to case, so "Name:a" and "NAME:b" in one
			// input are duplicates and Add throws.
			this.columnValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			linkColumnValues = new Dictionary<string, Collection<LinkColumnValue>>();
			if (columnValues != null)
			{
				foreach (string columnValue in columnValues)
				{
					Validators.CheckFeatureColumnValueContainsColon(columnValue, "columnValues");
					string columnName = columnValue.Split(new char[] { ':' })[0].Trim();
					string value = columnValue.Substring(columnValue.IndexOf(':') + 1).Trim();
					this.columnValues.Add(columnName, value);
				}
			}
			if (wellKnownBinary != null)
			{
				// The caller's array is copied, so later edits to it do not change this feature.
				this.wellKnownBinary = new byte[wellKnownBinary.Length];
				Array.Copy(wellKnownBinary, 0, this.wellKnownBinary, 0, wellKnownBinary.Length);
			}
			this.id = id;
			boundingBox = null;
			this.tag = tag;
		}

		/// <summary>
		/// Creates a feature from well known binary, an id and column values.
		/// </summary>
		/// <param name="wellKnownBinary">The well known binary of the shape.</param>
		/// <param name="id">The id of the feature.</param>
		/// <param name="columnValues">The column values of the feature.</param>
		public Feature(byte[] wellKnownBinary, string id, IDictionary<string, string> columnValues)
			: this(wellKnownBinary, id, columnValues, null)
		{
		}

		private Feature(byte[] wellKnownBinary, string id, IDictionary<string, string> columnValues, object tag)
		{
			// This overload builds the link column dictionary case-insensitive, while the
			// "name:value" overload builds it with the default case-sensitive comparer.
			linkColumnValues = new Dictionary<string, Collection<LinkColumnValue>>(StringComparer.OrdinalIgnoreCase);
			if (wellKnownBinary != null)
			{
				this.wellKnownBinary = new byte[wellKnownBinary.Length];
				Array.Copy(wellKnownBinary, 0, this.wellKnownBinary, 0, wellKnownBinary.Length);
			}
			this.id = id;
			if (columnValues == null)
			{
				this.columnValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			}
			else
			{
				// Copying into a new case-insensitive dictionary throws if the source holds two
				// keys that differ only by case.
				this.columnValues = new Dictionary<string, string>(columnValues, StringComparer.OrdinalIgnoreCase);
			}
			boundingBox = null;
			this.tag = tag;
		}

		/// <summary>
		/// Creates a point feature from a vertex.
		/// </summary>
		/// <param name="vertex">The vertex of the point.</param>
		public Feature(Vertex vertex)
			: this(vertex, Guid.NewGuid().ToString(), (IEnumerable<string>)null)
		{
		}

		/// <summary>
		/// Creates a point feature from a vertex and an id.
		/// </summary>
		/// <param name="vertex">The vertex of the point.</param>
		/// <param name="id">The id of the feature.</param>
		public Feature(Vertex vertex, string id)
			: this(vertex, id, (IEnumerable<string>)null)
		{
		}

		/// <summary>
		/// Creates a point feature from a vertex, an id and column values in the form "name:value".
		/// </summary>
		/// <param name="vertex">The vertex of the point.</param>
		/// <param name="id">The id of the feature.</param>
		/// <param name="columnValues">The column values of the feature.</param>
		public Feature(Vertex vertex, string id, IEnumerable<string> columnValues)
			: this(vertex.X, vertex.Y, id, columnValues)
		{
		}

		/// <summary>
		/// Creates a point feature from a vertex, an id and column values.
		/// </summary>
		/// <param name="vertex">The vertex of the point.</param>
		/// <param name="id">The id of the feature.</param>
		/// <param name="columnValues">The column values of the feature.</param>
		public Feature(Vertex vertex, string id, IDictionary<string, string> columnValues)
			: this(vertex.X, vertex.Y, id, columnValues)
		{
		}

		/// <summary>
		/// Creates a point feature from coordinates.
		/// </summary>
		/// <param name="x">The x coordinate.</param>
		/// <param name="y">The y coordinate.</param>
		public Feature(double x, double y)
			: this(x, y, Guid.NewGuid().ToString(), (IEnumerable<string>)null)
		{
		}

		/// <summary>
		/// Creates a point feature from coordinates and an id.
		/// </summary>
		/// <param name="x">The x coordinate.</param>
		/// <param name="y">The y coordinate.</param>
		/// <param name="id">The id of the feature.</param>
		public Feature(double x, double y, string id)
			: this(x, y, id, (IEnumerable<string>)null)
		{
		}

		/// <summary>
		/// Creates a point feature from coordinates, an id and column values in the form "name:value".
		/// </summary>
		/// <param name="x">The x coordinate.</param>
		/// <param name="y">The y coordinate.</param>
		/// <param name="id">The id of the feature.</param>
		/// <param name="columnValues">The column values of the feature.</param>
		public Feature(double x, double y, string id, IEnumerable<string> columnValues)
			: this(new PointShape(x, y).GetWellKnownBinary(), id, columnValues)
		{
		}

		/// <summary>
		/// Creates a point feature from coordinates, an id and column values.
		/// </summary>
		/// <param name="x">The x coordinate.</param>
		/// <param name="y">The y coordinate.</param>
		/// <param name="id">The id of the feature.</param>
		/// <param name="columnValues">The column values of the feature.</param>
		public Feature(double x, double y, string id, IDictionary<string, string> columnValues)
			: this(new PointShape(x, y).GetWellKnownBinary(), id, columnValues)
		{
		}

		/// <summary>
		/// Check whether can make the feature valid.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance can make valid; otherwise, <c>false</c>.
		/// </value>
		public bool CanMakeValid
		{
			get
			{
				// The result is cached in a static field, so the check runs at most once per
				// process on a single thread and is shared by every feature.
				if (!canMakeValidFlag.HasValue)
				{
					canMakeValidFlag = SqlTypesGeometryHelper.IsSqlTypesGeometryTypeAvailable();
				}
				return canMakeValidFlag.Value;
			}
		}

		[Obfuscation]
		private Dictionary<string, Collection<LinkColumnValue>> linkColumnValues;
		/// <summary>
		/// Gets the link column values. The LinkColumnValues do not serialize with the object.
		/// </summary>
		/// <value>The link column values.</value>
		public Dictionary<string, Collection<LinkColumnValue>> LinkColumnValues { get { return linkColumnValues; } }

        /// <summary>
		/// Gets the well known binary. The default value for <c>outerRingOrder</c> is RingOrder.Unknown which means use the original binary.
		/// If the original binary is null it will create a new binary using RingOrder.ClockWise.
		/// </summary>
		/// <returns>
		/// A <c>byte[ ]</c> object that represents the shapes contained in this feature.
		/// </returns>
		public byte[] GetWellKnownBinary()
		{
			return GetWellKnownBinary(RingOrder.Unknown);
		}

		/// <summary>
		/// Gets the well known binary, using <c>byteOrder</c> for Byte Ordering. The default value for <c>outerRingOrder</c> is RingOrder.Unknown which means use the original binary.
		/// If the original binary is null it will create a new binary using RingOrder.ClockWise.
		/// </summary>
		/// <param name="byteOrder">Byte Order</param>
		/// <returns>
		/// A <c>byte[ ]</c> object that represents the shapes contained in this feature.
		/// </returns>
		/// <remarks>For systems like ORACLE Spatial or PostGIS which read well known binary
		/// in a different Byte Order than DalreNia uses, it is possible to specify the Byte Order 
		/// to save the well known binary in that order. However, if the saving format is well known text,
		/// this is unnecessary.</remarks>
		public byte[] GetWellKnownBinary(WkbByteOrder byteOrder)
		{
			Validators.CheckWkbByteOrderIsValid(byteOrder, "byteOrder");

			return GetWellKnownBinaryCore(RingOrder.Unknown, byteOrder);
		}

		/// <summary>
		/// Gets the well known binary. The default value for <c>outerRingOrder</c> is RingOrder.Unknown which means use the original binary.
		/// If the original binary is null it will create a new binary using RingOrder.ClockWise.
		/// </summary>
		/// <param name="outerRingOrder">The outer ring order.</param>
		/// <returns>
		/// A <c>byte[ ]</c> object that represents the shapes contained in this feature.
		/// </returns>
		public byte[] GetWellKnownBinary(RingOrder outerRingOrder)
		{
			Validators.CheckRingOrderIsValid(outerRingOrder, "outerRingOrder");

			return GetWellKnownBinaryCore(outerRingOrder, WkbByteOrder.LittleEndian);
		}

		/// <summary>
		/// Gets the well known binary, using <c>outerRingOrder</c> for RingOrder, and <c>byteOrder</c> for Byte Ordering.
		/// If the original binary is null it will create a new binary using RingOrder.ClockWise.
		/// </summary>
		/// <param name="outerRingOrder">The outer ring order.</param>
		/// <param name="byteOrder">Byte Order</param>
		/// <returns>
		/// A <c>byte[ ]</c> object that represents the shapes contained in this layer.
		/// </returns>
		/// <remarks>For systems like ORACLE Spatial or PostGIS which read well known binary
		/// in a different Byte Order than DalreNia uses, it is possible to specify the Byte Order 
		/// to save the well known binary in that order. However, if the saving format is well known text,
		/// this is unnecessary.</remarks>
		public byte[] GetWellKnownBinary(RingOrder outerRingOrder, WkbByteOrder byteOrder)
		{
			Validators.CheckRingOrderIsValid(outerRingOrder, "outerRingOrder");
			Validators.CheckWkbByteOrderIsValid(byteOrder, "byteOrder");

			return GetWellKnownBinaryCore(outerRingOrder, byteOrder);
		}

		/// <summary>
		/// Implements the functionality of the GetWellKnownBinary(RingOrder outerRingOrder) method.
		/// </summary>
		/// <param name="outerRingOrder">The outer ring order.</param>
		/// <returns>
		/// A byte array object that represents the well known binary.
		/// </returns>
        [Obsolete("This method is obsolete, please use GetWellKnownBinaryCore(RingOrder outerRingOrder, WkbByteOrder byteOrder) instead. This API is obsolete and may be removed in or after version 8.0.")]
		protected virtual byte[] GetWellKnownBinaryCore(RingOrder outerRingOrder)
		{
            return GetWellKnownBinaryCore(outerRingOrder, WkbByteOrder.LittleEndian);
        }

        /// <summary>
        /// Implements the functionality of the GetWellKnownBinary(RingOrder outerRingOrder, WkbByteOrder byteOrder) method.
        /// </summary>
        /// <param name="outerRingOrder">The outer ring order.</param>
        /// <param name="byteOrder">Byte Order</param>
        /// <returns>
        /// A byte array object that represents the well known binary.
        /// </returns>
        protected virtual byte[] GetWellKnownBinaryCore(RingOrder outerRingOrder, WkbByteOrder byteOrder)
        {
			byte[] rawWellKnownBinary = null;
			// RingOrder.Unknown returns a copy of the stored bytes untouched when they are stored
			// in byteOrder. Another byte order or any other ring order rebuilds the binary through
			// the shape.
			if (outerRingOrder == RingOrder.Unknown && (wellKnownBinary == null || wellKnownBinary[0] == (byte)byteOrder))
			{
				if (wellKnownBinary == null)
				{
					// A feature with no binary yields null. IsValid relies on this to report
					// false.
					rawWellKnownBinary = null;
				}
				else
				{
					rawWellKnownBinary = new byte[wellKnownBinary.Length];
					Array.Copy(wellKnownBinary, 0, rawWellKnownBinary, 0, wellKnownBinary.Length);
				}
			}
			else
			{
				// The shape is rebuilt from the stored binary on every call, so asking for a ring
				// order costs a full parse.
				BaseShape shape = GetShape();
				if (shape != null)
				{
					rawWellKnownBinary = shape.GetWellKnownBinary(outerRingOrder, byteOrder);
				}
			}
			return rawWellKnownBinary;
		}

		/// <summary>
		/// Gets the Unique identifier of the feature. 
		/// </summary>
		/// <value>A <see cref="string"/> object that represents a Unique identifier of this feature.</value>
		public string Id
		{
			get
			{
				// A missing or empty id is replaced on first read by a new Guid string, which is
				// then kept. Two reads return the same value, but features built without an id get
				// different ids.
				if (String.IsNullOrEmpty(id))
				{
					id = Guid.NewGuid().ToString();
				}
				return id;
			}
			set { id = value; }
		}

		/// <summary>
		/// Gets or sets a user-defined object to attach to the feautre.
		/// </summary>
		/// <value>An object that represents a user-defined object. This could be a string; an integer; a Double; a Point; a PolygonShape object, or any other object. If the user specifies a class derived from the System.Object class, DalreNia must be able to serialize the class.</value>
		public object Tag
		{
			get { return tag; }
			set { tag = value; }
		}

		/// <summary>
		/// Gets the column values of this feature.
		/// </summary>
		/// <value>A <see cref="Dictionary{String,String}"/> object that represents the column values of this feature.</value>
		public Dictionary<string, string> ColumnValues
		{
			get { return columnValues; }
		}

		/// <summary>
		/// Returns the well known text of this feature.
		/// </summary>
		/// <returns>
		/// A well-known string representing this feature.
		/// </returns>
		public override string ToString()
		{
			return GetWellKnownText();
		}

		/// <summary>
		/// Returns the well-known type of this object.
		/// </summary>
		/// <returns>A WellKnownType value specifying the type of this object.</returns>
		/// <exception cref="T:System.ArgumentException">Parameter is not a valid value within the WellKnownType enumeration.</exception>
		public WellKnownType GetWellKnownType()
		{
			return GetWellKnownTypeCore();
		}

		/// <summary>
		/// Returns the well-known type of this object.
		/// </summary>
		/// <returns>A WellKnownType value specifying the type of this object.</returns>
		/// <exception cref="T:System.ArgumentException">Parameter is not a valid value within the WellKnownType enumeration.</exception>
		protected virtual WellKnownType GetWellKnownTypeCore()
		{
			return (WkbHelper.GetWellKnownTypeFromWkb(wellKnownBinary));
		}

		/// <summary>
		/// Returns the the shape object represented in this feature.
		/// </summary>
		/// <returns>A BaseShape object that represents the shape data of this feature.</returns>
		public BaseShape GetShape()
		{
			return GetShapeCore();
		}

		/// <summary>
		/// Gets the well known text.
		/// </summary>
		/// <returns>A well-known string representing this feature.</returns>
		/// <exception cref="T:System.ArgumentException">Object does not have a valid value for this property.</exception>
		/// <exception cref="T:System.NotSupportedException">Wkb byte order cannot be determined.</exception>
		public string GetWellKnownText()
		{
			return GetWellKnownTextCore(RingOrder.Unknown);
		}

		/// <summary>
		/// Gets the well known text.
		/// </summary>
		/// <param name="outerRingOrder">The outer ring order.</param>
		/// <returns>
		/// A well-known string representing this feature.
		/// </returns>
		/// <exception cref="T:System.ArgumentException">Object does not have a valid value for this property.</exception>
		/// <exception cref="T:System.NotSupportedException">Wkb byte order cannot be determined.</exception>
		public string GetWellKnownText(RingOrder outerRingOrder)
		{
			return GetWellKnownTextCore(outerRingOrder);
		}

		/// <summary>
		/// Gets the well known text.
		/// </summary>
		/// <param name="outerRingOrder">The outer ring order.</param>
		/// <returns>
		/// A well-known string representing this feature.
		/// </returns>
		/// <exception cref="T:System.ArgumentException">Object does not have a valid value for this property.</exception>
		/// <exception cref="T:System.NotSupportedException">Wkb byte order cannot be determined.</exception>
		protected virtual string GetWellKnownTextCore(RingOrder outerRingOrder)
		{
			BaseShape shape = GetShape();
			// A feature with no shape gives an empty string here, not null, so ToString never
			// returns null.
			string text = string.Empty;
			if (shape != null)
			{
				text = shape.GetWellKnownText(outerRingOrder);
			}
			return text;
		}

		/// <summary>
		/// Gets the GeoJson.
		/// </summary>
		/// <returns>A GeoJson string representing this feature.</returns>
		/// <exception cref="T:System.ArgumentException">Object does not have a valid value for this property.</exception>
		/// <exception cref="T:System.NotSupportedException">Wkb byte order cannot be determined.</exception>
		public string GetGeoJson()
		{
			return GetGeoJsonCore();
		}

		/// <summary>
		/// Implements the functionality of the GetGeoJson method.
		/// </summary>
		/// <returns>
		/// A GeoJson string representing this feature.
		/// </returns>
		protected virtual string GetGeoJsonCore()
		{
			return GeoJsonHelper.GetGeoJson(this);
		}

		/// <summary>
		/// Creates the feature from a GeoJson string.
		/// </summary>
		/// <param name="geoJson">The GeoJson</param>
		/// <returns>A <see cref="Feature"/> object that was created base on the GeoJson</returns>
		public static Feature CreateFeatureFromGeoJson(string geoJson)
		{
			return (Feature)GeoJsonHelper.FromGeoJson(geoJson);
		}

        /// <summary>
        /// Creates a <see cref="Feature"/> instance base on the well known binary data passed in.
        /// </summary>
        /// <param name="wellKnownBinary">The well known binary data used to create the new Shape.</param>
        /// <returns>A <see cref="Feature"/> object that was created base on the well known binary data.</returns>
        public static Feature CreateFeatureFromWellKnownData(byte[] wellKnownBinary)
        {
            Validators.CheckParameterIsNotNull(wellKnownBinary, "wellKnownBinary");

            return new Feature(wellKnownBinary);
        }

        /// <summary>
		/// Creates a <see cref="Feature"/> instance base on the well known text data passed in.
		/// </summary>
		/// <param name="wellKnownText">The well known text data used to create the new Feature.</param>
		/// <returns>A <see cref="Feature"/> object that was created base on the well known text data.</returns>
		public static Feature CreateFeatureFromWellKnownData(string wellKnownText)
		{
			Validators.CheckParameterIsNotNull(wellKnownText, "wellKnownText");

			return new Feature(wellKnownText);
		}

		/// <summary>
		/// Gets the bounding box of the feature.
		/// </summary>
		/// <returns>A <see cref="RectangleShape"/> object that represents the bounding box of this feature.</returns>
		public RectangleShape GetBoundingBox()
		{
			return GetBoundingBoxCore();
		}

		/// <summary>
		/// Implements the functionality of the GetBoundingBox method.
		/// </summary>
		/// <returns>A <see cref="RectangleShape"/> object that represents the bounding box of this feature.</returns>
		protected virtual RectangleShape GetBoundingBoxCore()
		{
            // The bounding box is computed once and cached. SetWellKnownBinary and the obsolete
            // WellKnownBinary setter replace the binary without resetting it, so after them the
            // cached box can differ from the shape.
            if (boundingBox == null)
            {
                boundingBox = WkbHelper.GetBoundingBoxFromWkb(wellKnownBinary);
            }

            // A clone is returned so callers cannot change the cached box.
            return (RectangleShape)boundingBox.CloneDeep();
		}

		/// <summary>
		/// Creates a deep copy of the feature.
		/// </summary>
		/// <param name="returningColumnNames">A collection of column names.</param>
		/// <returns>A <see cref="Feature"/> object that is the same as the original.</returns>
		/// <overloads>
		/// <summary>
		///  Creates a deep copy of the feature.
		/// </summary>
		///<summary>
		/// Creates a deep copy of the feature.
		/// </summary>
		/// <param name="returningColumnNamesType">The type of colum names.</param>
		/// <returns>A <see cref="Feature"/> object that is the same as the original.</returns>
		/// <exception cref="ArgumentException">When the <paramref name="returningColumnNamesType"/> object is not a valid value within the ReturningColumnsType enumeration.</exception>
		/// </overloads>
		public Feature CloneDeep(IEnumerable<string> returningColumnNames)
		{
			return CloneDeepCore(returningColumnNames);
		}

		private Feature CloneDeepCore(IEnumerable<string> returningColumnNames)
		{
			// With no names requested, the copy keeps only the shape and id. Tag, column values
			// and link column values are not carried over.
			if (returningColumnNames == null || returningColumnNames.Count() == 0)
			{
				return new Feature(wellKnownBinary, Id);
			}
			else
			{
				// This dictionary uses the default comparer, but the constructor copies it into a
				// case-insensitive one. Two requested names that differ only by case would throw
				// there.
				Dictionary<string, string> columns = new Dictionary<string, string>();

				foreach (string columnName in returningColumnNames)
				{
					string columnNameOfItem = columnName;

					// Lookup in columnValues ignores case, so the requested spelling of a name
					// becomes the key in the copy.
					if (columnValues != null && columnValues.ContainsKey(columnNameOfItem))
					{
						columns.Add(columnNameOfItem, columnValues[columnNameOfItem]);
					}
				}

				Feature returnValue = new Feature(wellKnownBinary, Id, columns);

				foreach (string columnName in returningColumnNames)
				{
					string columnNameOfItem = columnName;

					if (linkColumnValues != null && linkColumnValues.ContainsKey(columnNameOfItem))
					{
                        // The same Collection instance is assigned to both features, so the link
                        // values are shared, not copied.
                        returnValue.LinkColumnValues[columnNameOfItem] = linkColumnValues[columnNameOfItem];
					}
				}

				return returnValue;
			}
		}

		/// <summary>
		/// Creates a deep copy of the feature.
		/// </summary>
		/// <param name="returningColumnNamesType">The type of colum names.</param>
		/// <returns>A <see cref="Feature"/> object that is the same as the original.</returns>
		/// <exception cref="ArgumentException">When the <paramref name="returningColumnNamesType"/> object is not a valid value within the ReturningColumnsType enumeration.</exception>
		public Feature CloneDeep(ReturningColumnsType returningColumnNamesType)
		{
			Validators.CheckReturningColumnNamesTypeIsValid(returningColumnNamesType, "returningColumnNamesType");

			Collection<string> returningColumnNames = new Collection<string>();
			// NoColumns leaves the list empty, which CloneDeepCore treats as "copy shape and id
			// only".
			switch (returningColumnNamesType)
			{
				case ReturningColumnsType.NoColumns:
					break;
				case ReturningColumnsType.AllColumns:
					foreach (string columnName in columnValues.Keys)
					{
						returningColumnNames.Add(columnName);
					}
					break;
				default:
					break;
			}

			return CloneDeep(returningColumnNames);
		}

		/// <summary>
		/// Creates a deep copy of the feature.
		/// </summary>
		/// <returns>A <see cref="Feature"/> object that is the same as the original.</returns>
		public Feature CloneDeep()
		{
			return CloneDeep(ReturningColumnsType.AllColumns);
		}

		/// <summary>
		/// Determines if the object is a valid shape or an empty shape.
		/// </summary>
		/// <returns> True if the current object is a valid shape or an empty shape; otherwise, false.</returns>
		public bool IsValid()
		{
			// This checks only that binary is present. The geometry itself is not checked for
			// topological validity. For that, see GetInvalidReason.
			return GetWellKnownBinary() != null;
		}

		/// <summary>
		/// Returns the where one or more features are combined together (also known as the Union of its component geometries).
		/// </summary>
		/// <param name="targetFeatures">A array of <see cref="Feature"/> features.</param>
		/// <returns>A feature that is result of the union.</returns>
		/// <remarks>If the value of feautre's id is empty, then the method will automatically assign a unique id to it.</remarks>
		public static Feature Union(IEnumerable<Feature> targetFeatures)
		{
			Validators.CheckParameterIsNotNull(targetFeatures, "targetFeatures");

			// The sequence is counted here and enumerated again later, so it must give the same
			// items each time it is read.
			int count = 0;
			foreach (Feature item in targetFeatures)
			{
				count++;
			}
			byte[] wellKnownBinary = GetUnionByNTS(targetFeatures, count);

            return new Feature(wellKnownBinary);
        }

		private static byte[] GetUnionByNTS(IEnumerable<Feature> targetFeatures, int count)
		{
			bool isExsitGeometryCollection = false;
			// Each feature's shape is parsed just to test for a geometry collection, and parsed
			// again below.
			List<Feature> features = new List<Feature>(targetFeatures);
			features.ForEach(new Action<Feature>(delegate(Feature feature)
			{
				if (feature.GetShape() is GeometryCollectionShape)
				{
					isExsitGeometryCollection = true;
				}
			}));
			// When any input is a collection, all shapes go through
			// UnionIncludeGeometryCollections instead of pairwise NTS unions.
			if (isExsitGeometryCollection)
			{
				List<BaseShape> targetShapes = new List<BaseShape>();
				features.ForEach(new Action<Feature>(delegate(Feature feature)
				{
					targetShapes.Add(feature.GetShape());
				}));
				GeometryCollectionShape geometryCollection = GeometryCollectionShape.UnionIncludeGeometryCollections(targetShapes);
				Geometry targetshapeOne = ShapeConverter.ShapeToJtsShape(geometryCollection);
				WKBWriter wkbWriter = new WKBWriter(ByteOrder.LittleEndian);
				return wkbWriter.Write(targetshapeOne);
			}
			else
			{
				Geometry[] temp = new Geometry[count];
				int i = 0;
				foreach (Feature feature in targetFeatures)
				{
					temp[i] = ShapeConverter.ShapeToJtsShape(feature.GetWellKnownBinary());
					i++;
				}

				// An empty input leaves temp with length zero, so temp[0] throws.
				Geometry unionedShape = temp[0];
				for (int index = 1; index < temp.Length; index++)
				{
					// Shapes are merged left to right. For example, with three inputs the result
					// is (a ∪ b) ∪ c.
					unionedShape = (Geometry)unionedShape.Union(temp[index]);
				}
				WKBWriter wkbWriter = new WKBWriter(ByteOrder.LittleEndian);
				return wkbWriter.Write(unionedShape);
			}
		}

		/// <summary>
		/// Returns the where the current shape is combined together with the targetFeature feature (also known as the Union of its component geometries).
		/// </summary>
		/// <param name="targetFeature">A <see cref="Feature"/> object that represents the target's shape.</param>
		/// <returns>A feature that is result of the union.</returns>
		public Feature Union(Feature targetFeature)
		{
			Validators.CheckParameterIsNotNull(targetFeature, "targetFeature");

            // Union builds a feature from binary alone, so the result has no column values and a
            // fresh id on first read.
            Feature returnValue = Union(new Feature[] { this, targetFeature });
            // This loop adds entries to the same dictionary it enumerates.
            foreach (KeyValuePair<string, string> keyValue in returnValue.ColumnValues)
            {
                returnValue.ColumnValues.Add(keyValue.Key, keyValue.Value);
            }
            return returnValue;
		}

        /// <summary>
        /// Returns the buffered shape of the passed in shape.
        /// </summary>
        /// <param name="distance">The distance that controls how far the buffer extends from its original boundaries.</param>
        /// <param name="featureUnit">The current feature unit of the featureSource.</param>
        /// <param name="distanceUnit">The current unit used to measure distance.</param>
        /// <returns>A new shape that is buffered of current shape.</returns>
        public Feature Buffer(double distance, GeographyUnit featureUnit, DistanceUnit distanceUnit)
		{
            Validators.CheckGeographyUnitIsValid(featureUnit, "shapeUnit");
			Validators.CheckDistanceUnitIsValid(distanceUnit, "distanceUnit");

			return Buffer(distance, defaultQuadrantSegments, BufferCapType.Round, featureUnit, distanceUnit);
		}

        /// <summary>
        /// Returns the buffered shape of the passed in shape.
        /// </summary>
        /// <param name="distance">The distance that controls how far the buffer extends from its original boundaries.</param>
        /// <param name="quadrantSegments">An int that specifies the number of line segments used to approximate a quarter circle. The default is 8.</param>
        /// <param name="featureUnit">The current feature unit of the featureSource.</param>
        /// <param name="distanceUnit">The current unit used to measure distance.</param>
        /// <returns>A new shape that is buffered of current shape.</returns>
        public Feature Buffer(double distance, int quadrantSegments, GeographyUnit featureUnit, DistanceUnit distanceUnit)
		{
			Validators.CheckIfInputValueIsInRange(quadrantSegments, "quadrantSegments", 3, RangeCheckingInclusion.IncludeValue, 100, RangeCheckingInclusion.IncludeValue);
            Validators.CheckGeographyUnitIsValid(featureUnit, "shapeUnit");
			Validators.CheckDistanceUnitIsValid(distanceUnit, "distanceUnit");

			return Buffer(distance, quadrantSegments, BufferCapType.Round, featureUnit, distanceUnit);
		}

        /// <summary>
        /// Returns the buffered shape of the passed in shape.
        /// </summary>
        /// <param name="distance">The distance that controls how far the buffer extends from its original boundaries.</param>
        /// <param name="quadrantSegments">An int that specifies the number of line segments used to approximate a quarter circle. The default is 8.</param>
        /// <param name="bufferCapType">A BufferCapType enumeration that specifies whether to use Round, Butt, or Square buffering. The default is Round.</param>
        /// <param name="featureUnit">The current feature unit of the featureSource.</param>
        /// <param name="distanceUnit">The current unit used to measure distance.</param>
        /// <returns>A new shape that is buffered of current shape.</returns>
        public Feature Buffer(double distance, int quadrantSegments, BufferCapType bufferCapType, GeographyUnit featureUnit, DistanceUnit distanceUnit)
		{
			Validators.CheckIfInputValueIsInRange(quadrantSegments, "quadrantSegments", 3, RangeCheckingInclusion.IncludeValue, 100, RangeCheckingInclusion.IncludeValue);
			Validators.CheckBufferCapStyleIsValid(bufferCapType, "bufferCapStyle");
            Validators.CheckGeographyUnitIsValid(featureUnit, "shapeUnit");
			Validators.CheckDistanceUnitIsValid(distanceUnit, "distanceUnit");

            PointShape shape;
            DistanceUnit geoDistanceUnit;

            // In decimal degrees, the distance goes through meters so the minimum can be enforced.
            // It is then turned into a longitude span at the latitude of the shape's center point.
            // For example, 1 m stays 1 m, while 1 cm is raised to 0.02 m before conversion.
            if (featureUnit == GeographyUnit.DecimalDegree)
            {
                shape = this.GetShape().GetCenterPoint();
                distance = Conversion.ConvertMeasureUnits(distance, distanceUnit, DistanceUnit.Meter);

                //Exceptionally small buffers will cause exception when buffering on [Latitude=0, Longitude=0]. 
                //The minimum buffer becomes smaller after the [Latitude=0, Longitude=0] point. 
                //It's safer to use 0.02 to check the minimum distance of the buffer.
                if (distance >= 0 && distance < 0.02)
                {
                    distance = 0.02;
                }

                distance = Conversion.ConvertMeasureUnits(distance, DistanceUnit.Meter, distanceUnit);
                // The span is for the center point's latitude only. Shapes that cover a wide range
                // of latitudes get a buffer whose true width varies across them.
                distance = DecimalDegreesHelper.GetLongitudeDifferenceFromDistance(distance, distanceUnit, shape.Y);
            }
            else
            {
                // For projected units, the distance is only converted into the unit of the
                // feature's coordinates.
                geoDistanceUnit = Conversion.ConvertGeographyUnitToDistanceUnit(featureUnit);
				distance = Conversion.ConvertMeasureUnits(distance, distanceUnit, geoDistanceUnit);
			}

			byte[] wellKnownBinary = GetBufferedByNTS(distance, quadrantSegments, bufferCapType);
			// The result keeps this feature's raw id field, which may still be null, and its
			// column values. It does not keep the tag.
			return new Feature(wellKnownBinary, id, columnValues);
		}

		private byte[] GetBufferedByNTS(double distance, int quadrantSegments, BufferCapType bufferCapType)
		{
			MultipolygonShape multipolygonShape = null;
			Geometry jtsShape = ShapeConverter.ShapeToJtsShape(wellKnownBinary);
			BufferStyle bufferStyle = GetBufferStyles(bufferCapType);
			Geometry jtsShapeResult = (Geometry)jtsShape.Buffer(distance, quadrantSegments, bufferStyle);
			// The NTS type name is compared as a string, so only an exact GeometryCollection takes
			// this branch.
			if (jtsShapeResult.GetType().Name == "GeometryCollection")
			{
				multipolygonShape = new MultipolygonShape();
				return  multipolygonShape.GetWellKnownBinary();
			}
			BaseShape resultShape = ShapeConverter.JtsShapeToShape(jtsShapeResult);
			// The result is always wrapped as a multipolygon, so even a single polygon buffer
			// comes back as a MultipolygonShape.
			switch (resultShape.GetType().Name)
			{
				case "PolygonShape":
					multipolygonShape = new MultipolygonShape();
					multipolygonShape.Polygons.Add((PolygonShape)resultShape);
					break;
				case "MultipolygonShape":
					multipolygonShape = (MultipolygonShape)resultShape;
					break;
			}
			multipolygonShape.Id = Id;
			return multipolygonShape.GetWellKnownBinary();
		}

		private static BufferStyle GetBufferStyles(BufferCapType bufferCapType)
		{
			// Any cap type not listed below falls back to a butt cap.
			BufferStyle bufferStyle = BufferStyle.CapButt;
			switch (bufferCapType)
			{
				case BufferCapType.Round:
					bufferStyle = BufferStyle.CapRound;
					break;
				case BufferCapType.Square:
					bufferStyle = BufferStyle.CapSquare;
					break;
				case BufferCapType.Butt:
					bufferStyle = BufferStyle.CapButt;
					break;
			}
			return bufferStyle;
		}

		/// <summary>
		/// Returns a Boolean value indicating whether this feature contains other feature.
		/// </summary>
		/// <param name="targetFeature">A <see cref="Feature"/> object that represents the target's shape.</param>
		/// <returns>A <c>bool</c> object indicating whether this shape contains target shape.</returns>
		public bool Contains(Feature targetFeature)
		{
			Validators.CheckParameterIsNotNull(targetFeature, "targetFeature");
			Validators.CheckParameterIsValid(targetFeature, "targetFeature");

			bool returnValue = false;
			// Every relationship test parses both binaries into NTS geometries on each call, and
			// nothing is cached between calls.
			Geometry firstJtsShape = ShapeConverter.ShapeToJtsShape(wellKnownBinary);
			Geometry secondJtsShape = ShapeConverter.ShapeToJtsShape(targetFeature.GetWellKnownBinary());
			returnValue = firstJtsShape.Contains(secondJtsShape);
			return returnValue;
		}

		/// <summary>
		/// Returns a Boolean value indicating whether this feature crosses other feature.
		/// </summary>
		/// <param name="targetFeature">A <see cref="Feature"/> object that represents the target's shape.</param>
		/// <returns>A <c>bool</c> object  indicating whether the current shape crosses the passed in target shape.</returns>
		public bool Crosses(Feature targetFeature)
        {
			Validators.CheckParameterIsNotNull(targetFeature, "targetFeature");
			Validators.CheckParameterIsValid(targetFeature, "targetFeature");

			bool returnValue = false;
			Geometry firstJtsShape = ShapeConverter.ShapeToJtsShape(wellKnownBinary);
			Geometry secondJtsShape = ShapeConverter.ShapeToJtsShape(targetFeature.GetWellKnownBinary());
			returnValue = firstJtsShape.Crosses(secondJtsShape);
			return returnValue;
		}

		/// <summary>
		/// Returns a Boolean value indicating whether this feature is within other feature.
		/// </summary>
		/// <param name="targetFeature">A <see cref="Feature"/> object that represents the target's shape.</param>
		/// <returns>A <c>bool</c> object  indicating whether the current shape is within the target shape.</returns>
		public bool IsWithin(Feature targetFeature)
		{
			Validators.CheckParameterIsNotNull(targetFeature, "targetFeature");
			Validators.CheckParameterIsValid(targetFeature, "targetFeature");

			bool returnValue = false;
			Geometry firstJtsShape = ShapeConverter.ShapeToJtsShape(wellKnownBinary);
			Geometry secondJtsShape = ShapeConverter.ShapeToJtsShape(targetFeature.GetWellKnownBinary());
			returnValue = firstJtsShape.Within(secondJtsShape);
			return returnValue;
		}

		/// <summary>
		/// Returns a Boolean value indicating whether this feature intersects other feature.
		/// </summary>
		/// <param name="targetFeature">A <see cref="Feature"/> object that represents the target's shape.</param>
		/// <returns>A <c>bool</c> object  indicating whether the current shape intersects the passed in target shape.</returns>
		public bool Intersects(Feature targetFeature)
		{
			Validators.CheckParameterIsNotNull(targetFeature, "targetFeature");
			Validators.CheckParameterIsValid(targetFeature, "targetFeature");
			bool returnValue = false;
			Geometry firstJtsShape = ShapeConverter.ShapeToJtsShape(wellKnownBinary);
			Geometry secondJtsShape = ShapeConverter.ShapeToJtsShape(targetFeature.GetWellKnownBinary());
			returnValue = firstJtsShape.Intersects(secondJtsShape);
			return returnValue;
		}

		/// <summary>
		/// Returns a Boolean value indicating whether this feature is disjointed with other feature.
		/// </summary>
		/// <param name="targetFeature">A <see cref="Feature"/> object that represents the target's shape.</param>
		/// <returns>A <c>bool</c> object  indicating whether the current shape is disjointed with the passed in target shape.</returns>
		public bool IsDisjointed(Feature targetFeature)
		{
			Validators.CheckParameterIsNotNull(targetFeature, "targetFeature");
			Validators.CheckParameterIsValid(targetFeature, "targetFeature");

			bool returnValue = false;
			Geometry firstJtsShape = ShapeConverter.ShapeToJtsShape(wellKnownBinary);
			Geometry secondJtsShape = ShapeConverter.ShapeToJtsShape(targetFeature.GetWellKnownBinary());
			returnValue = firstJtsShape.Disjoint(secondJtsShape);
			return returnValue;
		}

		/// <summary>
		/// Returns a Boolean value indicating whether this feature is topologically equal with other feature.
		/// </summary>
		/// <param name="targetFeature">A <see cref="Feature"/> object that represents the target's shape.</param>
		/// <returns>A <c>bool</c> object  indicating whether the current shape is topologically equal with the passed in target shape.</returns>
		public bool IsTopologicallyEqual(Feature targetFeature)
		{
			Validators.CheckParameterIsNotNull(targetFeature, "targetFeature");
			Validators.CheckParameterIsValid(targetFeature, "targetFeature");

			bool returnValue = false;
			Geometry firstJtsShape = ShapeConverter.ShapeToJtsShape(wellKnownBinary);
			Geometry secondJtsShape = ShapeConverter.ShapeToJtsShape(targetFeature.GetWellKnownBinary());
			// Equals(IGeometry) is the topological test, so two shapes with the same point set but
			// different vertex order or start point compare equal.
			returnValue = firstJtsShape.Equals((IGeometry)secondJtsShape);
			return returnValue;
		}

		/// <summary>
		/// Returns a Boolean value indicating whether this feature overlapes with other feature.
		/// </summary>
		/// <param name="targetFeature">A <see cref="Feature"/> object that represents the target's shape.</param>
		/// <returns>A <c>bool</c> object  indicating whether the current shape overlapes with the passed in target shape.</returns>
		public bool Overlaps(Feature targetFeature)
		{
			Validators.CheckParameterIsNotNull(targetFeature, "targetFeature");
			Validators.CheckParameterIsValid(targetFeature, "targetFeature");

			bool returnValue = false;
			Geometry firstJtsShape = ShapeConverter.ShapeToJtsShape(wellKnownBinary);
			Geometry secondJtsShape = ShapeConverter.ShapeToJtsShape(targetFeature.GetWellKnownBinary());
			returnValue = firstJtsShape.Overlaps(secondJtsShape);
			return returnValue;
		}

		/// <summary>
		/// Returns a Boolean value indicating whether this feature touches other feature.
		/// </summary>
		/// <param name="targetFeature">A <see cref="Feature"/> object that represents the target's shape.</param>
		/// <returns>A <c>bool</c> object  indicating whether the current shape touches the passed in target shape.</returns>
		public bool Touches(Feature targetFeature)
		{
			Validators.CheckParameterIsNotNull(targetFeature, "targetFeature");
			Validators.CheckParameterIsValid(targetFeature, "targetFeature");

			Geometry firstJtsShape = ShapeConverter.ShapeToJtsShape(wellKnownBinary);
			Geometry secondJtsShape = ShapeConverter.ShapeToJtsShape(targetFeature.GetWellKnownBinary());
			bool returnValue = firstJtsShape.Touches(secondJtsShape);
			return returnValue;
		}

		/// <summary>
		/// Returns the shape that results from the geometric intersection of two other shapes, meaning only the common area shared by both shapes.
		/// </summary>
		/// <param name="targetFeature">A <see cref="Feature"/> object that represents the target's shape.</param>
		/// <returns> A feature whose shape is the geometric intersection of the current shape and the targetFeature parameter. </returns>
		public Feature GetIntersection(Feature targetFeature)
		{
			Validators.CheckParameterIsNotNull(targetFeature, "targetFeature");
			Validators.CheckParameterIsValid(targetFeature, "targetFeature");

			Feature feature = null;
			Geometry firstJtsShape = ShapeConverter.ShapeToJtsShape(wellKnownBinary);
			Geometry secondJtsShape = ShapeConverter.ShapeToJtsShape(targetFeature.GetWellKnownBinary());
			Geometry jtsShapeResult = (Geometry)firstJtsShape.Intersection(secondJtsShape);
			if (!jtsShapeResult.IsEmpty)
			{
				// The result carries this feature's id and columns, not those of the target.
				feature = new Feature(jtsShapeResult.ToBinary(), id, columnValues);
			}
			return feature;
		}

		/// <summary>
		/// Returns the shape that represents the p_geometry of all of the shapes with area topology elements from the current shape that remain after the targetFeature parameter's shape has been subtracted from the current shape. 
		/// </summary>
		/// <param name="targetFeature">A <see cref="Feature"/> object that represents the target's shape.</param>
		/// <returns>A feature that represents the geometrical difference of the current shape and the targetFeature parameter shape.</returns>
		public Feature GetDifference(Feature targetFeature)
		{
			Validators.CheckParameterIsNotNull(targetFeature, "targetFeature");
			Validators.CheckParameterIsValid(targetFeature, "targetFeature");

			Feature feature = null;
			Geometry firstJtsShape = ShapeConverter.ShapeToJtsShape(wellKnownBinary);
			Geometry secondJtsShape = ShapeConverter.ShapeToJtsShape(targetFeature.GetWellKnownBinary());
			Geometry jtsShapeResult = (Geometry)firstJtsShape.Difference(secondJtsShape);
			if (!jtsShapeResult.IsEmpty)
			{
				feature = new Feature(jtsShapeResult.ToBinary(), id, columnValues);
				return feature;
			}
			return feature;
		}

		/// <summary>
		/// Returns the shape that represents the convex hull of the current shape.
		/// </summary>
		/// <returns>A <c>Feature</c> object that represents the convex hull of the current shape.</returns>
		public Feature GetConvexHull()
		{
			// Unlike the other operations, this checks this feature rather than an argument.
			Validators.CheckFeatureIsValid(this);
			Feature feature = null;

			Geometry jtsShape = ShapeConverter.ShapeToJtsShape(wellKnownBinary);
			Geometry jtsShapeResult = (Geometry)jtsShape.ConvexHull();
			if (!jtsShapeResult.IsEmpty)
			{
				feature = new Feature(jtsShapeResult.ToBinary(), id, columnValues);
			}
			return feature;
		}

		internal Feature GetStartPoint()
		{
			// SRID 0 is used because the binary carries no reference system.
			SqlGeometry sqlGeometry = SqlGeometry.STGeomFromWKB(new SqlBytes(wellKnownBinary), 0);
			SqlGeometry temp = sqlGeometry.STStartPoint();
			Feature feature = null;
			// The text compared here comes from SqlGeometry, not NTS, and is matched against the
			// same constant.
			if (temp.ToString() != GEOM_EMPTY)
			{
				feature = new Feature(temp.STAsBinary().Value);
			}
			return feature;
		}

		internal Feature GetEndPoint()
		{
			SqlGeometry sqlGeometry = SqlGeometry.STGeomFromWKB(new SqlBytes(wellKnownBinary), 0);
			SqlGeometry temp = sqlGeometry.STEndPoint();
			Feature feature = null;
			if (temp.ToString() != GEOM_EMPTY)
			{
				feature = new Feature(temp.STAsBinary().Value);
			}
			return feature;
		}

		internal Collection<Vertex> GetAllPoints()
		{
			return GetAllPointsCore();
		}

        internal void SetWellKnownBinary(byte[] wkb)
        {
            // The array is stored as is, not copied, so the caller still shares it. The cached
            // bounding box is not reset.
            wellKnownBinary = wkb;
        }

		private Collection<Vertex> GetAllPointsCore()
		{
			Collection<Vertex> returnValue = new Collection<Vertex>();
			SqlGeometry sqlGeometry = SqlGeometry.STGeomFromWKB(new SqlBytes(wellKnownBinary), 0);
			// SQL Server point indexes start at 1, so the loop runs from 1 to count inclusive.
			int count = sqlGeometry.STNumPoints().Value;
			for (int i = 1; i <= count; i++)
			{
				SqlGeometry temp = sqlGeometry.STPointN(i);
				// Only X and Y are kept. Z and M values are dropped.
				returnValue.Add(new Vertex(temp.STX.Value, temp.STY.Value));
			}

			return returnValue;
		}

		/// <summary>
		/// Returns a string representing the reason why a the feature is <c>not</c> valid.
		/// </summary>
		/// <returns>A string representing the reason why a the feature is <c>not</c> valid.</returns>
		public string GetInvalidReason()
        {
            Geometry jtsShape = ShapeConverter.ShapeToJtsShape(wellKnownBinary);
			TopologyValidationError validationError = new IsValidOp(jtsShape).ValidationError;
			// IsValidOp gives a null ValidationError for a valid shape.
			string returnStr = validationError == null ? string.Empty : validationError.ToString();
			return returnStr;
		}

		/// <summary>
		/// Returns a Valid Feature.
		/// </summary>
		/// <returns>A <c>Feature</c> object that represents the valid shape.</returns>
		public Feature MakeValid()
		{
			return SqlTypesGeometryHelper.MakeValid(this);
		}

		#region Virtual Methods

		/// <summary>
		/// The actual wkb using to save the geometry. This property is obsoleted, please use method <c>GetWellKnownBinary</c> instead.
		/// </summary>
		[Obsolete("This property is obsoleted, please use method GetWellKnownBinary instead. This property is obsolete and may be removed in or after version 8.0.")]
		public byte[] WellKnownBinary
		{
            get { return wellKnownBinary; }
            set { wellKnownBinary = value; }
		}

		/// <summary>
		/// Implements the functionality of the GetShape method.
		/// </summary>
		/// <returns>A <c>BaseShape</c> object that represents the shape data of this feature.</returns>
		protected virtual BaseShape GetShapeCore()
		{
			BaseShape returnValue = null;
			if (wellKnownBinary != null)
			{
				// The shape is rebuilt from binary on each call, and id and tag are copied onto
				// it. The raw id field is used, so a missing id is not filled in here.
				returnValue = BaseShape.CreateShapeFromWellKnownData(wellKnownBinary);
				returnValue.Id = id;
				returnValue.Tag = tag;
			}
			return returnValue;
		}
		#endregion
	}
}

/*
 * Holds an ordered list of shapes of any kinds and converts it to and from NetTopologySuite
 * geometries. Constructors fill the list from given shapes or from well-known text or binary.
 * Conversion, deep cloning, vertex mapping and validation each go through the member shapes in
 * list order. UnionIncludeGeometryCollections merges shapes into one collection of unioned parts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Union;

namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// A collection of shapes of any kinds.
	/// </summary>
	[Serializable]
	public class GeometryCollectionShape : BaseShape
	{
		private Collection<BaseShape> shapes;

		public GeometryCollectionShape()
		{
			shapes = new Collection<BaseShape>();
		}

		public GeometryCollectionShape(IEnumerable<BaseShape> shapes)
			: this()
		{
			Validators.CheckParameterIsNotNull(shapes, "shapes");
			foreach (BaseShape shape in shapes)
			{
				this.shapes.Add(shape);
			}
		}

		public GeometryCollectionShape(string wellKnownText)
			: this()
		{
			LoadFromWellKnownData(wellKnownText);
		}

		public GeometryCollectionShape(byte[] wellKnownBinary)
			: this()
		{
			LoadFromWellKnownData(wellKnownBinary);
		}

		public Collection<BaseShape> Shapes
		{
			get { return shapes; }
		}

		/// <summary>
		/// The union of the shapes, geometry collections among them taken apart first. The
		/// result holds each part of the union as one shape.
		/// </summary>
		public static GeometryCollectionShape UnionIncludeGeometryCollections(IEnumerable<BaseShape> shapes)
		{
			Validators.CheckParameterIsNotNull(shapes, "shapes");
			List<Geometry> parts = new List<Geometry>();
			foreach (BaseShape shape in shapes)
			{
				// Each shape's geometry is split into its parts by ShapeConverter.Flatten before
				// the union.
				parts.AddRange(ShapeConverter.Flatten(shape.ToJtsShape()));
			}
			GeometryCollectionShape result = new GeometryCollectionShape();
			Geometry union = UnaryUnionOp.Union(parts);
			// A null union leaves the result empty.
			if (union != null)
			{
				// Empty parts of the union are dropped, so each added shape has geometry.
				foreach (Geometry part in ShapeConverter.Flatten(union).Where(g => !g.IsEmpty))
				{
					result.Shapes.Add(ShapeConverter.JtsShapeToShape(part));
				}
			}
			return result;
		}

		protected override WellKnownType GetWellKnownTypeCore()
		{
			return WellKnownType.GeometryCollection;
		}

		protected override BaseShape CloneDeepCore()
		{
			return new GeometryCollectionShape(shapes.Select(s => s.CloneDeep()));
		}

		internal override void LoadFromGeometry(Geometry geometry)
		{
			GeometryCollection collection = ShapeConverter.As<GeometryCollection>(geometry);
			// Clearing first makes loading replace the shapes already held rather than append to
			// them.
			shapes.Clear();
			for (int i = 0; i < collection.NumGeometries; i++)
			{
				shapes.Add(ShapeConverter.JtsShapeToShape(collection.GetGeometryN(i)));
			}
		}

		internal override Geometry ToGeometry(GeometryFactory factory, RingOrder outerRingOrder)
		{
			// Every member is converted with the same factory and ring order, and member order is
			// kept.
			return factory.CreateGeometryCollection(shapes.Select(s => s.ToGeometry(factory, outerRingOrder)).ToArray());
		}

		internal override void MapVertices(Func<Vertex, Vertex> map)
		{
			foreach (BaseShape shape in shapes)
			{
				shape.MapVertices(map);
			}
		}

		internal override string GetSimpleValidationError()
		{
			// An empty collection is invalid; otherwise the first member error in list order is
			// returned, or null when every member passes.
			if (shapes.Count == 0)
			{
				return "The geometry collection has no shapes.";
			}
			return shapes.Select(s => s.GetSimpleValidationError()).FirstOrDefault(e => e != null);
		}
	}
}

/*
 * Keeps a line as an ordered, editable collection of vertices, filled from vertices, well-known
 * text or well-known binary. It converts to and from a NetTopologySuite LineString for geometry
 * work. GetPointOnALine measures each segment with the shared GetLength, so decimal-degree lines
 * are measured by great-circle distance. A line is valid only with two or more vertices.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NetTopologySuite.Geometries;

namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// A line through two or more vertices.
	/// </summary>
	[Serializable]
	public class LineShape : LineBaseShape
	{
		private Collection<Vertex> vertices;

		public LineShape()
		{
			vertices = new Collection<Vertex>();
		}

		public LineShape(IEnumerable<Vertex> points)
			: this()
		{
			Validators.CheckParameterIsNotNull(points, "points");
			foreach (Vertex vertex in points)
			{
				vertices.Add(vertex);
			}
		}

		public LineShape(string wellKnownText)
			: this()
		{
			LoadFromWellKnownData(wellKnownText);
		}

		public LineShape(byte[] wellKnownBinary)
			: this()
		{
			LoadFromWellKnownData(wellKnownBinary);
		}

		public Collection<Vertex> Vertices
		{
			get { return vertices; }
		}

		/// <summary>
		/// Turns the line around: the last vertex becomes the first.
		/// </summary>
		public void ReversePoints()
		{
			// ToList takes the reversed order before Clear runs, so the loop below doesn't read
			// from the emptied collection.
			List<Vertex> reversed = vertices.Reverse().ToList();
			vertices.Clear();
			foreach (Vertex vertex in reversed)
			{
				vertices.Add(vertex);
			}
		}

		/// <summary>
		/// The point the distance along the line from its first or last vertex. A distance past
		/// the end gives the end vertex.
		/// </summary>
		public PointShape GetPointOnALine(StartingPoint startingPoint, double distance, GeographyUnit shapeUnit, DistanceUnit distanceUnit)
		{
			Validators.CheckGeographyUnitIsValid(shapeUnit, "shapeUnit");
			Validators.CheckDistanceUnitIsValid(distanceUnit, "distanceUnit");
			Validators.CheckShapeIsValidForOperation(this);

			// Starting from the last point walks a reversed copy; the line's own vertices stay in
			// order.
			List<Vertex> path = startingPoint == StartingPoint.LastPoint ? vertices.Reverse().ToList() : vertices.ToList();
			double remaining = distance;
			for (int i = 1; i < path.Count; i++)
			{
				Coordinate[] segment = new Coordinate[] { new Coordinate(path[i - 1].X, path[i - 1].Y), new Coordinate(path[i].X, path[i].Y) };
				double segmentLength = GetLength(segment, shapeUnit, distanceUnit);
				// Zero-length segments are skipped to avoid dividing by zero. For example, with
				// segments of 10 and 10 and a distance of 15, the first leaves 5 remaining, and
				// the second gives ratio 0.5, its midpoint.
				if (segmentLength > 0 && remaining <= segmentLength)
				{
					// The measured fraction is applied linearly to the segment's raw coordinates.
					double ratio = remaining / segmentLength;
					return new PointShape(path[i - 1].X + (path[i].X - path[i - 1].X) * ratio, path[i - 1].Y + (path[i].Y - path[i - 1].Y) * ratio);
				}
				remaining -= segmentLength;
			}
			// Past the end, this is the walk's last vertex, which is the line's first vertex when
			// starting from LastPoint.
			return new PointShape(path[path.Count - 1]);
		}

		protected override WellKnownType GetWellKnownTypeCore()
		{
			return WellKnownType.Line;
		}

		protected override BaseShape CloneDeepCore()
		{
			// The clone gets its own collection, so adding or removing vertices on one line leaves
			// the other unchanged.
			return new LineShape(vertices);
		}

		internal override void LoadFromGeometry(Geometry geometry)
		{
			LineString line = ShapeConverter.As<LineString>(geometry);
			vertices.Clear();
			foreach (Vertex vertex in ShapeConverter.ToVertices(line.Coordinates))
			{
				vertices.Add(vertex);
			}
		}

		internal override Geometry ToGeometry(GeometryFactory factory, RingOrder outerRingOrder)
		{
			return factory.CreateLineString(ShapeConverter.ToCoordinates(vertices));
		}

		internal override void MapVertices(Func<Vertex, Vertex> map)
		{
			// An index loop is used because foreach can't assign the mapped vertex back into the
			// collection.
			for (int i = 0; i < vertices.Count; i++)
			{
				vertices[i] = map(vertices[i]);
			}
		}

		internal override string GetSimpleValidationError()
		{
			return vertices.Count < 2 ? "A line needs at least 2 vertices." : null;
		}
	}
}

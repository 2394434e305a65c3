/*
 * Holds a list of LineShape objects as a multiline and moves it to and from a NetTopologySuite
 * MultiLineString. Cloning, vertex mapping, geometry output and validation each go through the
 * member lines one by one, in list order. The Lines property hands out the live collection, so
 * callers add to or remove from this shape directly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NetTopologySuite.Geometries;

namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// A set of lines.
	/// </summary>
	[Serializable]
	public class MultilineShape : LineBaseShape
	{
		private Collection<LineShape> lines;

		public MultilineShape()
		{
			lines = new Collection<LineShape>();
		}

		public MultilineShape(IEnumerable<LineShape> lines)
			: this()
		{
			Validators.CheckParameterIsNotNull(lines, "lines");
			// The given lines are stored as they are, not copied, so a later change to one of
			// those LineShape objects also shows in this multiline.
			foreach (LineShape line in lines)
			{
				this.lines.Add(line);
			}
		}

		public MultilineShape(string wellKnownText)
			: this()
		{
			LoadFromWellKnownData(wellKnownText);
		}

		public MultilineShape(byte[] wellKnownBinary)
			: this()
		{
			LoadFromWellKnownData(wellKnownBinary);
		}

		public Collection<LineShape> Lines
		{
			get { return lines; }
		}

		protected override WellKnownType GetWellKnownTypeCore()
		{
			return WellKnownType.Multiline;
		}

		protected override BaseShape CloneDeepCore()
		{
			// Each line is deep-cloned, so the copy and the original share no LineShape.
			return new MultilineShape(lines.Select(l => (LineShape)l.CloneDeep()));
		}

		internal override void LoadFromGeometry(Geometry geometry)
		{
			MultiLineString multiline = ShapeConverter.As<MultiLineString>(geometry);
			// Clearing first makes a load replace the current lines instead of appending to them.
			lines.Clear();
			for (int i = 0; i < multiline.NumGeometries; i++)
			{
				lines.Add(new LineShape(ShapeConverter.ToVertices(multiline.GetGeometryN(i).Coordinates)));
			}
		}

		internal override Geometry ToGeometry(GeometryFactory factory, RingOrder outerRingOrder)
		{
			return factory.CreateMultiLineString(lines.Select(l => (LineString)l.ToGeometry(factory, outerRingOrder)).ToArray());
		}

		internal override void MapVertices(Func<Vertex, Vertex> map)
		{
			foreach (LineShape line in lines)
			{
				line.MapVertices(map);
			}
		}

		internal override string GetSimpleValidationError()
		{
			if (lines.Count == 0)
			{
				return "The multiline has no lines.";
			}
			// With lines present, this gives the first line error in list order, or null when
			// every line passes; for lines A (valid) and B (error "x"), the result is "x".
			return lines.Select(l => l.GetSimpleValidationError()).FirstOrDefault(e => e != null);
		}
	}
}

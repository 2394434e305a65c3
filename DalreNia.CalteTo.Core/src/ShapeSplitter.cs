using System;
using NetTopologySuite.Geometries;

namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// Cuts lines into the pieces that fall in each cell of a square grid, so that no piece is
	/// wider or taller than one cell.
	/// </summary>
	internal static class ShapeSplitter
	{
		internal static MultilineShape SplitPolyline(LineShape line, double cellSize)
		{
			Validators.CheckParameterIsNotNull(line, "line");
			return Split(line, cellSize);
		}

		internal static MultilineShape SplitPolyline(MultilineShape multiline, double cellSize)
		{
			Validators.CheckParameterIsNotNull(multiline, "multiline");
			return Split(multiline, cellSize);
		}

		/// <summary>
		/// The grid starts at the lower-left corner of the lines' bounding box and steps by
		/// cellSize; the pieces come cell by cell, column after column.
		/// </summary>
		private static MultilineShape Split(LineBaseShape shape, double cellSize)
		{
			Validators.CheckShapeIsValidForOperation(shape);
			Geometry geometry = shape.ToJtsShape();
			Envelope envelope = geometry.EnvelopeInternal;
			if (cellSize <= 0 || (envelope.Width <= cellSize && envelope.Height <= cellSize))
			{
				return ShapeConverter.ToMultiline(geometry);
			}

			MultilineShape result = new MultilineShape();
			for (double x = envelope.MinX; x <= envelope.MaxX; x += cellSize)
			{
				for (double y = envelope.MinY; y <= envelope.MaxY; y += cellSize)
				{
					Geometry cell = ShapeConverter.Factory.ToGeometry(new Envelope(x, x + cellSize, y, y + cellSize));
					foreach (LineShape piece in ShapeConverter.ToMultiline(geometry.Intersection(cell)).Lines)
					{
						result.Lines.Add(piece);
					}
				}
			}
			return result;
		}
	}
}

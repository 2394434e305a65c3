using System;
using NetTopologySuite.Geometries;

namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// Reads what a feature needs from its well-known binary without building a shape.
	/// </summary>
	internal static class WkbHelper
	{
		/// <summary>
		/// The kind named by the binary's type word (a Z, M or SRID flag in it is ignored), or
		/// Invalid when there is no binary or the word names no kind.
		/// </summary>
		internal static WellKnownType GetWellKnownTypeFromWkb(byte[] wellKnownBinary)
		{
			if (wellKnownBinary == null || wellKnownBinary.Length < 5)
			{
				return WellKnownType.Invalid;
			}
			uint typeWord;
			if (wellKnownBinary[0] == (byte)WkbByteOrder.LittleEndian)
			{
				typeWord = (uint)(wellKnownBinary[1] | (wellKnownBinary[2] << 8) | (wellKnownBinary[3] << 16) | (wellKnownBinary[4] << 24));
			}
			else
			{
				typeWord = (uint)((wellKnownBinary[1] << 24) | (wellKnownBinary[2] << 16) | (wellKnownBinary[3] << 8) | wellKnownBinary[4]);
			}
			int type = (int)((typeWord & 0x0FFFFFFF) % 1000);
			return type >= 1 && type <= 7 ? (WellKnownType)type : WellKnownType.Invalid;
		}

		/// <summary>
		/// The bounding box of the shape in the binary, or null when there is no binary.
		/// </summary>
		internal static RectangleShape GetBoundingBoxFromWkb(byte[] wellKnownBinary)
		{
			if (wellKnownBinary == null)
			{
				return null;
			}
			Envelope envelope = ShapeConverter.ReadWellKnownBinary(wellKnownBinary).EnvelopeInternal;
			return new RectangleShape(envelope.MinX, envelope.MaxY, envelope.MaxX, envelope.MinY);
		}
	}
}

/*
 * A mutable X, Y value used as a shape position. Equality compares both coordinates exactly, and
 * ToString writes "x,y" in the invariant culture.
 */
using System;
using System.Globalization;

namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// One X, Y position of a line, ring or point. A value type: a copy changes only itself.
	/// </summary>
	[Serializable]
	public struct Vertex
	{
		private double x;
		private double y;

		public Vertex(double x, double y)
		{
			this.x = x;
			this.y = y;
		}

		public Vertex(PointShape point)
		{
			Validators.CheckParameterIsNotNull(point, "point");
			x = point.X;
			y = point.Y;
		}

		public double X
		{
			get { return x; }
			set { x = value; }
		}

		public double Y
		{
			get { return y; }
			set { y = value; }
		}

		public override bool Equals(object obj)
		{
			return obj is Vertex && this == (Vertex)obj;
		}

		public override int GetHashCode()
		{
			return x.GetHashCode() ^ (y.GetHashCode() * 31);
		}

		public static bool operator ==(Vertex vertex1, Vertex vertex2)
		{
			// Exact double comparison, so 0.1+0.2 and 0.3 give different vertices, and a NaN
			// coordinate makes a vertex unequal even to itself.
			return vertex1.x == vertex2.x && vertex1.y == vertex2.y;
		}

		public static bool operator !=(Vertex vertex1, Vertex vertex2)
		{
			return !(vertex1 == vertex2);
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0},{1}", x, y);
		}
	}
}

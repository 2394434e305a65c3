using System.Drawing;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A Point at a shpline in the data , with a bool to label that if it intersect with another 
    /// </summary>
    internal class SplitLinePoint
    {
        /// <summary>
        /// the bool to label that if it intersect with an another line.
        /// </summary>
        public bool IsIntersetion { get; set; }
        /// <summary>
        /// The Point on the line
        /// </summary>
        public Vertex Vertex { get; set; }

        /// <summary>
        /// Constructor of a Point
        /// </summary>
        /// <param name="x"> The longitude of the point </param>
        /// <param name="y"> the Latitude of the point </param>
        public SplitLinePoint(double x, double y)
        {
            Vertex = new Vertex(x, y);
            IsIntersetion = false;
        }

        /// <summary>
        /// Constructor of a Point
        /// </summary>
        /// <param name="vertex"> The vertex of the point </param>
        public SplitLinePoint(Vertex vertex)
        {
            IsIntersetion = false;
            Vertex = vertex;
        }
    }
}

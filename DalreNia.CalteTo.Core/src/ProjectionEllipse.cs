/*
 * Holds projection data: an ellipse's major and parameter strings, and a grid table with origin,
 * cell size, limits and matrix.
 */
namespace DalreNia.CalteTo.Core
{
    class ProjectionEllipse
    {
        internal string major;
        internal string ellipseParameter;
        /// <summary>
        /// Only major and ell are kept; id and name are not stored.
        /// </summary>
        internal ProjectionEllipse(string id, string major, string ell, string name)
        {
            this.major = major;
            this.ellipseParameter = ell;
        }
    }

    class CTable
    {
        internal string id;
        internal LP lowerLeftCoordinate;
        internal LP cellSize;
        internal ILP conversionMatrixLimits;
        internal FLP[] conversionMatrix;
        /// <summary>
        /// conversionMatrix stays null until assigned.
        /// </summary>
        internal CTable()
        {
            lowerLeftCoordinate = new LP();
            cellSize = new LP();
            conversionMatrixLimits = new ILP();
        }
    }

}

/*
 * Extends the line string into a ring whose last point connects back to its first, adding a
 * winding test, reversal, shoelace area, a copy constructor and a WKB size. It reads the inherited
 * arrays directly and edits points through the line's setters.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    internal class OGRLinearRing : OGRLineString
    {
        public OGRLinearRing() { }

        /// <summary>
        /// A 4-byte count plus 16 or 24 bytes per point, e.g. 5 points give 84 in 2D and 124 in 3D.
        /// </summary>
        public virtual int _WkbSize(int b3D)
        {
            if (b3D != 0)
                    return 4+24*nPointCount;
                else
                    return 4+16*nPointCount;
	    }
        

        public OGRLinearRing(OGRLinearRing poSrcRing)
        {
            // A null source leaves an empty ring after a debug message.
            if (poSrcRing == null)
            {
                CPLErrorClass.CPLDebug("OGR", "OGRLinearRing::OGRLinearRing(OGRLinearRing*poSrcRing) - passed in ring is NULL!");
                return;
            }

            setNumPoints(poSrcRing.getNumPoints());

            for (int i = 0; i < getNumPoints(); i++)
            {
                paoPoints[i].x = poSrcRing.paoPoints[i].x;
                paoPoints[i].y = poSrcRing.paoPoints[i].y;
            }

            // Z is copied only when the source has it; otherwise no Z array is created.
            if (poSrcRing.padfZ != null)
            {
                Make3D();
                Array.Copy(poSrcRing.padfZ, padfZ, getNumPoints());
            }
        }

        public override string getGeometryName()
        {
            return "LINEARRING";
        }

        public override OGRGeometry clone()
        {
            OGRLinearRing poNewLinearRing = new OGRLinearRing();

            poNewLinearRing.assignSpatialReference(getSpatialReference());
            // Unlike the line clone, the dimension is not reapplied afterward, so the clone's
            // dimension comes only from what setPoints does with Z.
            poNewLinearRing.setPoints(nPointCount, paoPoints, padfZ);

            return (poNewLinearRing as OGRGeometry);
        }

        /// <summary>
        /// Shoelace sum over all edges including the closing edge from the last point to the first;
        /// a negative sum (clockwise) returns 1, zero or positive returns 0, e.g. (0,0),(1,0),(1,1)
        /// gives +1, so 0. Needs at least one point.
        /// </summary>
        public virtual int isClockwise()
        {
            double dfSum = 0.0;
            for (int i = 0; i < nPointCount - 1; i++)
            {
                dfSum += paoPoints[i].x * paoPoints[i + 1].y - paoPoints[i].y * paoPoints[i + 1].x;
            }

            dfSum += paoPoints[nPointCount - 1].x * paoPoints[0].y - paoPoints[nPointCount - 1].y * paoPoints[0].x;
            if (dfSum < 0.0)
            {
                return 1;
            }
            else
                return 0;
        }

        public virtual void reverseWindingOrder()
        {
            int iPnt2 = 0;
            OGRPoint oTempPt=new OGRPoint();
            // Swaps point i with point n-1-i up to the middle, and an odd middle point stays.
            // setPoint with Z turns a ring of dimension 2 into 3D with zero Z.
            for (int i = 0; i < nPointCount / 2; i++)
            {
                getPoint(i, oTempPt);
                iPnt2 = nPointCount - i - 1;
                setPoint(i, getX(iPnt2), getY(iPnt2), getZ(iPnt2));
                setPoint(iPnt2, oTempPt.getX(), oTempPt.getY(), oTempPt.getZ());
            }
        }

        public virtual double get_Area()
        {
            double dfRetVal = 0.0;
            // Half the shoelace sum over all edges plus the closing edge, made positive, e.g.
            // (0,0),(2,0),(2,2),(0,2) gives 4; at least one point is needed.
            for (int i = 0; i < nPointCount - 1; i++)
            {
                dfRetVal += 0.5 * (paoPoints[i].x * paoPoints[(i + 1)].y
                    - paoPoints[(i + 1)].x * paoPoints[i].y);
            }
            dfRetVal += 0.5 * (paoPoints[nPointCount - 1].x * (paoPoints[0].y)
                - paoPoints[0].x * paoPoints[nPointCount - 1].y);
            return Math.Abs(dfRetVal);
        }
    }
}

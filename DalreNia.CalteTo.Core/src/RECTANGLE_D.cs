/*
 * Represents an axis-aligned rectangle as two corner points with double coordinates, used by
 * R-tree records for containment, overlap, distance and union tests. The containment and overlap
 * tests first pass the corners through HelpFunc.NormalizeToArea_D via Normalize, which changes the
 * struct in place. A rectangle passed as an argument is a copy, so only the receiver stays
 * changed. Read and Write move the four coordinates to and from a binary stream as four floats or
 * four doubles, in the order X1, X2, Y1, Y2. Width, Height and the union methods compute from the
 * stored values without normalizing first.
 */
using System;
using System.IO;
using System.Drawing;

namespace DalreNia.CalteTo.Core
{
    internal struct RECTANGLE_D
    {
        /// <summary>
        /// The tests below treat leftBottomPoint as the minimum corner and rightTopPoint as the
        /// maximum corner.
        /// </summary>
        public RTreePoint leftBottomPoint, rightTopPoint;

        public RECTANGLE_D(double x1, double y1, double x2, double y2)
        {
            // The corners go through HelpFunc.NormalizeToArea_D before they are stored, so the
            // stored points may differ from the argument order.
            HelpFunc.NormalizeToArea_D(ref x1, ref y1, ref x2, ref y2);
            leftBottomPoint.X = x1;
            leftBottomPoint.Y = y1;
            rightTopPoint.X = x2;
            rightTopPoint.Y = y2;
        }

        /// <summary>
        /// Returns the distance from p to the nearest point of the rectangle, or 0 when p is inside
        /// or on an edge. The first four checks cover the diagonal regions and measure to the
        /// nearest corner; the next two cover points beside one side only. For (0,0)-(2,2): point
        /// (-3,4) gives sqrt(9+4) ≈ 3.606, point (5,1) gives min(5,3) = 3, and point (1,1) gives 0.
        /// The corners are read as stored, without Normalize.
        /// </summary>
        public double GetMinDist(RTreePoint p)
        {
            if ((p.X < this.leftBottomPoint.X) && (p.Y > this.rightTopPoint.Y)) return (double)Math.Sqrt(Math.Pow(this.leftBottomPoint.X - p.X, 2) + Math.Pow(p.Y - this.rightTopPoint.Y, 2));
            if ((p.X > this.rightTopPoint.X) && (p.Y > this.rightTopPoint.Y)) return (double)Math.Sqrt(Math.Pow(p.X - this.rightTopPoint.X, 2) + Math.Pow(p.Y - this.rightTopPoint.Y, 2));
            if ((p.X > this.rightTopPoint.X) && (p.Y < this.leftBottomPoint.Y)) return (double)Math.Sqrt(Math.Pow(p.X - this.rightTopPoint.X, 2) + Math.Pow(this.leftBottomPoint.Y - p.Y, 2));
            if ((p.X < this.leftBottomPoint.X) && (p.Y < this.leftBottomPoint.Y)) return (double)Math.Sqrt(Math.Pow(this.leftBottomPoint.X - p.X, 2) + Math.Pow(this.leftBottomPoint.Y - p.Y, 2));
            // Only X lies outside here, and the smaller of the two edge gaps is the gap to the
            // near edge.
            if ((p.X < this.leftBottomPoint.X) || (p.X > this.rightTopPoint.X)) return (double)Math.Min(Math.Abs(this.leftBottomPoint.X - p.X), Math.Abs(p.X - this.rightTopPoint.X));
            if ((p.Y < this.leftBottomPoint.Y) || (p.Y > this.rightTopPoint.Y)) return (double)Math.Min(Math.Abs(this.leftBottomPoint.Y - p.Y), Math.Abs(p.Y - this.rightTopPoint.Y));
            return 0;
        }

        /// <summary>
        /// Copies the corners out, runs them through HelpFunc.NormalizeToArea_D and writes them
        /// back, which changes this struct.
        /// </summary>
        public void Normalize()
        {
            double x1 = this.leftBottomPoint.X;
            double y1 = this.leftBottomPoint.Y;
            double x2 = this.rightTopPoint.X;
            double y2 = this.rightTopPoint.Y;

            HelpFunc.NormalizeToArea_D(ref x1, ref y1, ref x2, ref y2);

            this.leftBottomPoint.X = x1;
            this.leftBottomPoint.Y = y1;
            this.rightTopPoint.X = x2;
            this.rightTopPoint.Y = y2;
        }

        /// <summary>
        /// Byte size of the serialized form, which must match Read and Write: four 4-byte floats
        /// make 16, and four 8-byte doubles make 32.
        /// </summary>
        public static int GetSize(bool isFloat)
        {
            if (isFloat)
                return 16;
            return 32;
        }

        /// <summary>
        /// Reads X1, X2, Y1, Y2 in that order rather than point by point, and widens floats to
        /// double. Unlike Write it does not normalize. It always returns true, and a stream that is
        /// too short makes the reader throw.
        /// </summary>
        public bool Read(BinaryReader r, bool isFloat)
        {
            bool result = true;
            double x1, x2, y1, y2;
            if (isFloat)
            {
                x1 = r.ReadSingle();
                x2 = r.ReadSingle();
                y1 = r.ReadSingle();
                y2 = r.ReadSingle();

                leftBottomPoint.X = x1;
                leftBottomPoint.Y = y1;
                rightTopPoint.X = x2;
                rightTopPoint.Y = y2;
            }
            else
            {
                x1 = r.ReadDouble();
                x2 = r.ReadDouble();
                y1 = r.ReadDouble();
                y2 = r.ReadDouble();

                leftBottomPoint.X = x1;
                leftBottomPoint.Y = y1;
                rightTopPoint.X = x2;
                rightTopPoint.Y = y2;
            }
            return result;
        }

        /// <summary>
        /// Normalizes this struct in place before writing, so the stored corners change too, then
        /// writes X1, X2, Y1, Y2 to match Read. In float mode the doubles are narrowed and may lose
        /// precision.
        /// </summary>
        public bool Write(BinaryWriter w, bool isFloat)
        {
            bool result = true;
            this.Normalize();
            if (isFloat)
            {
                w.Write((float)leftBottomPoint.X);
                w.Write((float)rightTopPoint.X);
                w.Write((float)leftBottomPoint.Y);
                w.Write((float)rightTopPoint.Y);
            }
            else
            {
                w.Write(leftBottomPoint.X);
                w.Write(rightTopPoint.X);
                w.Write(leftBottomPoint.Y);
                w.Write(rightTopPoint.Y);
            }
            return result;
        }

        //
        // A -- B
        // |    |
        // |    |
        // C -- D
        // 
        public bool IsContains(RECTANGLE_D testRect)
        {
            // True when testRect lies fully inside, with shared edges allowed, so a rectangle
            // contains itself. Only this struct stays normalized; testRect is a copy passed by
            // value.
            this.Normalize();
            testRect.Normalize();

            bool result = false;
            if (this.leftBottomPoint.X <= testRect.leftBottomPoint.X && this.leftBottomPoint.Y <= testRect.leftBottomPoint.Y &&
                this.rightTopPoint.X >= testRect.rightTopPoint.X && this.rightTopPoint.Y >= testRect.rightTopPoint.Y)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Edge points count as inside; the point is rejected only when a coordinate lies strictly
        /// beyond a side.
        /// </summary>
        public bool IsContains(RTreePoint testPoint)
        {
            this.Normalize();

            bool result = true;
            if ((testPoint.X < this.leftBottomPoint.X || testPoint.X > this.rightTopPoint.X) ||
                (testPoint.Y < this.leftBottomPoint.Y || testPoint.Y > this.rightTopPoint.Y))
            {
                result = false;
            }
            return result;
        }

        //
        // A -- B
        // |    |
        // |    |
        // C -- D
        // 
        public bool IsContained(RECTANGLE_D testRect)
        {
            this.Normalize();
            testRect.Normalize();

            // Reverses the roles: this rectangle is contained when testRect contains it.
            bool result = testRect.IsContains(this);
            return result;
        }

        //
        // A -- B
        // |    |
        // |    |
        // C -- D
        // 
        public bool IsOverlaps(RECTANGLE_D testRect)
        {
            this.Normalize();
            testRect.Normalize();

            bool result = false;
            // The rectangles overlap when a left or right X edge of either one lies within the
            // other's X range and their Y ranges intersect, and the Y test uses the same four
            // endpoint-in-range checks. Touching edges count. For (0,0)-(2,2) and (2,1)-(4,3),
            // this right X of 2 lies in [2,4] and this top Y of 2 lies in [1,3], so the result is
            // true.
            if (((this.leftBottomPoint.X >= testRect.leftBottomPoint.X && this.leftBottomPoint.X <= testRect.rightTopPoint.X &&
                 ((this.leftBottomPoint.Y >= testRect.leftBottomPoint.Y && this.leftBottomPoint.Y <= testRect.rightTopPoint.Y) ||
                  (this.rightTopPoint.Y >= testRect.leftBottomPoint.Y && this.rightTopPoint.Y <= testRect.rightTopPoint.Y) ||
                  (testRect.leftBottomPoint.Y >= this.leftBottomPoint.Y && testRect.leftBottomPoint.Y <= this.rightTopPoint.Y) ||
                  (testRect.rightTopPoint.Y >= this.leftBottomPoint.Y && testRect.rightTopPoint.Y <= this.rightTopPoint.Y))) ||
                 (this.rightTopPoint.X >= testRect.leftBottomPoint.X && this.rightTopPoint.X <= testRect.rightTopPoint.X &&
                 ((this.leftBottomPoint.Y >= testRect.leftBottomPoint.Y && this.leftBottomPoint.Y <= testRect.rightTopPoint.Y) ||
                  (this.rightTopPoint.Y >= testRect.leftBottomPoint.Y && this.rightTopPoint.Y <= testRect.rightTopPoint.Y) ||
                  (testRect.leftBottomPoint.Y >= this.leftBottomPoint.Y && testRect.leftBottomPoint.Y <= this.rightTopPoint.Y) ||
                  (testRect.rightTopPoint.Y >= this.leftBottomPoint.Y && testRect.rightTopPoint.Y <= this.rightTopPoint.Y))) ||
                 (testRect.leftBottomPoint.X >= this.leftBottomPoint.X && testRect.leftBottomPoint.X <= this.rightTopPoint.X &&
                 ((this.leftBottomPoint.Y >= testRect.leftBottomPoint.Y && this.leftBottomPoint.Y <= testRect.rightTopPoint.Y) ||
                  (this.rightTopPoint.Y >= testRect.leftBottomPoint.Y && this.rightTopPoint.Y <= testRect.rightTopPoint.Y) ||
                  (testRect.leftBottomPoint.Y >= this.leftBottomPoint.Y && testRect.leftBottomPoint.Y <= this.rightTopPoint.Y) ||
                  (testRect.rightTopPoint.Y >= this.leftBottomPoint.Y && testRect.rightTopPoint.Y <= this.rightTopPoint.Y))) ||
                 (testRect.rightTopPoint.X >= this.leftBottomPoint.X && testRect.rightTopPoint.X <= this.rightTopPoint.X &&
                 ((this.leftBottomPoint.Y >= testRect.leftBottomPoint.Y && this.leftBottomPoint.Y <= testRect.rightTopPoint.Y) ||
                  (this.rightTopPoint.Y >= testRect.leftBottomPoint.Y && this.rightTopPoint.Y <= testRect.rightTopPoint.Y) ||
                  (testRect.leftBottomPoint.Y >= this.leftBottomPoint.Y && testRect.leftBottomPoint.Y <= this.rightTopPoint.Y) ||
                  (testRect.rightTopPoint.Y >= this.leftBottomPoint.Y && testRect.rightTopPoint.Y <= this.rightTopPoint.Y))))
                )
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Math.Abs keeps the width non-negative even when the corners are not normalized.
        /// </summary>
        public double Width()
        {
            //
            // A -- B
            // |    |
            // |    |
            // C -- D
            //
            double width = Math.Abs(this.rightTopPoint.X - this.leftBottomPoint.X);
            return width;
        }

        /// <summary>
        /// Math.Abs keeps the height non-negative as well.
        /// </summary>
        public double Height()
        {
            //
            // A -- B
            // |    |
            // |    |
            // C -- D
            //
            double height = Math.Abs(this.rightTopPoint.Y - this.leftBottomPoint.Y);
            return height;
        }

        public double GetArea()
        {
            // A degenerate rectangle, with equal X values or equal Y values, has area 0.
            double area = this.Width() * this.Height();
            return area;
        }

        public bool IsEquals(RECTANGLE_D testRt)
        {
            // Exact comparison of all four coordinates, with no normalizing and no tolerance, so
            // corners stored in a different order compare unequal.
            bool result = true;
            if (this.leftBottomPoint.X != testRt.leftBottomPoint.X || this.leftBottomPoint.Y != testRt.leftBottomPoint.Y ||
                this.rightTopPoint.X != testRt.rightTopPoint.X || this.rightTopPoint.Y != testRt.rightTopPoint.Y)
            {
                result = false;
            }
            return result;
        }

        public RectangleF GetRectangleF()
        {
            // The left-bottom corner becomes the RectangleF location, and the absolute sizes
            // become its width and height; all values are narrowed to float.
            RectangleF rt = new RectangleF((float)this.leftBottomPoint.X, (float)this.leftBottomPoint.Y, (float)this.Width(), (float)this.Height());
            return rt;
        }

        /// <summary>
        /// left, top, right, bottom ccorrdinates of union mbb
        /// a -- b
        /// |    |
        /// |    |
        /// d -- c
        /// </summary>
        /// <param name="rt">another rectangle</param>
        /// <returns></returns>
        public RECTANGLE_D GetUnionMbb(RECTANGLE_D rt)
        {
            // All four extremes start from this rectangle's left-bottom point and are widened by
            // the other three corners. Here top holds the smallest Y and bottom the largest, which
            // is why they are passed to the constructor as (left, bottom, right, top). For
            // (0,0)-(2,2) and (1,-1)-(3,1): left is 0, top is -1, right is 3 and bottom is 2,
            // giving RECTANGLE_D(0, 2, 3, -1) before normalizing.
            double left = this.leftBottomPoint.X;
            double top = this.leftBottomPoint.Y;
            double right = this.leftBottomPoint.X;
            double bottom = this.leftBottomPoint.Y;

            if (left > this.rightTopPoint.X)
            {
                left = this.rightTopPoint.X;
            }
            if (left > rt.leftBottomPoint.X)
            {
                left = rt.leftBottomPoint.X;
            }
            if (left > rt.rightTopPoint.X)
            {
                left = rt.rightTopPoint.X;
            }

            if (top > this.rightTopPoint.Y)
            {
                top = this.rightTopPoint.Y;
            }
            if (top > rt.leftBottomPoint.Y)
            {
                top = rt.leftBottomPoint.Y;
            }
            if (top > rt.rightTopPoint.Y)
            {
                top = rt.rightTopPoint.Y;
            }

            if (right < this.rightTopPoint.X)
            {
                right = this.rightTopPoint.X;
            }
            if (right < rt.leftBottomPoint.X)
            {
                right = rt.leftBottomPoint.X;
            }
            if (right < rt.rightTopPoint.X)
            {
                right = rt.rightTopPoint.X;
            }
    
            if (bottom < this.rightTopPoint.Y)
            {
                bottom = this.rightTopPoint.Y;
            }
            if (bottom < rt.leftBottomPoint.Y)
            {
                bottom = rt.leftBottomPoint.Y;
            }
            if (bottom < rt.rightTopPoint.Y)
            {
                bottom = rt.rightTopPoint.Y;
            }
            RECTANGLE_D Unionrt = new RECTANGLE_D(left, bottom, right, top);
            return Unionrt;
        }

        public double GetUnionMbbArea(RECTANGLE_D rt)
        {
            // Repeats the extreme search of GetUnionMbb without building a rectangle. The product
            // is never negative because each maximum is at least its minimum; the example pair
            // there gives (3 - 0) * (2 - (-1)) = 9.
            double left = this.leftBottomPoint.X;
            double top = this.leftBottomPoint.Y;
            double right = this.leftBottomPoint.X;
            double bottom = this.leftBottomPoint.Y;

            if (left > this.rightTopPoint.X)
            {
                left = this.rightTopPoint.X;
            }
            if (left > rt.leftBottomPoint.X)
            {
                left = rt.leftBottomPoint.X;
            }
            if (left > rt.rightTopPoint.X)
            {
                left = rt.rightTopPoint.X;
            }

            if (top > this.rightTopPoint.Y)
            {
                top = this.rightTopPoint.Y;
            }
            if (top > rt.leftBottomPoint.Y)
            {
                top = rt.leftBottomPoint.Y;
            }
            if (top > rt.rightTopPoint.Y)
            {
                top = rt.rightTopPoint.Y;
            }

            if (right < this.rightTopPoint.X)
            {
                right = this.rightTopPoint.X;
            }
            if (right < rt.leftBottomPoint.X)
            {
                right = rt.leftBottomPoint.X;
            }
            if (right < rt.rightTopPoint.X)
            {
                right = rt.rightTopPoint.X;
            }

            if (bottom < this.rightTopPoint.Y)
            {
                bottom = this.rightTopPoint.Y;
            }
            if (bottom < rt.leftBottomPoint.Y)
            {
                bottom = rt.leftBottomPoint.Y;
            }
            if (bottom < rt.rightTopPoint.Y)
            {
                bottom = rt.rightTopPoint.Y;
            }
            return (right - left) * (bottom - top);
        }

        public override string ToString()
        {
            // The invariant culture keeps the number format the same whatever the machine's
            // locale.
            String result = String.Format(System.Globalization.CultureInfo.InvariantCulture, "X1: {0} Y1: {1} X2: {2} Y2: {3}",
                leftBottomPoint.X, leftBottomPoint.Y, rightTopPoint.X, rightTopPoint.Y);
            return result;
        }
    }
}

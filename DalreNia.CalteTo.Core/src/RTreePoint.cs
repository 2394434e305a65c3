/*
 * Holds a two-coordinate point and reads or writes it to a binary stream as either two
 * single-precision floats or two doubles. The same isFloat flag picks the format in GetSize, Read
 * and Write, so callers must pass matching flags for byte counts and stream offsets to agree.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;

namespace DalreNia.CalteTo.Core
{
    [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", Justification = "By design")]
    [SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly", Justification = "By design")]
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "By design")]//Ignore this because we don't have finalizer or IDispose in the structure.
    internal struct RTreePoint
    {
        private const int ACCURACY = 1000000;
        //double x, y
        public double X;
        public double Y;

        public RTreePoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public bool IsEquals(RTreePoint pt)
        {
            bool ret = false;
            // Compares both coordinates exactly, with no tolerance, so values that differ only by
            // float rounding count as unequal.
            if (X == pt.X && Y == pt.Y)
                ret = true;
            return ret;
        }

        public static int GetSize(bool isFloat)
        {
            // Two 4-byte floats give 8 bytes and two 8-byte doubles give 16, which is what Read
            // and Write consume or emit for the same flag.
            if (isFloat)
                return 8;
            else
                return 16;
        }

        public bool Read(BinaryReader r, bool isFloat)
        {
            bool ret = true;
            if (isFloat)
            {
                X = r.ReadSingle();
                Y = r.ReadSingle();
            }
            else
            {
                X = r.ReadDouble();
                Y = r.ReadDouble();
            }
            return ret;
        }

        public bool Write(BinaryWriter w, bool isFloat)
        {
            bool ret = true;
            if (isFloat)
            {
                // Narrowing to float can lose precision, so a point written and read back with
                // isFloat set may no longer match the original under IsEquals.
                w.Write((float)X);
                w.Write((float)Y);
            }
            else
            {
                w.Write(X);
                w.Write(Y);
            }
            return ret;
        }

        public override string ToString()
        {
            string str = string.Format(CultureInfo.InvariantCulture, "Point X: {0} Y: {1}\r\n", X, Y);
            return str;
        }

    }
}

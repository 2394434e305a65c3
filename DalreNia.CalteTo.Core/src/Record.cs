/*
 * Abstract R-tree entry holding a header, which carries a child node id, and a uint data value.
 * Subclasses supply the rectangle, the containment and overlap tests, the area, and binary
 * read/write whose size depends on the isFloat flag.
 */
using System.IO;

namespace DalreNia.CalteTo.Core
{
    internal abstract class Record
    {
        internal const int ALIGNED = 4;
        internal const int DATA_LENGTH = 4;

        internal RecordHeader recordHeader;
        internal uint data;

        internal RecordHeader RecordHeader
        {
            get
            {
                return recordHeader;
            }

            set
            {
                recordHeader = value;
            }
        }

        public uint Data
        {
            get
            {
                return data;
            }

            set
            {
                data = value;
            }
        }

        internal uint GetChild()
        {
            return recordHeader.childNodeId;
        }

        /// <summary>
        /// The base version returns a default point; subclasses may override it with a real point.
        /// </summary>
        internal virtual RTreePoint GetPoint()
        {
            return new RTreePoint();
        }

        internal abstract RECTANGLE_D GetRectangle();

        internal abstract bool Read(BinaryReader r, bool isFloat);

        internal abstract bool Write(BinaryWriter w, bool isFloat);

        internal abstract bool IsContained(RECTANGLE_D rect);

        internal abstract bool IsContains(RECTANGLE_D rect);

        internal abstract bool IsOverlaps(RECTANGLE_D rect);

        internal abstract int GetSize(bool isFloat);

        internal abstract double GetArea();

        /// <summary>
        /// Factory that returns a PointRecord only for rt_point_ext_id; every other extension id,
        /// including any unknown value, yields a RectangleRecord.
        /// </summary>
        public static Record CreateByType(Gist_Ext_Id extId)
        {
            Record result = null;
            if (extId == Gist_Ext_Id.rt_point_ext_id)
            {
                result = new PointRecord();
            }
            else
            {
                result = new RectangleRecord();
            }
            return result;
        }
    }
}

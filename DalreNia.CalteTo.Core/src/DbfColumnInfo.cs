/*
 * Holds the layout of one column as four values (offset, size, decimal count and a type byte) and
 * gives the struct value equality over all four. Equals, == and != all go through the private
 * field-by-field comparison. GetHashCode combines the same four values, so equal instances hash
 * alike, and + builds a new instance by adding each pair of values.
 */
namespace DalreNia.CalteTo.Core
{
    using System;

    [Serializable]
    internal struct DbfColumnInfo
    {
        private int offset;
        private int size;
        private int decimals;
        private byte byteType;

        public int Offset
        {
            get { return offset; }
            set { offset = value; }
        }

        public int Size
        {
            get { return size; }
            set { size = value; }
        }

        public int Decimals
        {
            get { return decimals; }
            set { decimals = value; }
        }

        public byte ByteType
        {
            get { return byteType; }
            set { byteType = value; }
        }


        /// <summary>
        /// Null, or any object that is not a boxed DbfColumnInfo, compares unequal; otherwise the
        /// value is unboxed and passed to the private overload.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (obj is DbfColumnInfo)
            {
                return ((this.Equals((DbfColumnInfo)obj)));
            }
            else
            {
                return false;
            }
        }

        private bool Equals(DbfColumnInfo dbfColumnInfo)
        {
            if (this.offset != dbfColumnInfo.Offset)
                return false;
            if (this.size != dbfColumnInfo.Size)
                return false;
            if (this.decimals != dbfColumnInfo.Decimals)
                return false;
            if (this.byteType != dbfColumnInfo.ByteType)
                return false;

            return true;
        }

        /// <summary>
        /// XOR keeps equal instances hashing alike but lets different ones collide, e.g. size 3
        /// with decimals 5 hashes the same as size 5 with decimals 3.
        /// </summary>
        public override int GetHashCode()
        {
            return offset.GetHashCode() ^ size.GetHashCode() ^ decimals.GetHashCode() ^ byteType.GetHashCode();
        }

        #region Operator Addition

        /// <summary>
        /// Each value is added pairwise; in the default unchecked context the byte cast keeps only
        /// the low eight bits, so type bytes 200 and 100 give 44.
        /// </summary>
        public static DbfColumnInfo operator +(DbfColumnInfo dbfColumnInfo1, DbfColumnInfo dbfColumnInfo2)
        {
            return new DbfColumnInfo()
                {
                    Offset = dbfColumnInfo1.offset + dbfColumnInfo2.offset,
                    Size = dbfColumnInfo1.Size + dbfColumnInfo2.Size,
                    Decimals = dbfColumnInfo1.Decimals + dbfColumnInfo2.Decimals,
                    ByteType = (byte)(dbfColumnInfo1.ByteType + dbfColumnInfo2.ByteType)
                };
        }
        #endregion

        #region Operator Equals

        /// <summary>
        /// Both operators compare by value, so two default instances are equal.
        /// </summary>
        public static bool operator == (DbfColumnInfo dbfColumnInfo1, DbfColumnInfo dbfColumnInfo2)
        {
            return dbfColumnInfo1.Equals(dbfColumnInfo2);
        }

        public static bool operator != (DbfColumnInfo dbfColumnInfo1, DbfColumnInfo dbfColumnInfo2)
        {
            return !(dbfColumnInfo1 == dbfColumnInfo2);
        }
        #endregion
    }
}

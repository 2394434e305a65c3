using System;
namespace DalreNia.CalteTo.Core
{
#if !REMOVE_RTREE_CODE
    internal class RecordElement : IComparable
    {
        public double minDistance;
        public Record record;

        public RecordElement(double minDist, Record record)
        {
            minDistance = minDist;
            this.record = record;
        }

        public int CompareTo(object rhs)
        {
            RecordElement rightRecordElement = (RecordElement)rhs;
            return minDistance.CompareTo(rightRecordElement.minDistance);
        }
    }
#endif
}

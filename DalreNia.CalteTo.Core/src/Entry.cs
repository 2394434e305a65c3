namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A record of an inner page: the bounding rectangle of a child page, whose number is the
    /// header's child node id. It is stored like a rectangle record.
    /// </summary>
    internal class Entry : RectangleRecord
    {
        public Entry()
            : base()
        {
        }

        public Entry(RecordHeader rh, RECTANGLE_D rt)
            : base(rh, rt, 0)
        {
        }
    }
}

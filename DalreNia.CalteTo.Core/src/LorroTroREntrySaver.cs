/*
 * Holds what an R-tree entry records about one object: its bounding box, a type, an object index,
 * a label and a numeric class code. Both shorter constructors delegate to the full one with
 * WellKnownType.Invalid, index -1, an empty label and code 0, so only the box can differ.
 */
namespace DalreNia.CalteTo.Core
{
    internal class LorroTroREntrySaver
    {
        private ushort tinyGeoObjectType;
        private string label;
        private WellKnownType type;
        private RectangleShape entryBox;
        private int objIndex;

        public ushort TinyGeoObjectType
        {
            get { return tinyGeoObjectType; }
            private set { tinyGeoObjectType = value; }
        }
        public string Label
        {
            get { return label; }
            set { label = value; }
        }
        public WellKnownType Type
        {
            get { return type; }
            private set { type = value; }
        }
        public RectangleShape EntryBox
        {
            get { return entryBox; }
            set { entryBox = value; }
        }
        public int ObjIndex
        {
            get { return objIndex; }
            private set { objIndex = value; }
        }
        /// <summary>
        /// The box comes from RectangleShape's parameterless constructor.
        /// </summary>
        public LorroTroREntrySaver()
            : this(new RectangleShape(), WellKnownType.Invalid, -1, string.Empty, 0)
        {
        }
        public LorroTroREntrySaver(RectangleShape box)
            : this(box, WellKnownType.Invalid, -1, string.Empty, 0)
        {
        }
        /// <summary>
        /// Label and EntryBox stay settable after construction; the other values are fixed here.
        /// </summary>
        public LorroTroREntrySaver(RectangleShape box, WellKnownType objType, int objIndex, string lable, ushort fclass)
        {
            Type = objType;
            ObjIndex = (int)objIndex;
            EntryBox = box;
            TinyGeoObjectType = fclass;
            Label = lable;
        }
    }
}

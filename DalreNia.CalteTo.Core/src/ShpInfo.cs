namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// ObjIndex can only be set by a constructor, so it stays fixed. Lable and LorroTroObjectType stay
    /// settable.
    /// </summary>
    class ShpInfo
    {
        private int objIndex;
        private string lable;
        private ushort objectType; 

        public int ObjIndex
        {
            get { return objIndex; }
            private set { objIndex = value; }
        }
        public string Lable
        {
            get { return lable; }
            set { lable = value; }
        }
        public ushort LorroTroObjectType
        {
            get { return objectType; }
            set { objectType = value; }
        }

        /// <summary>
        /// Defaults are index -1, empty label and type 0.
        /// </summary>
        public ShpInfo():this(-1,string.Empty,0)
        {
        }
        public ShpInfo(int index,string lable,ushort fclass)
        {
            ObjIndex = index;
            Lable=lable;
            LorroTroObjectType = fclass;
        }
    }
}

#if MapSuitCoreOrignial
#else
namespace DalreNia.CalteTo.Core
{
    #region IsoIndexRectangle
    internal class IsoIndexRectangle : IsoRectangle
    {
        private IsoIndexPoint indexTopLeft;
        private IsoIndexPoint indexRightTop;
        private IsoIndexPoint indexBottomRight;
        private IsoIndexPoint indexLeftBottom;

        public IsoIndexRectangle()
        {
            indexBottomRight = new IsoIndexPoint(-1, -1);
            indexLeftBottom = new IsoIndexPoint(-1, -1);
            indexRightTop = new IsoIndexPoint(-1, -1);
            indexTopLeft = new IsoIndexPoint(-1, -1);
        }

        public IsoIndexPoint IndexTopLeft
        {
            get { return indexTopLeft; }
            set { indexTopLeft = value; }
        }

        public IsoIndexPoint IndexRightTop
        {
            get { return indexRightTop; }
            set { indexRightTop = value; }
        }

        public IsoIndexPoint IndexBottomRight
        {
            get { return indexBottomRight; }
            set { indexBottomRight = value; }
        }

        public IsoIndexPoint IndexLeftBottom
        {
            get { return indexLeftBottom; }
            set { indexLeftBottom = value; }
        }
    }
    #endregion
}

#endif

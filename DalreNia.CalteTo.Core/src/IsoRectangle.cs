#if MapSuitCoreOrignial
#else
namespace DalreNia.CalteTo.Core
{
    #region IsoValueRectangle
    internal class IsoValueRectangle
    {
        public IsoValueRectangle()
        { }

        double valueLeftBottom;
        public double LeftBottom
        {
            get { return valueLeftBottom; }
            set { valueLeftBottom = value; }
        }
        double valueBottomRight;
        public double BottomRight
        {
            get { return valueBottomRight; }
            set { valueBottomRight = value; }
        }

        double valueRightTop;

        public double RightTop
        {
            get { return valueRightTop; }
            set { valueRightTop = value; }
        }

        double valueTopLeft;
        public double TopLeft
        {
            get { return valueTopLeft; }
            set { valueTopLeft = value; }
        }
    }
    #endregion 

    #region IsoRectangle
    internal class IsoRectangle
    {
        public IsoRectangle()
            : this(new GridCell(), new GridCell(), new GridCell(), new GridCell())
        { }

        public IsoRectangle(GridCell leftBottom, GridCell bottomRight, GridCell rightTop, GridCell topLeft)
        {
            this.topLeft = topLeft;
            this.rightTop = rightTop;
            this.bottomRight = bottomRight;
            this.leftBottom = leftBottom;
        }

        GridCell topLeft;
        public GridCell TopLeft
        {
            get { return topLeft; }
            set { topLeft = value; }
        }

        GridCell rightTop;
        public GridCell RightTop
        {
            get { return rightTop; }
            set { rightTop = value; }
        }

        GridCell bottomRight;
        public GridCell BottomRight
        {
            get { return bottomRight; }
            set { bottomRight = value; }
        }

        GridCell leftBottom;
        public GridCell LeftBottom
        {
            get { return leftBottom; }
            set { leftBottom = value; }
        }

        public IsoValueRectangle GetIsoValueRectangle()
        {
            return new IsoValueRectangle
            {
                TopLeft = topLeft.Value,
                RightTop = rightTop.Value,
                BottomRight = bottomRight.Value,
                LeftBottom = leftBottom.Value,
            };
        }
    }
    #endregion
}
#endif

using System;
using System.Collections.ObjectModel;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A layer placed on a printed page, such as a map, a legend or a compass rose. SetPosition
    /// places its frame on the page, in the page's points (see PrinterHelper); GetBoundingBox
    /// returns that frame once the layer is open. The layer draws onto a canvas that shows the
    /// page, and by default draws its BackgroundMask over the frame.
    /// </summary>
    [Serializable]
    public abstract class PrinterLayer : Layer
    {
        [Obfuscation(Exclude = true)]
        private RectangleShape boundingBox;
        [Obfuscation(Exclude = true)]
        private AreaStyle backgroundMask;
        [Obfuscation(Exclude = true)]
        private bool isDrawing;

        /// <summary>
        /// The frame has no size until SetPosition places it. The background mask outlines the
        /// frame with a black pen of width 1 and fills it with transparent.
        /// </summary>
        protected PrinterLayer()
        {
            boundingBox = new RectangleShape(0, 0, 0, 0);
            backgroundMask = AreaStyles.CreateSimpleAreaStyle(GeoColor.StandardColors.Transparent, GeoColor.StandardColors.Black, 1);
        }

        /// <summary>
        /// Gets or sets the area style drawn over the frame.
        /// </summary>
        public AreaStyle BackgroundMask
        {
            get { return backgroundMask; }
            set { backgroundMask = value; }
        }

        /// <summary>
        /// Gets or sets whether the layer is being moved or resized on the page; while it is set,
        /// layers that keep a drawn image draw afresh each time.
        /// </summary>
        public bool IsDrawing
        {
            get { return isDrawing; }
            set { isDrawing = value; }
        }

        /// <summary>
        /// A printer layer always has a frame.
        /// </summary>
        public override bool HasBoundingBox
        {
            get { return true; }
        }

        /// <summary>
        /// Places the frame: its width and height and the page position of its center, in the unit.
        /// </summary>
        public void SetPosition(double width, double height, double centerPointX, double centerPointY, PrintingUnit unit)
        {
            boundingBox = SetPositionCore(width, height, centerPointX, centerPointY, unit);
        }

        /// <summary>
        /// Returns the frame in page points for the width, height and center in the unit.
        /// </summary>
        protected virtual RectangleShape SetPositionCore(double width, double height, double centerPointX, double centerPointY, PrintingUnit unit)
        {
            double pointsPerUnit = PrinterHelper.GetPointsPerPrintingUnit(unit);
            double halfWidth = width * pointsPerUnit / 2;
            double halfHeight = height * pointsPerUnit / 2;
            double centerX = centerPointX * pointsPerUnit;
            double centerY = centerPointY * pointsPerUnit;
            return new RectangleShape(centerX - halfWidth, centerY + halfHeight, centerX + halfWidth, centerY - halfHeight);
        }

        /// <summary>
        /// Returns the frame on the page.
        /// </summary>
        protected override RectangleShape GetBoundingBoxCore()
        {
            return boundingBox;
        }

        /// <summary>
        /// Draws the background mask over the frame.
        /// </summary>
        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            if (backgroundMask != null)
            {
                backgroundMask.Draw(new BaseShape[] { GetBoundingBox() }, canvas, new Collection<SimpleCandidate>(), labelsInAllLayers);
            }
        }
    }
}

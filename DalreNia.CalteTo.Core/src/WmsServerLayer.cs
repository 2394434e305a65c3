/*
 * Holds the settings of one server layer as plain mutable state with no checks or logic of its
 * own; its ChildLayers array holds further instances of this same type, so layers can nest into a
 * tree.
 */
namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents a server's layer.
    /// </summary>
    internal class WmsServerLayer
    {
        private RectangleShape boudingBox;
        private int cascaded;
        /// <summary>
        /// Each element is itself a WmsServerLayer, so nesting has no fixed depth; it stays null
        /// until set, since the constructor assigns nothing.
        /// </summary>
        private WmsServerLayer[] childLayers;
        private string[] crs;
        private int fixedHeight;
        private int fixedWidth;
        private string[] keyWords;
        private string mAbstract;
        /// <summary>
        /// Both scale bounds stay 0 until set, so an unset bound cannot be told apart from a bound
        /// of zero by its value alone.
        /// </summary>
        private double maxScale;
        private double minScale;
        private string name;
        private bool noSubsets;
        private bool opaque;
        private bool queryable;
        private WmsLayerStyle[] styles;
        private string title;

        #region Constructors

        /// <summary>
        /// Leaves every field at its default: null for strings, arrays and the box, 0 for numbers
        /// and false for flags, so callers fill the layer through the setters.
        /// </summary>
        internal WmsServerLayer()
        {
        }

        #endregion //Constructors

        #region Properties

        internal int Cascaded
        {
            get { return cascaded; }
            set { cascaded = value; }
        }

        internal double MinScale
        {
            get { return minScale; }
            set { minScale = value; }
        }

        internal double MaxScale
        {
            get { return maxScale; }
            set { maxScale = value; }
        }

        internal string Title
        {
            get { return title; }
            set { title = value; }
        }

        internal string Name
        {
            get { return name; }
            set { name = value; }
        }

        internal string Abstract
        {
            get { return mAbstract; }
            set { mAbstract = value; }
        }

        internal bool Queryable
        {
            get { return queryable; }
            set { queryable = value; }
        }

        internal bool Opaque
        {
            get { return opaque; }
            set { opaque = value; }
        }

        internal bool NoSubsets
        {
            get { return noSubsets; }
            set { noSubsets = value; }
        }

        internal int FixedWidth
        {
            get { return fixedWidth; }
            set { fixedWidth = value; }
        }

        internal int FixedHeight
        {
            get { return fixedHeight; }
            set { fixedHeight = value; }
        }

        /// <summary>
        /// The array setters keep the reference they are given, so later changes made through the
        /// caller's array show here too.
        /// </summary>
        internal string[] KeyWords
        {
            get { return keyWords; }
            set { keyWords = value; }
        }

        internal WmsLayerStyle[] Styles
        {
            get { return styles; }
            set { styles = value; }
        }

        internal string[] Crs
        {
            get { return crs; }
            set { crs = value; }
        }

        internal WmsServerLayer[] ChildLayers
        {
            get { return childLayers; }
            set { childLayers = value; }
        }

        /// <summary>
        /// Stays null when never set; nothing here derives it from ChildLayers.
        /// </summary>
        internal RectangleShape BoudingBox
        {
            get { return boudingBox; }
            set { boudingBox = value; }
        }
        #endregion //Properties
    }
}

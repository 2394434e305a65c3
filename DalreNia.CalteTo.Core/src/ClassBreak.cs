using System;
using System.Collections.ObjectModel;
using System.Reflection;
namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents a mechanism that divides ranges into intervals and assigns a symbol to each interval
    /// </summary>
    [Serializable()]
    public class ClassBreak
    {
        [Obfuscation(Exclude = true)]
        private double value;
        [Obfuscation(Exclude = true)]
        private PointStyle defaultPointStyle;
        [Obfuscation(Exclude = true)]
        private LineStyle defaultLineStyle;
        [Obfuscation(Exclude = true)]
        private AreaStyle defaultAreaStyle;
        [Obfuscation(Exclude = true)]
        private TextStyle defaultTextStyle;
        /// <summary>
        /// Note CustomStyles has no setter; the collection can only be replaced through a
        /// constructor.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private Collection<Style> customStyles;

        /// <summary>
        /// Initializes a new instance of the <see cref="ClassBreak"/> class.
        /// </summary>
        public ClassBreak()
            : this(double.MinValue, new AreaStyle(), new PointStyle(), new LineStyle(), new TextStyle(), new Collection<Style>())
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ClassBreak"/> class.
        /// </summary>
        /// <param name="value">Specifies that the class break will be rendered at a certain start point in a feature.</param>
        /// <param name="areaStyle">Specifies the area style of the rendering.</param>
        public ClassBreak(double value, AreaStyle areaStyle)
            : this(value, areaStyle, new PointStyle(), new LineStyle(), new TextStyle(), new Collection<Style>())
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ClassBreak"/> class.
        /// </summary>
        /// <param name="value">Specifies that the class break will be rendered at a certain start point in a feature.</param>
        /// <param name="pointStyle">Specifies the point style of the rendering.</param>
        public ClassBreak(double value, PointStyle pointStyle)
            : this(value, new AreaStyle(), pointStyle, new LineStyle(), new TextStyle(), new Collection<Style>())
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ClassBreak"/> class.
        /// </summary>
        /// <param name="value">Specifies that the class break will be rendered at a certain start point in a feature.</param>
        /// <param name="lineStyle">Specifies the line style of the rendering.</param>
        public ClassBreak(double value, LineStyle lineStyle)
            : this(value, new AreaStyle(), new PointStyle(), lineStyle, new TextStyle(), new Collection<Style>())
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ClassBreak"/> class.
        /// </summary>
        /// <param name="value">Specifies that the class break will be rendered at a certain start point in a feature.</param>
        /// <param name="textStyle">Specifies the text style of the rendering.</param>
        public ClassBreak(double value, TextStyle textStyle)
            : this(value, new AreaStyle(), new PointStyle(), new LineStyle(), textStyle, new Collection<Style>())
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ClassBreak"/> class.
        /// </summary>
        /// <param name="value">Specifies that the class break will be rendered at a certain start point in a feature.</param>
        /// <param name="customStyles">Specifies custom styles used for rendering the feature layer.</param>
        public ClassBreak(double value, Collection<Style> customStyles)
            : this(value, new AreaStyle(), new PointStyle(), new LineStyle(), new TextStyle(), customStyles)
        { }

        /// <summary>
        /// The single private constructor that every public one chains to; note the parameter order
        /// is area, point, line, text, unlike the property order.
        /// </summary>
        private ClassBreak(double value, AreaStyle areaStyle, PointStyle pointStyle, LineStyle lineStyle, TextStyle textStyle, Collection<Style> styles)
        {
            defaultAreaStyle = areaStyle;
            defaultPointStyle = pointStyle;
            defaultLineStyle = lineStyle;
            defaultTextStyle = textStyle;
            // The passed collection is kept by reference, so later changes by the caller show
            // through CustomStyles.
            customStyles = styles;
            this.value = value;
        }

        /// <summary>
        /// Gets or sets the class break will be rendered at a certain start point in a feature.
        /// </summary>
        /// <value>A double-precision floating-point number specifying the class break will be rendered at a certain start point in a feature.</value>
        public double Value
        {
            // Value is the lower bound of this break's range, the point at which its styles begin
            // to apply.
            get { return value; }
            set { this.value = value; }
        }

        /// <summary>
        /// Gets or sets the area style used when the range of the assigned attribute includes the value of an attribute
        /// </summary>
        public AreaStyle DefaultAreaStyle
        {
            get { return defaultAreaStyle; }
            set { defaultAreaStyle = value; }
        }

        /// <summary>
        /// Gets or sets the line style used when the range of the assigned attribute includes the value of an attribute
        /// </summary>
        public LineStyle DefaultLineStyle
        {
            get { return defaultLineStyle; }
            set { defaultLineStyle = value; }
        }

        /// <summary>
        /// Gets or sets the point style used when the range of the assigned attribute includes the value of an attribute
        /// </summary>
        /// <value>The default point style.</value>
        public PointStyle DefaultPointStyle
        {
            get { return defaultPointStyle; }
            set { defaultPointStyle = value; }
        }

        /// <summary>
        /// Gets or sets the text style used when the range of the assigned attribute includes the value of an attribute
        /// </summary>
        /// <value>The default text style.</value>
        public TextStyle DefaultTextStyle
        {
            get { return defaultTextStyle; }
            set { defaultTextStyle = value; }
        }

        /// <summary>
        /// Gets the custom styles used when the range of the assigned attribute includes the value of an attribute
        /// </summary>
        public Collection<Style> CustomStyles
        {
            get { return customStyles; }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Draws each feature with the styles of the class break its ColumnName value falls in. The
    /// breaks are kept in ascending order of Value, and each break's range runs from its Value up
    /// to the next break's: a value takes the last break whose Value it reaches (is at least,
    /// with BreakValueInclusion.IncludeValue; is above, with ExcludeValue). Features below the
    /// first break, or whose value is not a number, are not drawn. A break draws its default area,
    /// line, point and text styles, then its custom styles.
    /// </summary>
    [Serializable]
    public class ClassBreakStyle : Style
    {
        [Obfuscation(Exclude = true)]
        private string columnName;
        [Obfuscation(Exclude = true)]
        private BreakValueInclusion breakValueInclusion;
        [Obfuscation(Exclude = true)]
        private Collection<ClassBreak> classBreaks;

        /// <summary>
        /// Initializes a new instance of the ClassBreakStyle class with no column and no breaks.
        /// </summary>
        public ClassBreakStyle()
            : this(string.Empty, BreakValueInclusion.IncludeValue, new Collection<ClassBreak>())
        { }

        /// <summary>
        /// Initializes a new instance of the ClassBreakStyle class with no breaks.
        /// </summary>
        public ClassBreakStyle(string columnName)
            : this(columnName, BreakValueInclusion.IncludeValue, new Collection<ClassBreak>())
        { }

        /// <summary>
        /// Initializes a new instance of the ClassBreakStyle class with no breaks.
        /// </summary>
        public ClassBreakStyle(string columnName, BreakValueInclusion breakValueInclusion)
            : this(columnName, breakValueInclusion, new Collection<ClassBreak>())
        { }

        /// <summary>
        /// Initializes a new instance of the ClassBreakStyle class.
        /// </summary>
        /// <param name="columnName">The numeric column whose value picks the break.</param>
        /// <param name="breakValueInclusion">Whether a value equal to a break's Value is in it.</param>
        /// <param name="classBreaks">The breaks, in ascending order of Value.</param>
        public ClassBreakStyle(string columnName, BreakValueInclusion breakValueInclusion, Collection<ClassBreak> classBreaks)
        {
            Validators.CheckParameterIsNotNull(classBreaks, "classBreaks");
            this.columnName = columnName;
            this.breakValueInclusion = breakValueInclusion;
            this.classBreaks = classBreaks;
        }

        /// <summary>
        /// Gets or sets the numeric column whose value picks the break.
        /// </summary>
        public string ColumnName
        {
            get { return columnName; }
            set { columnName = value; }
        }

        /// <summary>
        /// Gets or sets whether a value equal to a break's Value falls in that break.
        /// </summary>
        public BreakValueInclusion BreakValueInclusion
        {
            get { return breakValueInclusion; }
            set { breakValueInclusion = value; }
        }

        /// <summary>
        /// Gets the breaks, which must be in ascending order of Value.
        /// </summary>
        public Collection<ClassBreak> ClassBreaks
        {
            get { return classBreaks; }
        }

        protected override Collection<string> GetRequiredColumnNamesCore()
        {
            Collection<string> columnNames = base.GetRequiredColumnNamesCore();
            AddColumnName(columnNames, columnName);
            foreach (ClassBreak classBreak in classBreaks)
            {
                foreach (Style style in GetStyles(classBreak))
                {
                    foreach (string name in style.GetRequiredColumnNames())
                    {
                        AddColumnName(columnNames, name);
                    }
                }
            }
            return columnNames;
        }

        protected override void DrawCore(IEnumerable<Feature> features, GeoCanvas canvas, Collection<SimpleCandidate> labelsInThisLayer, Collection<SimpleCandidate> labelsInAllLayers)
        {
            for (int i = 1; i < classBreaks.Count; i++)
            {
                if (classBreaks[i].Value < classBreaks[i - 1].Value)
                {
                    throw new ArgumentException(ExceptionDescription.ClassBreaksIsValid, "ClassBreaks");
                }
            }

            Dictionary<ClassBreak, Collection<Feature>> featuresByBreak = new Dictionary<ClassBreak, Collection<Feature>>();
            foreach (Feature feature in features)
            {
                string text;
                double value;
                if (!feature.ColumnValues.TryGetValue(columnName, out text) || !double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    continue;
                }

                ClassBreak classBreak = GetClassBreak(value);
                if (classBreak != null)
                {
                    if (!featuresByBreak.ContainsKey(classBreak))
                    {
                        featuresByBreak.Add(classBreak, new Collection<Feature>());
                    }
                    featuresByBreak[classBreak].Add(feature);
                }
            }

            foreach (ClassBreak classBreak in classBreaks)
            {
                Collection<Feature> breakFeatures;
                if (featuresByBreak.TryGetValue(classBreak, out breakFeatures))
                {
                    foreach (Style style in GetStyles(classBreak))
                    {
                        style.Draw(breakFeatures, canvas, labelsInThisLayer, labelsInAllLayers);
                    }
                }
            }
        }

        /// <summary>
        /// The last break whose Value the value reaches; null below the first.
        /// </summary>
        private ClassBreak GetClassBreak(double value)
        {
            ClassBreak result = null;
            foreach (ClassBreak classBreak in classBreaks)
            {
                bool reached = breakValueInclusion == BreakValueInclusion.IncludeValue ? value >= classBreak.Value : value > classBreak.Value;
                if (!reached)
                {
                    break;
                }
                result = classBreak;
            }
            return result;
        }

        private static IEnumerable<Style> GetStyles(ClassBreak classBreak)
        {
            Style[] defaultStyles = { classBreak.DefaultAreaStyle, classBreak.DefaultLineStyle, classBreak.DefaultPointStyle, classBreak.DefaultTextStyle };
            foreach (Style style in defaultStyles)
            {
                if (style != null)
                {
                    yield return style;
                }
            }
            foreach (Style style in classBreak.CustomStyles)
            {
                yield return style;
            }
        }

        private static void AddColumnName(Collection<string> columnNames, string name)
        {
            if (!string.IsNullOrEmpty(name) && !columnNames.Contains(name))
            {
                columnNames.Add(name);
            }
        }
    }
}

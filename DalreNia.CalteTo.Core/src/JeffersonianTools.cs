/*
 * Wraps SectionSplitter geometry routines that split a feature into aliquot parts or locate one
 * part from a Jeffersonian string. Each public method forwards to a protected virtual Core method.
 * The split and find Core methods validate the feature and tolerance, pass the geometry to
 * SectionSplitter or to a splitter it creates, and attach the input feature's ColumnValues to the
 * results. The FindAliquotPart overload without a section number derives that number from the
 * geometry first.
 */
using System.Collections.ObjectModel;
using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Provides methods used for the Jeffersonian Subdivision referencing method.
    /// </summary>
    public class JeffersonianTools
    {
        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="JeffersonianTools"/> class.
        /// </summary>
        public JeffersonianTools()
        { }

        #endregion

        #region Public Methods

        /// <summary>
        /// Validation lives in SplitCore rather than here, so an override of SplitCore that skips
        /// the base also skips the null and tolerance checks.
        /// </summary>
        public JeffersonianSplitResult Split(Feature section, int sectionNumber, GeographyUnit unit, int cornerPointTolerancePercentage, JeffersonianSplitMode splitMode, bool isSection)
        {
            return SplitCore(section, sectionNumber, unit, cornerPointTolerancePercentage, splitMode, isSection);
        }

        protected virtual JeffersonianSplitResult SplitCore(Feature section, int sectionNumber, GeographyUnit unit, int cornerPointTolerancePercentage, JeffersonianSplitMode splitMode, bool isSection)
        {
            Validators.CheckParameterIsNotNull(section, "aliquotPart", Validators.SplitSectionParameterIsNullExceptionMessage);
            // A null section or a tolerance outside the range the validator accepts throws here,
            // before any geometry work.
            Validators.CheckCornerPointTolerencePercentageIsInTheRange(cornerPointTolerancePercentage, "cornerPointTolerancePercentage");

            // The factory chooses the splitter from the section number, and splitMode and
            // isSection are passed through to it untouched.
            SectionSplitter splitter = SectionSplitter.CreateSectionSplitter(sectionNumber);
            JeffersonianSplitPolygonResult splitPolygons = splitter.Split(section, unit, cornerPointTolerancePercentage, splitMode, isSection);
            // Pairing the split polygons with section.ColumnValues gives every resulting piece the
            // source feature's attribute values.
            JeffersonianSplitResult jeffersonianResult = new JeffersonianSplitResult(splitPolygons, section.ColumnValues);
            return jeffersonianResult;
        }

        public Collection<Feature> SplitNorthSouth(Feature aliquotPart, GeographyUnit unit, int cornerPointTolerancePercentage)
        {
            return SplitNorthSouthCore(aliquotPart, unit, cornerPointTolerancePercentage);
        }

        protected virtual Collection<Feature> SplitNorthSouthCore(Feature aliquotPart, GeographyUnit unit, int cornerPointTolerancePercentage)
        {
            Validators.CheckParameterIsNotNull(aliquotPart, "section", Validators.SplitSectionParameterIsNullExceptionMessage);
            Validators.CheckCornerPointTolerencePercentageIsInTheRange(cornerPointTolerancePercentage, "cornerPointTolerancePercentage");

            // A static SectionSplitter routine makes the cut, so no section number or split mode
            // is involved on this path.
            Collection<PolygonShape> resultAliquotParts = SectionSplitter.SplitNorthSouth(aliquotPart, unit, cornerPointTolerancePercentage);
            Collection<Feature> features = resultAliquotParts.ToFeatures(aliquotPart.ColumnValues);
            return features;
        }

        public Collection<Feature> SplitWestEast(Feature aliquotPart, GeographyUnit unit, int cornerPointTolerancePercentage)
        {
            return SplitWestEastCore(aliquotPart, unit, cornerPointTolerancePercentage);
        }

        protected virtual Collection<Feature> SplitWestEastCore(Feature aliquotPart, GeographyUnit unit, int cornerPointTolerancePercentage)
        {
            Validators.CheckParameterIsNotNull(aliquotPart, "section", Validators.SplitSectionParameterIsNullExceptionMessage);
            Validators.CheckCornerPointTolerencePercentageIsInTheRange(cornerPointTolerancePercentage, "cornerPointTolerancePercentage");

            Collection<PolygonShape> resultAliquotParts = SectionSplitter.SplitWestEast(aliquotPart, unit, cornerPointTolerancePercentage);
            Collection<Feature> features = resultAliquotParts.ToFeatures(aliquotPart.ColumnValues);
            return features;
        }

        public JeffersonianSplitResult SplitIntoQuaters(Feature aliquotPart, GeographyUnit unit, int cornerPointTolerancePercentage)
        {
            return SplitIntoQuatersCore(aliquotPart, unit, cornerPointTolerancePercentage);
        }

        protected virtual JeffersonianSplitResult SplitIntoQuatersCore(Feature aliquotPart, GeographyUnit unit, int cornerPointTolerancePercentage)
        {
            Validators.CheckParameterIsNotNull(aliquotPart, "aliquotPart", Validators.SplitSectionParameterIsNullExceptionMessage);
            Validators.CheckCornerPointTolerencePercentageIsInTheRange(cornerPointTolerancePercentage, "cornerPointTolerancePercentage");

            // Unlike the two halving methods, this returns a JeffersonianSplitResult rather than a
            // feature collection.
            JeffersonianSplitPolygonResult splitPolygons = SectionSplitter.SplitIntoQuaters(aliquotPart, unit, cornerPointTolerancePercentage);
            JeffersonianSplitResult jeffersonianResult = new JeffersonianSplitResult(splitPolygons, aliquotPart.ColumnValues);
            return jeffersonianResult;
        }

        public Feature FindAliquotPart(Feature section, string jeffersonianString, GeographyUnit unit, int cornerPointTolerancePercentage, JeffersonianSplitMode splitMode)
        {
            // Checks run before GetSectionNumber so a null section fails with the validator's
            // message, and FindAliquotPartCore repeats the same checks afterwards.
            Validators.CheckParameterIsNotNull(section, "aliquotPart", Validators.SplitSectionParameterIsNullExceptionMessage);
            Validators.CheckCornerPointTolerencePercentageIsInTheRange(cornerPointTolerancePercentage, "cornerPointTolerancePercentage");

            int sectionNumber = SectionSplitter.GetSectionNumber(section, unit);
            return FindAliquotPartCore(section, sectionNumber, jeffersonianString, unit, cornerPointTolerancePercentage, splitMode);
        }

        /// <summary>
        /// Exposes the same derivation the string-only FindAliquotPart overload uses, so a caller
        /// can compute the number once and pass it to the overload that takes it.
        /// </summary>
        public int GetSectionNumber(Feature section, GeographyUnit unit)
        {
            return SectionSplitter.GetSectionNumber(section, unit);
        }

        /// <summary>
        /// The caller's section number is used as given and is not checked against the geometry.
        /// </summary>
        public Feature FindAliquotPart(Feature section, int sectionNumber, string jeffersonianString, GeographyUnit unit, int cornerPointTolerancePercentage, JeffersonianSplitMode splitMode)
        {
            return FindAliquotPartCore(section, sectionNumber, jeffersonianString, unit, cornerPointTolerancePercentage, splitMode);
        }

        protected virtual Feature FindAliquotPartCore(Feature section, int sectionNumber, string jeffersonianString, GeographyUnit unit, int cornerPointTolerancePercentage, JeffersonianSplitMode splitMode)
        {
            Validators.CheckParameterIsNotNull(section, "aliquotPart", Validators.SplitSectionParameterIsNullExceptionMessage);
            Validators.CheckCornerPointTolerencePercentageIsInTheRange(cornerPointTolerancePercentage, "cornerPointTolerancePercentage");

            // The as cast yields null when the shape is not a PolygonShape, and that null is
            // passed on to SectionSplitter unchanged.
            PolygonShape sectionPolygonShape = section.GetShape() as PolygonShape;
            MultipolygonShape aliquotPart = SectionSplitter.FindAliquotPart(sectionPolygonShape, sectionNumber, jeffersonianString, unit, cornerPointTolerancePercentage, splitMode);
            // The result stays null when SectionSplitter returns null or a multipolygon with no
            // polygons, so callers must check for null.
            Feature feature = null;
            if (aliquotPart != null && aliquotPart.Polygons.Count > 0)
            {
                feature = new Feature(aliquotPart, section.ColumnValues);
            }
            return feature;
        }

        public bool CanSplit(Feature aliquotPart, GeographyUnit unit)
        {
            return CanSplitCore(aliquotPart, unit);
        }

        protected virtual bool CanSplitCore(Feature aliquotPart, GeographyUnit unit)
        {
            Validators.CheckParameterIsNotNull(aliquotPart, "aliquotPart", Validators.SplitSectionParameterIsNullExceptionMessage);

            // As in FindAliquotPartCore, a non-polygon shape reaches SectionSplitter.CanSplit as
            // null.
            PolygonShape aliquotPartPolygonShape = aliquotPart.GetShape() as PolygonShape;
            return SectionSplitter.CanSplit(aliquotPartPolygonShape, unit);
        }

        public bool CanFindAliquotPart(Feature aliquotPart, GeographyUnit unit)
        {
            return CanFindAliquotPartCore(aliquotPart, unit);
        }

        /// <summary>
        /// Calls CanSplitCore directly, so overriding CanSplitCore changes both CanSplit and
        /// CanFindAliquotPart.
        /// </summary>
        protected virtual bool CanFindAliquotPartCore(Feature aliquotPart, GeographyUnit unit)
        {
            return CanSplitCore(aliquotPart, unit);
        }

        #endregion
    }
}

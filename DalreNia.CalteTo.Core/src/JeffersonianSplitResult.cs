using System.Collections.Generic;
using System.Collections.ObjectModel;
using NetTopologySuite.Geometries;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The result of a Jeffersonian split.
    /// </summary>    
    public class JeffersonianSplitResult
    {
        private Feature southeastQuarter;
        private Feature northeastQuarter;
        private Feature southwestQuarter;
        private Feature northwestQuarter;
        private Collection<Feature> lots;
        private Collection<Feature> quarters;
        private Collection<Feature> quarterQuarters;

        /// <summary>
        /// Initializes a new instance of the JeffersonianSplitResult class.
        /// </summary>
        public JeffersonianSplitResult()
            : this(null, null)
        { }

        /// <summary>
        /// The collections always exist, even when there is no polygon result, so callers never see
        /// null lists; the four quarters stay null when absent.
        /// </summary>
        internal JeffersonianSplitResult(JeffersonianSplitPolygonResult resultInPolygon, IDictionary<string, string> columnValues)
        {
            quarters = new Collection<Feature>();
            quarterQuarters = new Collection<Feature>();
            lots = new Collection<Feature>();

            if (resultInPolygon == null)
            { 
                return;
            }

            // Every feature created here shares the same columnValues dictionary passed in.
            if (resultInPolygon.NortheastQuarter != null)
            {
                NortheastQuarter = new Feature(resultInPolygon.NortheastQuarter, columnValues);
            }
            if (resultInPolygon.NorthwestQuarter != null)
            {
                NorthwestQuarter = new Feature(resultInPolygon.NorthwestQuarter, columnValues);
            }
            if (resultInPolygon.SoutheastQuarter != null)
            {
                SoutheastQuarter = new Feature(resultInPolygon.SoutheastQuarter, columnValues);
            }
            if (resultInPolygon.SouthwestQuarter != null)
            {
                SouthwestQuarter = new Feature(resultInPolygon.SouthwestQuarter, columnValues);
            }

            foreach (PolygonShape lot in resultInPolygon.Lots)
            {
                var temp = (PolygonShape)lot;
                Feature feature = new Feature(temp, columnValues);
                Lots.Add(feature);
            }

            foreach (PolygonShape quarter in resultInPolygon.Quarters)
            {
                var temp = (PolygonShape)quarter;
                Feature feature = new Feature(temp, columnValues);
                Quarters.Add(feature);
            }

            foreach (PolygonShape quarterQuarter in resultInPolygon.QuarterQuarters)
            {

                var temp = (PolygonShape)quarterQuarter;
                Feature feature = new Feature(temp, columnValues);
                QuarterQuarters.Add(feature);
            }
        }

        /// <summary>
        /// Gets and sets the Quarter Feature that is located in the SouthEast portion of the polygon.
        /// </summary>
        public Feature SoutheastQuarter
        {
            get { return southeastQuarter; }
            set { southeastQuarter = value; }
        }
        /// <summary>
        /// Gets and sets the Quarter Feature that is located in the NorthEast portion of the polygon.
        /// </summary>
        public Feature NortheastQuarter
        {
            get { return northeastQuarter; }
            set { northeastQuarter = value; }
        }
        /// <summary>
        /// Gets and sets the Quarter Feature that is located in the SouthWest portion of the polygon.
        /// </summary>
        public Feature SouthwestQuarter
        {
            get { return southwestQuarter; }
            set { southwestQuarter = value; }
        }
        /// <summary>
        /// Gets and sets the Quarter Feature that is located in the NortWest portion of the polygon.
        /// </summary>
        public Feature NorthwestQuarter
        {
            get { return northwestQuarter; }
            set { northwestQuarter = value; }
        }
        /// <summary>
        /// Gets the collection of lot Features.
        /// </summary>
        public Collection<Feature> Lots
        {
            get { return lots; }
        }
        /// <summary>
        /// Gets the collection of Quarters that were made from the lot split.
        /// </summary>
        public Collection<Feature> Quarters
        {
            get { return quarters; }
        }
        /// <summary>
        /// Gets the collection of QuarterQuarters that were made from the lot split.
        /// </summary>
        public Collection<Feature> QuarterQuarters
        {
            get { return quarterQuarters; }
        }
    }
}

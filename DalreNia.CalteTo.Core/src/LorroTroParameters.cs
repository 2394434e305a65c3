/*
 * Bundles the settings for one conversion: feature layer, label column names, a set of ids, an
 * extent width limit and an encoding. The constructor copies the column names into a new list and
 * turns the accuracy enum into an integer. It stores the other values as given.
 */
using System.Text;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DalreNia.CalteTo.Core
{
    internal class LorroTroParameters
    {
        private double extentWidthLimitation;
        private Encoding encoding;

        public List<string> LblColumnNames { get; set; }
        public FeatureLayer FeatureLayer { get; set; }
        /// <summary>
        /// Holds the integer from GetAccuracy, from 13 to 24.
        /// </summary>
        public int Accuray { get; private set; }
        public Collection<string> Ids { get; private set; }

        public double ExtentWidthLimitation
        {
            get { return extentWidthLimitation; }
        }

        public Encoding Encoding
        {
            get { return encoding; }
        }

        public LorroTroParameters(FeatureLayer featureLayer, IEnumerable<string> columnNames, TinyGeoAccuracy accuracy, Collection<string> ids, double extentWidthLimitation, Encoding encoding)
        {
            // The list is a separate copy, so later changes to the caller's sequence do not reach
            // it.
            LblColumnNames = new List<string>(columnNames);
            FeatureLayer = featureLayer;
            Accuray = GetAccuracy(accuracy);
            Ids = ids;
            this.extentWidthLimitation = extentWidthLimitation;
            this.encoding = encoding;
        }

        /// <summary>
        /// Maps Level01 through Level12 in order to 13 through 24, so Level05 gives 17.
        /// </summary>
        private static int GetAccuracy(TinyGeoAccuracy accuracy)
        {
            int accuracyValue;
            switch (accuracy)
            {
                case TinyGeoAccuracy.Level01:
                    accuracyValue = 13;
                    break;

                case TinyGeoAccuracy.Level02:
                    accuracyValue = 14;
                    break;

                case TinyGeoAccuracy.Level03:
                    accuracyValue = 15;
                    break;

                case TinyGeoAccuracy.Level04:
                    accuracyValue = 16;
                    break;

                case TinyGeoAccuracy.Level05:
                    accuracyValue = 17;
                    break;

                case TinyGeoAccuracy.Level06:
                    accuracyValue = 18;
                    break;

                case TinyGeoAccuracy.Level07:
                    accuracyValue = 19;
                    break;

                case TinyGeoAccuracy.Level08:
                    accuracyValue = 20;
                    break;

                case TinyGeoAccuracy.Level09:
                    accuracyValue = 21;
                    break;

                case TinyGeoAccuracy.Level10:
                    accuracyValue = 22;
                    break;

                case TinyGeoAccuracy.Level11:
                    accuracyValue = 23;
                    break;

                case TinyGeoAccuracy.Level12:
                    accuracyValue = 24;
                    break;

                // Any other value falls back to 24, the same as Level12.
                default:
                    accuracyValue = 24;
                    break;
            }

            return accuracyValue;
        }
    }
}

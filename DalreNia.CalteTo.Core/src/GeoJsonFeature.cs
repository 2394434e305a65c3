/*
 * Turns one feature into a GeoJSON Feature for data-contract serialization. The constructor
 * converts the shape through GeoJsonHelper, copies the feature's bounding box into a four-number
 * array, and takes the column values as properties. These serialize under the names geometry,
 * properties and bbox.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace DalreNia.CalteTo.Core
{
    [DataContract]
    [Obfuscation]
    internal class GeoJsonFeature : GeoJsonObject
    {
        private GeoJsonObject geometry;
        private Dictionary<string, string> properties;
        private double[] bbox;

        public GeoJsonFeature(Feature feature)
        {
            this.ObjectType = GeoJsonObjectType.Feature;
            this.Geometry = GeoJsonHelper.ToGeoJsonObject(feature.GetShape());

            // The order is min X, min Y, max X, max Y, taken from the lower-left and upper-right
            // corners; a box from (1,2) to (5,8) gives [1, 2, 5, 8].
            this.BoundingBox = new double[4];
            RectangleShape box = feature.GetBoundingBox();
            this.BoundingBox[0] = box.LowerLeftPoint.X;
            this.BoundingBox[1] = box.LowerLeftPoint.Y;
            this.BoundingBox[2] = box.UpperRightPoint.X;
            this.BoundingBox[3] = box.UpperRightPoint.Y;
            // This constructor makes no copy of its own of the dictionary that ColumnValues
            // returns.
            this.Properties = feature.ColumnValues;
        }

        [DataMember(Name = "geometry")]
        public GeoJsonObject Geometry
        {
            get
            {
                return geometry;
            }
            set
            {
                geometry = value;
            }
        }

        [DataMember(Name = "properties")]
        public Dictionary<string, string> Properties
        {
            get
            {
                return properties;
            }
            set
            {
                properties = value;
            }
        }

        [DataMember(Name = "bbox")]
        public double[] BoundingBox
        {
            get
            {
                return bbox;
            }
            set
            {
                bbox = value;
            }
        }
    }
}

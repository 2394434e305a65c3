using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Provides methods for performing spatial operations on <see cref="BaseShape"/> and <see cref="Feature"/> objects.
    /// </summary>
    [Serializable]
    public static class SqlTypesGeometryHelper
    {
        private const int DefaultQuadrantSegments = 8;
        private const string GEOM_EMPTY = "GEOMETRYCOLLECTION EMPTY";

        /// <summary>
        /// Creates a new <see cref="Feature"/> that represents the input feature buffered by the distance specified using round area buffer.
        /// </summary>
        /// <remarks>
        /// This method cannot be supported by Azure(Sql Server 2011). <br></br>
        /// "Feature" here can be a PointShape or a MultipointShape, MultilineShape, MultipolygonShape or a more complex shape. For better compatibility consider translating those complex shape into a PolygonShape(Rectangle or Ellipse), PolylineShape.
        /// </remarks>
        /// <param name="feature">The <see cref="Feature"/> you want to use as the origin of the buffer.</param>
        /// <param name="distance">The distance the shape is from the feature.</param>
        /// <param name="featureUnit">The base unit of your shape.</param>
        /// <param name="distanceUnit">The measurement unit for the distance.</param>
        /// <returns>A <see cref="Feature"/> representing <see cref="SqlTypesGeometryHelper.Buffer(BaseShape, Double, GeographyUnit, DistanceUnit)"/>.</returns>
        public static Feature Buffer(Feature feature, double distance, GeographyUnit featureUnit, DistanceUnit distanceUnit)
        {
            Validators.CheckGeographyUnitIsValid(featureUnit, "shapeUnit");
            Validators.CheckDistanceUnitIsValid(distanceUnit, "distanceUnit");

            return Buffer(feature, distance, SqlTypesGeometryHelper.DefaultQuadrantSegments, BufferCapType.Round, featureUnit, distanceUnit);
        }


        /// <summary>
        /// Creates a new <see cref="Feature"/> that represents the input feature buffered by the distance specified using round area buffer.
        /// </summary>
        /// <remarks>
        /// This method cannot be supported by Azure(Sql Server 2011). <br></br>
        /// "Feature" here can be a PointShape or a MultipointShape, MultilineShape, MultipolygonShape or a more complex shape. For better compatibility consider translating those complex shape into a PolygonShape(Rectangle or Ellipse), PolylineShape.
        /// </remarks>
        /// <param name="feature">The <see cref="Feature"/> you want to use as the origin of the buffer.</param>
        /// <param name="distance">The distance the shape is from the feature.</param>
        /// <param name="quadrantSegments">The number of segments rendered to define the curve of the buffer when bufferCapType equals BufferCapType.Round. Default is 8. Value cannot be less than 3.</param>
        /// <param name="featureUnit">The base unit of your shape.</param>
        /// <param name="distanceUnit">The measurement unit for the distance.</param>
        /// <returns>A <see cref="Feature"/> representing <see cref="SqlTypesGeometryHelper.Buffer(BaseShape, Double, GeographyUnit, DistanceUnit)"/>.</returns>
        public static Feature Buffer(Feature feature, double distance, int quadrantSegments, GeographyUnit featureUnit, DistanceUnit distanceUnit)
        {
            // quadrantSegments must be between 3 and 100, both included.
            Validators.CheckIfInputValueIsInRange(quadrantSegments, "quadrantSegments", 3, RangeCheckingInclusion.IncludeValue, 100, RangeCheckingInclusion.IncludeValue);
            Validators.CheckGeographyUnitIsValid(featureUnit, "shapeUnit");
            Validators.CheckDistanceUnitIsValid(distanceUnit, "distanceUnit");

            return Buffer(feature, distance, quadrantSegments, BufferCapType.Round, featureUnit, distanceUnit);
        }

        /// <summary>
        /// Creates a new <see cref="Feature"/> that represents the input feature buffered by the distance specified.
        /// </summary>
        /// <remarks>
        /// This method cannot be supported by Azure(Sql Server 2011). <br></br>
        /// "Feature" here can be a PointShape or a MultipointShape, MultilineShape, MultipolygonShape or a more complex shape. For better compatibility consider translating those complex shape into a PolygonShape(Rectangle or Ellipse), PolylineShape.
        /// </remarks>
        /// <param name="feature">The <see cref="Feature"/> you want to use as the origin of the buffer.</param>
        /// <param name="distance">The distance the shape is from the feature.</param>
        /// <param name="quadrantSegments">The number of segments rendered to define the curve of the buffer when bufferCapType equals BufferCapType.Round. Default is 8 when bufferCapType is <see cref="SqlTypesGeometryHelper.Buffer(BaseShape, Double, GeographyUnit, DistanceUnit)"/>.Round. Value cannot be less than 3.</param>
        /// <param name="bufferCapType">Determines if the cap of the buffer is round or square.</param>
        /// <param name="featureUnit">The base unit of your shape.</param>
        /// <param name="distanceUnit">The measurement unit for the distance.</param>
        /// <returns>A <see cref="Feature"/> representing the input feature buffered by the distance specified.</returns>
        public static Feature Buffer(Feature feature, double distance, int quadrantSegments, BufferCapType bufferCapType, GeographyUnit featureUnit, DistanceUnit distanceUnit)
        {
            Validators.CheckIfInputValueIsInRange(quadrantSegments, "quadrantSegments", 3, RangeCheckingInclusion.IncludeValue, 100, RangeCheckingInclusion.IncludeValue);
            Validators.CheckBufferCapStyleIsValid(bufferCapType, "bufferCapStyle");
            Validators.CheckGeographyUnitIsValid(featureUnit, "shapeUnit");
            Validators.CheckDistanceUnitIsValid(distanceUnit, "distanceUnit");

            // The buffered shape is written back as binary. The new feature keeps the original Id
            // and column values.
            byte[] bufferedShapeWkb = Buffer(feature.GetShape(), distance, quadrantSegments, bufferCapType, featureUnit, distanceUnit).GetWellKnownBinary();
            return new Feature(bufferedShapeWkb, feature.Id, feature.ColumnValues);
        }

        /// <summary>
        /// Creates a new <see cref="MultipolygonShape"/> that represents the input shape buffered by the distance specified using round area buffer.
        /// </summary>
        /// <param name="baseShape">The <see cref="BaseShape"/> you want to use as the origin of the buffer.</param>
        /// <param name="distance">The distance the shape is from the feature.</param>
        /// <param name="shapeUnit">The base unit of your shape.</param>
        /// <param name="distanceUnit">The measurement unit for the distance.</param>
        /// <returns>A <see cref="MultipolygonShape"/> representing the input shape buffered by the distance specified using round area buffer.</returns>
        public static MultipolygonShape Buffer(BaseShape baseShape, double distance, GeographyUnit shapeUnit, DistanceUnit distanceUnit)
        {
            Validators.CheckGeographyUnitIsValid(shapeUnit, "shapeUnit");
            Validators.CheckDistanceUnitIsValid(distanceUnit, "distanceUnit");
            Validators.CheckShapeIsValidForOperation(baseShape);

            return Buffer(baseShape, distance, SqlTypesGeometryHelper.DefaultQuadrantSegments, BufferCapType.Round, shapeUnit, distanceUnit);
        }

        /// <summary>
        /// Creates a new <see cref="MultipolygonShape"/> that represents the shape buffered by the distance specified.
        /// </summary>
        /// <param name="baseShape">The <see cref="BaseShape"/> you want to use as the origin of the buffer.</param>
        /// <param name="distance">The distance the shape is from the feature.</param>
        /// <param name="quadrantSegments">The number of segments rendered to define the curve of the buffer when bufferCapType equals BufferCapType.Round. Default is 8 when bufferCapType is <see cref="SqlTypesGeometryHelper.Buffer(BaseShape, Double, GeographyUnit, DistanceUnit)"/>.Round. Value cannot be less than 3.</param>
        /// <param name="shapeUnit">The base unit of your shape.</param>
        /// <param name="distanceUnit">The measurement unit for the distance.</param>
        /// <returns>A <see cref="MultipolygonShape"/> representing the input shape buffered by the distance specified using round area buffer.</returns>
        public static MultipolygonShape Buffer(BaseShape baseShape, double distance, int quadrantSegments, GeographyUnit shapeUnit, DistanceUnit distanceUnit)
        {
            Validators.CheckIfInputValueIsInRange(quadrantSegments, "quadrantSegments", 3, RangeCheckingInclusion.IncludeValue, 100, RangeCheckingInclusion.IncludeValue);
            Validators.CheckGeographyUnitIsValid(shapeUnit, "shapeUnit");
            Validators.CheckDistanceUnitIsValid(distanceUnit, "distanceUnit");
            Validators.CheckShapeIsValidForOperation(baseShape);

            return Buffer(baseShape, distance, quadrantSegments, BufferCapType.Round, shapeUnit, distanceUnit);
        }

        /// <summary>
        /// Creates a new <see cref="MultipolygonShape"/> that represents the shape buffered by the distance specified.
        /// </summary>
        /// <param name="baseShape">The <see cref="BaseShape"/> you want to use as the origin of the buffer.</param>
        /// <param name="distance">The distance the shape is from the feature.</param>
        /// <param name="quadrantSegments">The number of segments rendered to define the curve of the buffer when bufferCapType equals BufferCapType.Round. Default is 8 when bufferCapType is <see cref="SqlTypesGeometryHelper.Buffer(BaseShape, Double, GeographyUnit, DistanceUnit)"/>.Round. Value cannot be less than 3.</param>
        /// <param name="bufferCapType">Determines if the cap of the buffer is round or square.</param>
        /// <param name="shapeUnit">The base unit of your shape.</param>
        /// <param name="distanceUnit">The measurement unit for the distance.</param>
        /// <returns>A <see cref="MultipolygonShape"/> representing the input shape buffered by the distance specified.</returns>
        public static MultipolygonShape Buffer(BaseShape baseShape, double distance, int quadrantSegments, BufferCapType bufferCapType, GeographyUnit shapeUnit, DistanceUnit distanceUnit)
        {
            Validators.CheckIfInputValueIsInRange(quadrantSegments, "quadrantSegments", 3, RangeCheckingInclusion.IncludeValue, 100, RangeCheckingInclusion.IncludeValue);
            Validators.CheckBufferCapStyleIsValid(bufferCapType, "bufferCapStyle");
            Validators.CheckShapeIsValidForOperation(baseShape);
            Validators.CheckGeographyUnitIsValid(shapeUnit, "shapeUnit");
            Validators.CheckDistanceUnitIsValid(distanceUnit, "distanceUnit");

            // SqlGeometry STBuffer does not take measurement, so unit of features and distance value must match.
            // Buffer result may be slightly different from the one on map(within tolerance), because the vertices are projected twice to calculate.

            // For decimal degrees, there's no SqlGeometry API can be used to generate buffer with correct unit of distance argument.
            // So we have to use the following way:
            // We always use Longitude difference to find the buffer, since latitude difference includes displacement along the meridian.
            PointShape centerPoint;
            DistanceUnit convertedDistanceUnit;
            // For decimal degrees the distance becomes a longitude difference at the latitude of
            // the shape's center. Buffer size in degrees therefore depends on where the shape
            // lies, and the result is only exact along that latitude.
            if (shapeUnit == GeographyUnit.DecimalDegree)
            {
                centerPoint = baseShape.GetCenterPoint();
                distance = Conversion.ConvertMeasureUnits(distance, distanceUnit, DistanceUnit.Meter);
                // From zero up to 0.02 meters, zero included, the distance is raised to 0.02
                // meters; negative distances are kept. A request for 0.5 cm therefore buffers by 2 cm.
                if (distance >= 0 && distance < 0.02)
                {
                    distance = 0.02;
                }

                // The distance is converted back to the caller's unit because
                // GetLongitudeDifferenceFromDistance takes the distance together with that unit.
                distance = Conversion.ConvertMeasureUnits(distance, DistanceUnit.Meter, distanceUnit);
                distance = DecimalDegreesHelper.GetLongitudeDifferenceFromDistance(distance, distanceUnit, centerPoint.Y);
            }
            else
            {
                // For projected units the distance is only rescaled. For example, 1 kilometer on a
                // shape in meters becomes 1000 before buffering.
                convertedDistanceUnit = Conversion.ConvertGeographyUnitToDistanceUnit(shapeUnit);
                distance = Conversion.ConvertMeasureUnits(distance, distanceUnit, convertedDistanceUnit);
            }

            MultipolygonShape result = null;
            result = SqlTypesGeometryHelper.GetBufferedBySqlTypes(baseShape, distance, bufferCapType);

            return result;
        }

        /// <summary>
        /// Determines spatially whether the input feature is  contained with the target, returns true if it is, otherwise false.
        /// </summary>
        /// <param name="feature">The feature used to perform the comparison.</param>
        /// <param name="targetFeature">The target feature used to compare to the input feature.</param>
        /// <returns>A value (True or False) indicating whether the feature1 contains the target feature.</returns>
        public static bool Contains(Feature feature, Feature targetFeature)
        {
            Validators.CheckParameterIsNotNull(feature, "feature");
            Validators.CheckParameterIsValid(feature, "feature");
            Validators.CheckParameterIsNotNull(targetFeature, "targetFeature");
            Validators.CheckParameterIsValid(targetFeature, "targetFeature");

            return SqlTypesGeometryHelper.Contains(feature.GetShape(), targetFeature.GetShape());
        }

        /// <summary>
        /// Determines spatially whether the input shape is  contained with the target, returns true if it is, otherwise false.
        /// </summary>
        /// <param name="shape">The shape used to perform the comparison.</param>
        /// <param name="targetFeature">The target feature used to compare to the input shape.</param>
        /// <returns>A value (True or False) indicating whether the shape contains the target feature.</returns>
        public static bool Contains(BaseShape shape, Feature targetFeature)
        {
            Validators.CheckParameterIsNotNull(shape, "shape");
            Validators.CheckParameterIsValid(shape, "shape");
            Validators.CheckParameterIsNotNull(targetFeature, "targetFeature");
            Validators.CheckParameterIsValid(targetFeature, "targetFeature");
            Validators.CheckShapeIsValidForOperation(shape);

            BaseShape targetBaseShape = targetFeature.GetShape();
            return SqlTypesGeometryHelper.Contains(shape, targetBaseShape);
        }

        /// <summary>
        /// Determines spatially whether the base shape is  contained with the target, returns true if it is, otherwise false.
        /// </summary>
        /// <param name="shape">The shape used to perform the comparison.</param>
        /// <param name="targetShape">The target shape used to compare to the input shape.</param>
        /// <returns>A value (True or False) indicating whether the input shape contains the target shape.</returns>
        public static bool Contains(BaseShape shape, BaseShape targetShape)
        {
            Validators.CheckParameterIsNotNull(shape, "shape");
            Validators.CheckParameterIsNotNull(targetShape, "targetShape");
            Validators.CheckShapeIsValidForOperation(shape);
            Validators.CheckParameterIsValid(targetShape, "targetShape");

            bool contains = false;
            // SRID 0 is used for every geometry built in this class. SqlGeometry only relates
            // geometries with equal SRIDs, so both operands must share it.
            Microsoft.SqlServer.Types.SqlGeometry inputWKB = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(shape.GetWellKnownBinary())), 0);
            Microsoft.SqlServer.Types.SqlGeometry targetWKB = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(targetShape.GetWellKnownBinary())), 0);
            System.Data.SqlTypes.SqlBoolean sqlContains = inputWKB.STContains(targetWKB);

            // SqlBoolean.Value throws when the result is SqlBoolean.Null. The relationship methods
            // in this class therefore throw rather than return false when SQL cannot answer.
            contains = sqlContains.Value;
            return contains;
        }

        /// <summary>
        /// Determines spatially whether the shape is  overlap or crossing with the target feature, returns true if it is, otherwise false.
        /// </summary>
        /// <param name="feature">The feature used to perform the comparison.</param>
        /// <param name="targetFeature">The target feature used to compare to the shape.</param>
        /// <returns>A value (True or False) indicating whether the feature1 crosses the target feature.</returns>
        public static bool Crosses(Feature feature, Feature targetFeature)
        {
            Validators.CheckParameterIsNotNull(feature, "feature");
            Validators.CheckParameterIsValid(feature, "feature");
            Validators.CheckParameterIsNotNull(targetFeature, "targetFeature");
            Validators.CheckParameterIsValid(targetFeature, "targetFeature");

            BaseShape shape = feature.GetShape();
            BaseShape targetShape = targetFeature.GetShape();

            return SqlTypesGeometryHelper.Crosses(shape, targetShape);
        }

        /// <summary>
        /// Determines spatially whether the shape is overlapping or crossing with the target feature, returns true if it is, otherwise false.
        /// </summary>
        /// <param name="shape">The shape used to perform the comparison.</param>
        /// <param name="targetFeature">The target feature used to compare to the shape.</param>
        /// <returns>A value (True or False) indicating whether the input shape crosses the target feature.</returns>
        public static bool Crosses(BaseShape shape, Feature targetFeature)
        {
            Validators.CheckParameterIsNotNull(shape, "shape");
            Validators.CheckParameterIsNotNull(targetFeature, "targetFeature");
            Validators.CheckShapeIsValidForOperation(shape);
            BaseShape targetShape = targetFeature.GetShape();

            return SqlTypesGeometryHelper.Crosses(shape, targetShape);
        }

        /// <summary>
        /// Determines spatially whether the shape is  overlapping or crossing with the target shape, returns true if it is, otherwise false.
        /// </summary>
        /// <param name="shape">The shape used to perform the comparison.</param>
        /// <param name="targetShape">The target shape used to compare to the input shape.</param>
        /// <returns>A value (True or False) indicating whether the input shape crosses the target shape.</returns>
        public static bool Crosses(BaseShape shape, BaseShape targetShape)
        {
            Validators.CheckParameterIsNotNull(shape, "shape");
            Validators.CheckParameterIsValid(shape, "shape");
            Validators.CheckParameterIsNotNull(targetShape, "targetShape");
            Validators.CheckParameterIsValid(targetShape, "targetShape");

            bool crosses = false;
            Microsoft.SqlServer.Types.SqlGeometry inputWKB = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(shape.GetWellKnownBinary())), 0);
            Microsoft.SqlServer.Types.SqlGeometry targetWKB = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(targetShape.GetWellKnownBinary())), 0);
            System.Data.SqlTypes.SqlBoolean sqlCrosses = inputWKB.STCrosses(targetWKB);

            crosses = sqlCrosses.Value;
            return crosses;
        }

        /// <summary>
        /// Compare spatial relationship between two shapes, creating a new shape for intersection spatial relation of two shapes.
        /// </summary>
        /// <param name="shape">The shape(GeometryCollectionShape) to compare.</param>
        /// <param name="targetShape">The shape(BaseShape) to compare.</param>
        /// <returns>A MultipointShape that represents the part of the input shape that is overlapping or crossing the target shape.</returns>
        public static MultipointShape GetCrossing(GeometryCollectionShape shape, BaseShape targetShape)
        {
            return GetCrossingForSimpleBaseShape(shape, targetShape);
        }

        /// <summary>
        /// Compare spatial relationship between two shapes, creating a new shape for intersection spatial relation of two shapes.
        /// </summary>
        /// <remarks>
        /// Compared with other GetCrossing(), this method can return all possible intersecting shapes(LinebaseShape) in a LinebaseShape and a BaseShape.
        /// </remarks>
        /// <param name="shape">The shape(LinebaseShape) to compare.</param>
        /// <param name="targetShape">The shape(BaseShape) to compare.</param>
        /// <returns>A <see cref="MultipointShape"/>representing the part of the input shape that is overlapping or crossing the target shape.</returns>
        public static MultipointShape GetCrossing(LineBaseShape shape, BaseShape targetShape)
        {
            Validators.CheckParameterIsNotNull(shape, "shape");
            Validators.CheckShapeIsValidForOperation(shape);
            Validators.CheckParameterIsNotNull(targetShape, "targetShape");
            Validators.CheckShapeIsValidForOperation(shape);

            MultipointShape result = new MultipointShape();
            // Only LineShape and MultilineShape are handled. Any other LineBaseShape subtype
            // returns an empty multipoint.
            if (shape is LineShape)
            {
                result = GetCrossingByLineShape(shape, targetShape);
            }
            else if (shape is MultilineShape)
            {
                MultilineShape multilineShape = shape as MultilineShape;
                // Crossings are collected per line and appended in line order, so a point shared
                // by two lines appears twice.
                for (int i = 0; i < multilineShape.Lines.Count; i++)
                {
                    MultipointShape crossingPoints = GetCrossingByLineShape(multilineShape.Lines[i], targetShape);
                    for (int j = 0; j < crossingPoints.Points.Count; j++)
                    {
                        result.Points.Add(crossingPoints.Points[j]);
                    }
                }
            }

            return result;
        }

        private static MultipointShape GetCrossingByLineShape(LineBaseShape shape, BaseShape targetShape)
        {
            MultipointShape result = new MultipointShape();
            // Area targets are tested against their ring boundaries rather than their interiors. A
            // line lying fully inside a polygon therefore yields no crossing points.
            if (targetShape is AreaBaseShape)
            {
                // A multipolygon is split into its polygons, and the points for each polygon are
                // appended in polygon order.
                if (targetShape is MultipolygonShape)
                {
                    result = GetCrossingForMultipolygonShape(shape, targetShape);
                }
                else
                {
                    result = GetCrossingForAreaBaseShape(shape, targetShape);
                }
            }
            else
            {
                result = GetCrossingForSimpleBaseShape(shape, targetShape);
            }

            return result;
        }

        /// <summary>
        /// Gets the center point for the shape.
        /// </summary>
        /// <param name="shape">The shape you are finding the center of.</param>
        /// <returns>A <see cref="PointShape"/> representing the centroid of the shape.</returns>
        public static PointShape GetCenterPoint(BaseShape shape)
        {
            Validators.CheckShapeIsValidForOperation(shape);

            PointShape result = null;
            if (shape is PointShape)
            {
                // A point is returned as the same instance, not a copy.
                result = (PointShape)shape;
            }
            else if (shape is MultipointShape)
            {
                MultipointShape multiPoint = (MultipointShape)shape;
                result = GetMultipointCenterPoint(multiPoint);
            }
            else if (shape is LineShape)
            {
                LineShape line = (LineShape)shape;
                MultipointShape multiPoint = new MultipointShape();
                foreach (Vertex vertex in line.Vertices)
                {
                    multiPoint.Points.Add(new PointShape(vertex));
                }
                result = GetMultipointCenterPoint(multiPoint);
            }
            else if (shape is MultilineShape)
            {
                MultilineShape multiline = (MultilineShape)shape;
                MultipointShape multiPoint = new MultipointShape();
                foreach (LineShape line in multiline.Lines)
                {
                    multiPoint.Points.Add(line.GetCenterPoint());
                }

                // For a multiline, the center is taken from the centers of its lines through
                // MultipointShape.GetCenterPoint. It is not taken from all of its vertices.
                result = multiPoint.GetCenterPoint();
            }
            else if (shape is RectangleShape)
            {
                RectangleShape rectangle = (RectangleShape)shape;
                // A rectangle's center is the midpoint of its corners. For corners (0,10) and
                // (4,2) it is (2,6).
                result = new PointShape((rectangle.UpperLeftPoint.X + rectangle.LowerRightPoint.X) / 2, (rectangle.UpperLeftPoint.Y + rectangle.LowerRightPoint.Y) / 2);
            }
            else
            {
                // All remaining shape types use the SQL centroid. STCentroid is defined for
                // polygons, so other types reaching here depend on what SqlGeometry returns for
                // them.
                Microsoft.SqlServer.Types.SqlGeometry geometry = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(shape.GetWellKnownBinary())), 0);
                result = new PointShape(geometry.STCentroid().STAsBinary().Value);
            }

            return result;
        }

        /// <summary>
        /// Needs at least one point, since Points[0] is read first. The coordinates are summed and
        /// divided by the number of points, so every point weighs the same. For x values 0, 4 and 8:
        /// (0+4+8)/3 = 4.
        /// </summary>
        private static PointShape GetMultipointCenterPoint(MultipointShape multiPoint)
        {
            PointShape result;
            double x = multiPoint.Points[0].X;
            double y = multiPoint.Points[0].Y;
            for (int i = 1; i < multiPoint.Points.Count; i++)
            {
                x += multiPoint.Points[i].X;
                y += multiPoint.Points[i].Y;
            }
            result = new PointShape(x / multiPoint.Points.Count, y / multiPoint.Points.Count);
            return result;
        }

        /// <summary>
        /// Returns the convex hull for the shape.
        /// </summary>
        /// <remarks>
        /// Attributes are not accounted for in this method.
        /// </remarks>
        /// <param name="feature">The <see cref="Feature"/> you are finding the convex hull of.</param>
        /// <returns>A <see cref="Feature"/> representing the convex hull of the feature. The feature contains no attributes.</returns>
        public static Feature GetConvexHull(Feature feature)
        {
            Validators.CheckFeatureIsValid(feature);

            Feature result = null;

            Microsoft.SqlServer.Types.SqlGeometry geometry = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(feature.GetWellKnownBinary())), 0);
            Microsoft.SqlServer.Types.SqlGeometry sqlResult = geometry.STConvexHull();

            // The empty test compares SqlGeometry.ToString with the text in GEOM_EMPTY. Only that
            // exact form counts as empty; an empty result of another type passes through.
            if (sqlResult.ToString() != SqlTypesGeometryHelper.GEOM_EMPTY)
            {
                // The hull feature keeps the source Id and column values, so the result carries
                // attributes from the input.
                result = new Feature(sqlResult.STAsBinary().Value, feature.Id, feature.ColumnValues);
            }

            return result;
        }

        /// <summary>
        /// Returns the convex hull for the shape.
        /// </summary>
        /// <param name="shape">The <see cref="BaseShape"/> you are finding the convex hull of.</param>
        /// <returns>A <see cref="RingShape"/> representing the convex hull of the feature.</returns>
        public static RingShape GetConvexHull(BaseShape shape)
        {
            Validators.CheckShapeIsValidForOperation(shape);

            BaseShape result;
            Microsoft.SqlServer.Types.SqlGeometry inputWKB = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(shape.GetWellKnownBinary())), 0);
            Microsoft.SqlServer.Types.SqlGeometry sqlResult = inputWKB.STConvexHull();
            result = BaseShape.CreateShapeFromWellKnownData(sqlResult.STAsBinary().Value);

            // This throws unless the hull is a polygon. A single point or collinear points produce
            // a point or a line, and for them this check fails.
            Validators.CheckIfTypeIsCorrect(result, typeof(PolygonShape), "ConvexHull");
            return ((PolygonShape)result).OuterRing;
        }

        /// <summary>
        /// Creates a new feature that the parts of the input feature that do not intersect the targetFeature.
        /// </summary>
        /// <param name="feature">The feature to compare.</param>
        /// <param name="targetFeature">The feature to find a difference between.</param>
        /// <returns>A <see cref="Feature"/> representing the part of the input feature that does not overlap the target feature.</returns>
        public static Feature GetDifference(Feature feature, Feature targetFeature)
        {
            Validators.CheckParameterIsNotNull(targetFeature, "targetFeature");
            Validators.CheckParameterIsValid(targetFeature, "targetFeature");

            Feature result = null;
            Microsoft.SqlServer.Types.SqlGeometry inputWKB = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(feature.GetWellKnownBinary())), 0);
            Microsoft.SqlServer.Types.SqlGeometry targetWKB = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(targetFeature.GetWellKnownBinary())), 0);
            Microsoft.SqlServer.Types.SqlGeometry sqlResult = inputWKB.STDifference(targetWKB);

            // An empty difference returns null instead of a feature with empty geometry.
            if (sqlResult.ToString() != SqlTypesGeometryHelper.GEOM_EMPTY)
            {
                byte[] bytes = sqlResult.STAsBinary().Value;
                result = new Feature(bytes, feature.Id, feature.ColumnValues);
            }
            return result;
        }

        /// <summary>
        /// Creates a new shape that the parts of the input shape that do not intersect the targetShape.
        /// </summary>
        /// <param name="shape">The shape to compare.</param>
        /// <param name="targetShape">The shape to find a difference between.</param>
        /// <returns>A <see cref="MultipolygonShape"/> representing the part of the input shape that does not overlap the target feature.</returns>
        public static MultipolygonShape GetDifference(AreaBaseShape shape, AreaBaseShape targetShape)
        {
            Validators.CheckParameterIsNotNull(targetShape, "targetShape");
            Validators.CheckShapeIsValidForOperation(shape);
            Validators.CheckParameterIsValid(targetShape, "targetShape");

            BaseShape result;
            Microsoft.SqlServer.Types.SqlGeometry inputWKB = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(shape.GetWellKnownBinary())), 0);
            Microsoft.SqlServer.Types.SqlGeometry targetWKB = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(targetShape.GetWellKnownBinary())), 0);
            Microsoft.SqlServer.Types.SqlGeometry sqlResult = inputWKB.STDifference(targetWKB);
            result = BaseShape.CreateShapeFromWellKnownData(sqlResult.STAsBinary().Value);

            MultipolygonShape returnValue = null;
            // The result type is matched by class name. Any other outcome, including an empty
            // difference, returns null.
            if (result.GetType().Name == "PolygonShape")
            {
                returnValue = new MultipolygonShape();
                returnValue.Polygons.Add((PolygonShape)result);
            }
            else if (result.GetType().Name == "MultipolygonShape")
            {
                returnValue = (MultipolygonShape)result;
            }

            return returnValue;
        }

        /// <summary>
        /// Creates a new shape that the parts of the input shape that do not intersect the targetShape.
        /// </summary>
        /// <param name="shape">The shape to compare.</param>
        /// <param name="targetFeature">The feature to find a difference between.</param>
        /// <returns>A <see cref="MultipolygonShape"/> representing the part of the input shape that does not overlap the target feature.</returns>
        public static MultipolygonShape GetDifference(AreaBaseShape shape, Feature targetFeature)
        {
            Validators.CheckShapeIsValidForOperation(shape);
            Validators.CheckParameterIsNotNull(targetFeature, "targetFeature");

            BaseShape targetShape = targetFeature.GetShape();
            Validators.CheckShapeIsAreaBaseShape(targetShape);

            return GetDifference(shape, (AreaBaseShape)targetShape);
        }

        /// <summary>
        /// Creates a new feature that the parts of the input feature that do not intersect the targetFeature.
        /// </summary>
        /// <param name="shape">The shape to compare.</param>
        /// <param name="targetShape">The shape to find a difference between.</param>
        /// <returns>A <see cref="GeometryCollectionShape"/> representing the part of the input feature that does not overlap the target feature.</returns>
        public static GeometryCollectionShape GetDifference(GeometryCollectionShape shape, BaseShape targetShape)
        {
            Validators.CheckParameterIsNotNull(targetShape, "targetShape");
            Validators.CheckShapeIsValidForOperation(shape);
            Validators.CheckParameterIsValid(targetShape, "targetShape");

            GeometryCollectionShape result = new GeometryCollectionShape();
            BaseShape resultBaseShape = null;
            Microsoft.SqlServer.Types.SqlGeometry inputWKB = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(shape.GetWellKnownBinary())), 0);
            Microsoft.SqlServer.Types.SqlGeometry targetWKB = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(targetShape.GetWellKnownBinary())), 0);
            Microsoft.SqlServer.Types.SqlGeometry sqlResult = inputWKB.STDifference(targetWKB);
            resultBaseShape = BaseShape.CreateShapeFromWellKnownData(sqlResult.STAsBinary().Value);

            // A single-shape result is wrapped so this method always returns a
            // GeometryCollectionShape.
            if (resultBaseShape is GeometryCollectionShape)
            {
                return resultBaseShape as GeometryCollectionShape;
            }
            else
            {
                result.Shapes.Add(resultBaseShape);
                return result;
            }
        }


        /// <summary>
        /// Creates a new shape that is the result of the symmetrical difference of the input shape and the targetShape. It is the union of exclusive parts of the input shape and the targetShape.
        /// </summary>
        /// <param name="shape">The shape to compare.</param>
        /// <param name="targetShape">The shape to find a difference between.</param>
        /// <returns>A <see cref="MultipolygonShape"/> representing the union of exclusive parts of the shape and the target shape.</returns>
        public static MultipolygonShape GetSymmetricalDifference(AreaBaseShape shape, AreaBaseShape targetShape)
        {
            Validators.CheckParameterIsNotNull(targetShape, "targetShape");
            Validators.CheckShapeIsValidForOperation(shape);
            Validators.CheckParameterIsValid(targetShape, "targetShape");

            BaseShape result;
            Microsoft.SqlServer.Types.SqlGeometry inputWKB = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(shape.GetWellKnownBinary())), 0);
            Microsoft.SqlServer.Types.SqlGeometry targetWKB = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(targetShape.GetWellKnownBinary())), 0);
            Microsoft.SqlServer.Types.SqlGeometry sqlResult = inputWKB.STSymDifference(targetWKB);
            result = BaseShape.CreateShapeFromWellKnownData(sqlResult.STAsBinary().Value);

            MultipolygonShape returnValue = null;
            // The result type is matched by class name, as in GetDifference. Anything other than a
            // polygon or multipolygon returns null.
            if (result.GetType().Name == "PolygonShape")
            {
                returnValue = new MultipolygonShape();
                returnValue.Polygons.Add((PolygonShape)result);
            }
            else if (result.GetType().Name == "MultipolygonShape")
            {
                returnValue = (MultipolygonShape)result;
            }

            return returnValue;
        }

        /// <summary>
        /// Creates a new shape that is the result of the symmetrical difference of the input shape and the targetFeature.. It is the union of exclusive parts of the input shape and the targetFeature.
        /// </summary>
        /// <param name="shape">The shape to compare.</param>
        /// <param name="targetFeature">The feature to find a difference between.</param>
        /// <returns>A <see cref="MultipolygonShape"/> representing the union of exclusive parts of the shape and the target feature.</returns>
        public static MultipolygonShape GetSymmetricalDifference(AreaBaseShape shape, Feature targetFeature)
        {
            Validators.CheckShapeIsValidForOperation(shape);
            Validators.CheckParameterIsNotNull(targetFeature, "targetFeature");

            BaseShape targetShape = targetFeature.GetShape();
            Validators.CheckShapeIsAreaBaseShape(targetShape);

            return GetSymmetricalDifference(shape, (AreaBaseShape)targetShape);
        }

        /// <summary>
        /// Creates a new shape that is the result of the symmetrical difference of the input shape and the targetShape.. It is the union of exclusive parts of the input shape and the targetShape.
        /// </summary>
        /// <param name="shape">The shape to compare.</param>
        /// <param name="targetShape">The shape to find a difference between.</param>
        /// <returns>A <see cref="GeometryCollectionShape"/> representing the union of exclusive parts of the shape and the target shape.</returns>
        public static GeometryCollectionShape GetSymmetricalDifference(GeometryCollectionShape shape, BaseShape targetShape)
        {
            Validators.CheckParameterIsNotNull(targetShape, "targetShape");
            Validators.CheckShapeIsValidForOperation(shape);
            Validators.CheckParameterIsValid(targetShape, "targetShape");

            GeometryCollectionShape result = new GeometryCollectionShape();
            BaseShape resultBaseShape = null;
            Microsoft.SqlServer.Types.SqlGeometry inputWKB = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(shape.GetWellKnownBinary())), 0);
            Microsoft.SqlServer.Types.SqlGeometry targetWKB = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(targetShape.GetWellKnownBinary())), 0);
            Microsoft.SqlServer.Types.SqlGeometry sqlResult = inputWKB.STSymDifference(targetWKB);
            resultBaseShape = BaseShape.CreateShapeFromWellKnownData(sqlResult.STAsBinary().Value);

            // A single-shape result is wrapped so the return type is always a collection.
            if (resultBaseShape is GeometryCollectionShape)
            {
                return resultBaseShape as GeometryCollectionShape;
            }
            else
            {
                result.Shapes.Add(resultBaseShape);
                return result;
            }
        }

        /// <summary>
        /// Returns a feature that represents the intersection  of two shapes.
        /// </summary>
        /// <param name="feature">The feature to compare.</param>
        /// <param name="targetFeature">The feature to compare against to find the intersection.</param>
        /// <returns>A <see cref="Feature"/> representing the part of the shapes that overlap each other. If there are no overlapping shapes, returns null.</returns>
        public static Feature GetIntersection(Feature feature, Feature targetFeature)
        {
            Validators.CheckParameterIsNotNull(targetFeature, "targetFeature");
            Validators.CheckParameterIsValid(targetFeature, "targetFeature");

            Feature result = null;

            Microsoft.SqlServer.Types.SqlGeometry inputWKB = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(feature.GetWellKnownBinary())), 0);
            Microsoft.SqlServer.Types.SqlGeometry targetWKB = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(targetFeature.GetWellKnownBinary())), 0);
            Microsoft.SqlServer.Types.SqlGeometry sqlResult = inputWKB.STIntersection(targetWKB);

            // An empty intersection returns null, as the doc comment states.
            if (sqlResult.ToString() != SqlTypesGeometryHelper.GEOM_EMPTY)
            {
                byte[] bytes = inputWKB.STIntersection(targetWKB).STAsBinary().Value;
                result = new Feature(bytes, feature.Id, feature.ColumnValues);
            }

            return result;
        }

        /// <summary>
        /// Returns a feature that represents the intersection  of two shapes.
        /// </summary>
        /// <param name="shape">The shape to compare.</param>
        /// <param name="targetShape">The shape to compare against to find the intersection.</param>
        /// <returns>A <see cref="BaseShape"/> representing the part of the shapes that overlap each other. If there are no overlapping shapes, returns null.</returns>
        public static BaseShape GetIntersection(BaseShape shape, AreaBaseShape targetShape)
        {
            Validators.CheckParameterIsNotNull(shape, "shape");
            Validators.CheckParameterIsNotNull(targetShape, "targetShape");
            Validators.CheckParameterIsValid(shape, "shape");
            Validators.CheckParameterIsValid(targetShape, "targetShape");

            BaseShape result = null;

            // The branch order matters. A shape that is none of the three kinds throws
            // NotSupportedException instead of returning null.
            if (shape is AreaBaseShape)
            {
                result = GetAreaBaseShapeIntersectionBySqlTypes(shape as AreaBaseShape, targetShape);
            }
            else if (shape is LineBaseShape)
            {
                result = GetLineBaseShapeIntersectionBySqlTypes(shape as LineBaseShape, targetShape);
            }
            else if (shape is GeometryCollectionShape)
            {
                result = GetBaseShapeIntersectionBySqlTypes(shape as GeometryCollectionShape, targetShape);
            }
            else
            {
                throw new NotSupportedException(ExceptionDescription.NotSupported);
            }

            return result;

        }


        /// <summary>
        /// Gets a string describing the invalidity of the shape, if this is any; an empty string otherwise.
        /// </summary>
        /// <param name="feature">The feature to validate.</param>
        /// <returns>
        /// An empty string if the shape associated with the feature is valid. Otherwise, another string describing the type of invalidity.
        /// </returns>
        public static string GetInvalidReason(Feature feature)
        {
            string invalidReason = "";
            try
            {
                // An empty string means valid. A shape that cannot even be parsed returns the
                // exception message instead of throwing.
                Microsoft.SqlServer.Types.SqlGeometry geometry = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(feature.GetWellKnownBinary())), 0);
                invalidReason = geometry.STIsValid().Value ? "" : geometry.IsValidDetailed();
            }
            catch (Exception ex)
            {
                invalidReason = ex.Message;
            }
            return invalidReason;
        }

        /// <summary>
        /// Returns the distance between two <see cref="Feature"/>s.
        /// </summary>
        /// <param name="feature">The first <see cref="Feature"/> to use when calculating the distance.</param>
        /// <param name="targetFeature">The second <see cref="Feature"/> to use when calculating the distance.</param>
        /// <param name="shapeUnit">The base unit of your shape.</param>
        /// <param name="distanceUnit">The measurement unit for the distance.</param>
        /// <returns>A double that represents the distance between two <see cref="Feature"/>s.</returns>
        public static double GetDistanceTo(Feature feature, Feature targetFeature, GeographyUnit shapeUnit, DistanceUnit distanceUnit)
        {
            Validators.CheckParameterIsNotNull(feature, "feature");
            Validators.CheckParameterIsValid(feature, "feature");
            Validators.CheckParameterIsNotNull(targetFeature, "targetFeature");
            Validators.CheckParameterIsValid(targetFeature, "targetFeature");

            BaseShape shape = feature.GetShape();
            BaseShape targetShape = targetFeature.GetShape();

            return GetDistanceTo(shape, targetShape, shapeUnit, distanceUnit);
        }

        /// <summary>
        /// Returns the distance between a <see cref="BaseShape"/> and a <see cref="Feature"/>.
        /// </summary>
        /// <param name="shape">The <see cref="BaseShape"/> to use when calculating the distance.</param>
        /// <param name="targetFeature">The <see cref="Feature"/> to use when calculating the distance.</param>
        /// <param name="shapeUnit">The base unit of your shape.</param>
        /// <param name="distanceUnit">The measurement unit for the distance.</param>
        /// <returns>A double that represents the distance between a <see cref="BaseShape"/> and a <see cref="Feature"/>.</returns>
        public static double GetDistanceTo(BaseShape shape, Feature targetFeature, GeographyUnit shapeUnit, DistanceUnit distanceUnit)
        {
            Validators.CheckParameterIsNotNull(targetFeature, "targetFeature");
            Validators.CheckShapeIsValidForOperation(shape);

            BaseShape targetShape = targetFeature.GetShape();
            return GetDistanceTo(shape, targetShape, shapeUnit, distanceUnit);
        }

        /// <summary>
        /// Returns the distance between two <see cref="BaseShape"/>s.
        /// </summary>
        /// <param name="shape">The first <see cref="BaseShape"/> to use when calculating the distance.</param>
        /// <param name="targetShape">The second <see cref="BaseShape"/> to use when calculating the distance.</param>
        /// <param name="shapeUnit">The base unit of your shape.</param>
        /// <param name="distanceUnit">The measurement unit for the distance.</param>
        /// <returns>A double that represents the distance between two <see cref="BaseShape"/>s.</returns>
        public static double GetDistanceTo(BaseShape shape, BaseShape targetShape, GeographyUnit shapeUnit, DistanceUnit distanceUnit)
        {
            Validators.CheckGeographyUnitIsValid(shapeUnit, "shapeUnit");
            Validators.CheckDistanceUnitIsValid(distanceUnit, "distanceUnit");
            Validators.CheckParameterIsNotNull(targetShape, "targetShape");
            Validators.CheckParameterIsValid(targetShape, "targetShape");
            Validators.CheckShapeIsValidForOperation(shape);

            double result = 0;
            Microsoft.SqlServer.Types.SqlGeometry inputWKB = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(shape.GetWellKnownBinary())), 0);
            Microsoft.SqlServer.Types.SqlGeometry targetWKB = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(targetShape.GetWellKnownBinary())), 0);
            System.Data.SqlTypes.SqlDouble sqlDistance = inputWKB.STDistance(targetWKB);
            result = sqlDistance.Value;
            return result;
        }

        /// <summary>
        /// Determines spatially whether the feature is intersect with the target feature, returns true if it is, otherwise false.
        /// </summary>
        /// <param name="feature">The feature used to perform the comparison.</param>
        /// <param name="targetFeature">The target feature used to compare to the feature.</param>
        /// <returns>A value (True or False) indicating whether the feature intersects the target feature.</returns>
        public static bool Intersects(Feature feature, Feature targetFeature)
        {
            Validators.CheckParameterIsNotNull(feature, "feature");
            Validators.CheckParameterIsValid(feature, "feature");
            Validators.CheckParameterIsNotNull(targetFeature, "targetFeature");
            Validators.CheckParameterIsValid(targetFeature, "targetFeature");

            BaseShape shape = feature.GetShape();
            BaseShape targetShape = targetFeature.GetShape();

            return SqlTypesGeometryHelper.Intersects(shape, targetShape);
        }

        /// <summary>
        /// Determines spatially whether the shape is intersect with the target feature, returns true if it is, otherwise false.
        /// </summary>
        /// <param name="shape">The shape used to perform the comparison.</param>
        /// <param name="targetFeature">The target feature used to compare to the shape.</param>
        /// <returns>A value (True or False) indicating whether the shape intersects the target feature.</returns>
        public static bool Intersects(BaseShape shape, Feature targetFeature)
        {
            Validators.CheckParameterIsNotNull(targetFeature, "targetFeature");
            Validators.CheckShapeIsValidForOperation(shape);

            BaseShape targetShape = targetFeature.GetShape();
            return SqlTypesGeometryHelper.Intersects(shape, targetShape);
        }

        /// <summary>
        /// Determines spatially whether the shape is intersect with the target shape, returns true if it is, otherwise false.
        /// </summary>
        /// <param name="shape">The shape used to perform the comparison.</param>
        /// <param name="targetShape">The target shape used to compare to the input shape.</param>
        /// <returns>A value (True or False) indicating whether the shape intersects the target shape.</returns>
        public static bool Intersects(BaseShape shape, BaseShape targetShape)
        {
            Validators.CheckParameterIsNotNull(targetShape, "targetShape");
            Validators.CheckShapeIsValidForOperation(shape);
            Validators.CheckParameterIsValid(targetShape, "targetShape");

            bool intersects = false;
            Microsoft.SqlServer.Types.SqlGeometry inputWKB = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(shape.GetWellKnownBinary())), 0);
            Microsoft.SqlServer.Types.SqlGeometry targetWKB = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(targetShape.GetWellKnownBinary())), 0);
            System.Data.SqlTypes.SqlBoolean sqlIntersects = inputWKB.STIntersects(targetWKB);

            intersects = sqlIntersects.Value;
            return intersects;
        }

        /// <summary>
        /// Determines spatially whether the feature is  disjointed with the target, returns true if it is, otherwise false.
        /// </summary>
        /// <param name="feature">The feature used to perform the comparison.</param>
        /// <param name="targetFeature">The target feature used to compare to the feature.</param>
        /// <returns>A value (True or False) indicating whether the feature is disjointed with the target feature.</returns>
        public static bool IsDisjointed(Feature feature, Feature targetFeature)
        {
            Validators.CheckParameterIsNotNull(feature, "feature");
            Validators.CheckParameterIsValid(feature, "feature");
            Validators.CheckParameterIsNotNull(targetFeature, "targetFeature");
            Validators.CheckParameterIsValid(targetFeature, "targetFeature");

            BaseShape shape = feature.GetShape();
            BaseShape targetShape = targetFeature.GetShape();

            return SqlTypesGeometryHelper.IsDisjointed(shape, targetShape);
        }

        /// <summary>
        /// Determines spatially whether the shape is  disjointed with the target feature, returns true if it is, otherwise false.
        /// </summary>
        /// <param name="shape">The shape used to perform the comparison.</param>
        /// <param name="targetFeature">The target to compare to the shape.</param>
        /// <returns>A value (True or False) indicating whether the shape is disjointed with the target feature.</returns>
        public static bool IsDisjointed(BaseShape shape, Feature targetFeature)
        {
            Validators.CheckParameterIsNotNull(targetFeature, "targetFeature");
            Validators.CheckShapeIsValidForOperation(shape);

            BaseShape targetShape = targetFeature.GetShape();
            return SqlTypesGeometryHelper.IsDisjointed(shape, targetShape);
        }

        /// <summary>
        /// Determines spatially whether the shape is  disjointed with the target shape, returns true if it is, otherwise false.
        /// </summary>
        /// <param name="shape">The shape used to perform the comparison.</param>
        /// <param name="targetShape">The target shape used to compare to the input shape.</param>
        /// <returns>A value (True or False) indicating whether the shape is disjointed with the target shape.</returns>
        public static bool IsDisjointed(BaseShape shape, BaseShape targetShape)
        {
            Validators.CheckParameterIsNotNull(targetShape, "targetShape");
            Validators.CheckShapeIsValidForOperation(shape);
            Validators.CheckParameterIsValid(targetShape, "targetShape");

            bool isDisjointed = false;
            Microsoft.SqlServer.Types.SqlGeometry inputWKB = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(shape.GetWellKnownBinary())), 0);
            Microsoft.SqlServer.Types.SqlGeometry targetWKB = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(targetShape.GetWellKnownBinary())), 0);
            System.Data.SqlTypes.SqlBoolean sqlDisjoint = inputWKB.STDisjoint(targetWKB);
            isDisjointed = sqlDisjoint.Value;
            return isDisjointed;
        }

        /// <summary>
        /// Determines spatially whether the shape is  topologically equal with the target, returns true if it is, otherwise false.
        /// </summary>
        /// <param name="feature">The feature used to perform the comparison.</param>
        /// <param name="targetFeature">The target feature used to compare to the feature.</param>
        /// <returns>A value (True or False) indicating whether the feature.</returns>
        public static bool IsTopologicallyEqual(Feature feature, Feature targetFeature)
        {
            Validators.CheckParameterIsNotNull(feature, "feature");
            Validators.CheckParameterIsValid(feature, "feature");
            Validators.CheckParameterIsNotNull(targetFeature, "targetFeature");
            Validators.CheckParameterIsValid(targetFeature, "targetFeature");

            BaseShape shape = feature.GetShape();
            BaseShape targetShape = targetFeature.GetShape();

            return SqlTypesGeometryHelper.IsTopologicallyEqual(shape, targetShape);
        }

        /// <summary>
        /// Determines spatially whether the shape is  topologically equal with the target, returns true if it is, otherwise false.
        /// </summary>
        /// <param name="shape">The shape used to perform the comparison.</param>
        /// <param name="targetFeature">The target feature used to compare to the shape.</param>
        /// <returns>A value (True or False) indicating whether the shape.</returns>
        public static bool IsTopologicallyEqual(BaseShape shape, Feature targetFeature)
        {
            Validators.CheckParameterIsNotNull(targetFeature, "targetFeature");
            Validators.CheckShapeIsValidForOperation(shape);

            BaseShape targetShape = targetFeature.GetShape();
            return SqlTypesGeometryHelper.IsTopologicallyEqual(shape, targetShape);
        }

        /// <summary>
        /// Determines spatially whether the shape is  topologically equal with the target, returns true if it is, otherwise false.
        /// </summary>
        /// <param name="shape">The shape used to perform the comparison.</param>
        /// <param name="targetShape">The target shape used to compare to the input shape.</param>
        /// <returns>A value (True or False) indicating whether the shape.</returns>
        public static bool IsTopologicallyEqual(BaseShape shape, BaseShape targetShape)
        {
            Validators.CheckParameterIsNotNull(shape, "shape");
            Validators.CheckParameterIsNotNull(targetShape, "targetShape");
            Validators.CheckShapeIsValidForOperation(shape);
            Validators.CheckParameterIsValid(targetShape, "targetShape");

            bool isTopologicallyEqual = false;
            Microsoft.SqlServer.Types.SqlGeometry inputWKB = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(shape.GetWellKnownBinary())), 0);
            Microsoft.SqlServer.Types.SqlGeometry targetWKB = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(targetShape.GetWellKnownBinary())), 0);
            System.Data.SqlTypes.SqlBoolean sqlEquals = inputWKB.STEquals(targetWKB);
            isTopologicallyEqual = sqlEquals.Value;
            return isTopologicallyEqual;
        }

        /// <summary>
        /// Determines whether the input shape is a valid feature or not.
        /// </summary>
        /// <param name="feature">The feature to validate.</param>
        /// <returns>true if the shape associated with the feature is valid; otherwise false.</returns>
        public static bool IsValid(Feature feature)
        {
            return IsValid(feature.GetShape());
        }

        /// <summary>
        /// Determines whether the input shape is a valid feature or not.
        /// </summary>
        /// <param name="baseShape">The shape to validate.</param>
        /// <returns>true if the shape associated with the feature is valid; otherwise false.</returns>
        public static bool IsValid(BaseShape baseShape)
        {
            bool isValid = false;
            // Null well-known binary counts as invalid. Any parse or validity exception also
            // yields false instead of propagating.
            byte[] wkb = baseShape.GetWellKnownBinary();
            if (wkb != null)
            {
                try
                {
                    Microsoft.SqlServer.Types.SqlGeometry sqlGeometry = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(wkb)), 0);

                    System.Data.SqlTypes.SqlBoolean sqlIsValid = sqlGeometry.STIsValid();

                    isValid = sqlIsValid.Value;
                }
                catch
                {
                    isValid = false;
                }
            }
            return isValid;

        }

        /// <summary>
        /// Determines spatially whether the feature is withinning with the target, returns true if it is, otherwise false.
        /// </summary>
        /// <param name="feature">The feature used to perform the comparison.</param>
        /// <param name="targetFeature">The target feature used to compare to the shape.</param>
        /// <returns>A value (True or False) indicating whether the feature is within the target feature.</returns>
        public static bool IsWithin(Feature feature, Feature targetFeature)
        {
            Validators.CheckParameterIsNotNull(feature, "feature");
            Validators.CheckParameterIsValid(feature, "feature");
            Validators.CheckParameterIsNotNull(targetFeature, "targetFeature");
            Validators.CheckParameterIsValid(targetFeature, "targetFeature");

            BaseShape shape = feature.GetShape();
            BaseShape targetShape = targetFeature.GetShape();

            return SqlTypesGeometryHelper.IsWithin(shape, targetShape);
        }

        /// <summary>
        /// Determines spatially whether the shape is  within with the target feature, returns true if it is, otherwise false.
        /// </summary>
        /// <param name="shape">The shape used to perform the comparison.</param>
        /// <param name="targetFeature">The target feature used to compare to the shape.</param>
        /// <returns>A value (True or False) indicating whether the feature is within the target feature.</returns>
        public static bool IsWithin(BaseShape shape, Feature targetFeature)
        {
            Validators.CheckParameterIsNotNull(targetFeature, "targetFeature");
            Validators.CheckShapeIsValidForOperation(shape);

            BaseShape targetShape = targetFeature.GetShape();
            return SqlTypesGeometryHelper.IsWithin(shape, targetShape);
        }

        /// <summary>
        /// Determines spatially whether the shape is within with the target shape, returns true if it is, otherwise false.
        /// </summary>
        /// <param name="shape">The shape used to perform the comparison.</param>
        /// <param name="targetShape">The target shape used to compare to the input shape.</param>
        /// <returns>A value (True or False) indicating whether the shape is within the target shape.</returns>
        public static bool IsWithin(BaseShape shape, BaseShape targetShape)
        {
            Validators.CheckParameterIsNotNull(targetShape, "targetShape");
            Validators.CheckShapeIsValidForOperation(shape);
            Validators.CheckParameterIsValid(targetShape, "targetShape");

            bool isWithin = false;
            Microsoft.SqlServer.Types.SqlGeometry inputWKB = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(shape.GetWellKnownBinary())), 0);
            Microsoft.SqlServer.Types.SqlGeometry targetWKB = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(targetShape.GetWellKnownBinary())), 0);
            System.Data.SqlTypes.SqlBoolean sqlWithin = inputWKB.STWithin(targetWKB);

            isWithin = sqlWithin.Value;
            return isWithin;
        }


        /// <summary>
        /// Returns a valid shape object with the same type as the shape provided.
        /// </summary>
        /// <remarks>
        /// The validity of the passed-in feature is determined by the method <see cref="SqlTypesGeometryHelper.IsValid(BaseShape)"/>. If the feature is valid, it will be returned without any change. If it is invalid(in Sql Server, for example, self-crossing "8" is invalid but in some Gis software, it's valid), in most cases this method can fix it.
        /// The original source of <see cref="BaseShape"/> will not be modified by this method. Instead, a revised feature will be returned by this method.
        /// This method is based on microsoft.sqltypes sql server 2008 and required it's dlls. Please call <see cref="SqlTypesGeometryHelper.IsSqlTypesGeometryTypeAvailable"/> to see if these are available to execute or not.
        /// </remarks>
        /// <exception cref="System.InvalidOperationException">When sql types dlls are not available to call.</exception>
        /// <param name="baseShape">The shape to validate and fix.</param>
        /// <returns>Returns a valid shape object with the same type as the shape provided.</returns>
        public static BaseShape MakeValid(BaseShape baseShape)
        {
            // The assembly check runs on every call. It searches the disk and loads the file each
            // time before any SQL type is touched.
            if (IsSqlTypesGeometryTypeAvailable())
            {
                // MakeValid can change the geometry type. For example, a self-crossing ring may
                // come back as a multipolygon, so the result type can differ from the input type.
                byte[] result = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(baseShape.GetWellKnownBinary())), 0).MakeValid().STAsBinary().Value;
                return BaseShape.CreateShapeFromWellKnownData(result);
            }
            else
            {
                throw new InvalidOperationException(ExceptionDescription.SqlTypesRequired);
            }
        }

        /// <summary>
        /// Returns a valid shape object with the same type as the shape provided.
        /// </summary>
        /// <remarks>
        /// The validity of the passed-in feature is determined by the method <see cref="SqlTypesGeometryHelper.IsValid(Feature)"/>. If the feature is valid, it will be returned without any change. If it is invalid(in Sql Server, for example, self-crossing "8" is invalid but in some Gis software, it's valid), in most cases this method can fix it.
        /// The original source of <see cref="Feature"/> will not be modified by this method. Instead, a revised feature will be returned by this method.
        /// This method is based on microsoft.sqltypes sql server 2008 and required it's dlls. Please call <see cref="SqlTypesGeometryHelper.IsSqlTypesGeometryTypeAvailable"/> to see if these are available to execute or not.
        /// </remarks>
        /// <exception cref="System.InvalidOperationException">When sql types dlls are not available to call.</exception>
        /// <param name="feature">The feature to validate and fix.</param>
        /// <returns>Returns a valid feature object with the same type as the shape provided. Feature parameters are preserved.</returns>
        public static Feature MakeValid(Feature feature)
        {
            if (IsSqlTypesGeometryTypeAvailable())
            {
                BaseShape resultBaseShape = MakeValid(feature.GetShape());
                // Id, column values and Tag are carried over to the repaired feature.
                return new Feature(resultBaseShape.GetWellKnownBinary(), feature.Id, feature.ColumnValues) { Tag = feature.Tag };
            }
            else
            {
                throw new InvalidOperationException(ExceptionDescription.SqlTypesRequired);
            }
        }

        /// <summary>
        /// determines spatially whether the feature is overlapping with the target feature, returns true if it is, otherwise false.
        /// </summary>
        /// <param name="feature">The feature used to perform the comparison.</param>
        /// <param name="targetFeature">The target feature used to compare to the feature.</param>
        /// <returns>A value (True or False) indicating whether the feature overlaps the target shape.</returns>
        public static bool Overlaps(Feature feature, Feature targetFeature)
        {
            Validators.CheckParameterIsNotNull(feature, "feature");
            Validators.CheckParameterIsValid(feature, "feature");
            Validators.CheckParameterIsNotNull(targetFeature, "targetFeature");
            Validators.CheckParameterIsValid(targetFeature, "targetFeature");

            BaseShape shape = feature.GetShape();
            BaseShape targetShape = targetFeature.GetShape();

            return SqlTypesGeometryHelper.Overlaps(shape, targetShape);
        }

        /// <summary>
        /// Determines spatially whether the shape is  overlapping with the target feature, returns true if it is, otherwise false.
        /// </summary>
        /// <param name="shape">The shape used to perform the comparison.</param>
        /// <param name="targetFeature">The target feature used to compare to the shape.</param>
        /// <returns>A value (True or False) indicating whether the feature1 overlaps the target feature.</returns>
        public static bool Overlaps(BaseShape shape, Feature targetFeature)
        {
            Validators.CheckParameterIsNotNull(targetFeature, "targetFeature");
            Validators.CheckShapeIsValidForOperation(shape);

            BaseShape targetShape = targetFeature.GetShape();
            return SqlTypesGeometryHelper.Overlaps(shape, targetShape);
        }

        /// <summary>
        /// Determines spatially whether the shape is  overlapping with the target shape, returns true if it is, otherwise false.
        /// </summary>
        /// <param name="shape">The shape used to perform the comparison.</param>
        /// <param name="targetShape">The target shape used to compare to the input shape.</param>
        /// <returns>A value (True or False) indicating whether the shape overlaps the target shape.</returns>
        public static bool Overlaps(BaseShape shape, BaseShape targetShape)
        {
            Validators.CheckParameterIsNotNull(shape, "shape");
            Validators.CheckParameterIsNotNull(targetShape, "targetShape");
            Validators.CheckShapeIsValidForOperation(shape);
            Validators.CheckParameterIsValid(targetShape, "targetShape");

            bool overlaps = false;
            Microsoft.SqlServer.Types.SqlGeometry inputWKB = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(shape.GetWellKnownBinary())), 0);
            Microsoft.SqlServer.Types.SqlGeometry targetWKB = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(targetShape.GetWellKnownBinary())), 0);
            System.Data.SqlTypes.SqlBoolean sqlOverlaps = inputWKB.STOverlaps(targetWKB);

            overlaps = sqlOverlaps.Value;
            return overlaps;
        }

        /// <summary>
        /// Determines spatially whether the Feature is borderTouching with the target, returns true if it is, otherwise false.
        /// </summary>
        /// <param name="feature">The feature used to perform the comparison.</param>
        /// <param name="targetFeature">The target feature used to compare to the Feature.</param>
        /// <returns>A value (True or False) indicating whether the Feature borderTouches the target Feature.</returns>
        public static bool Touches(Feature feature, Feature targetFeature)
        {
            Validators.CheckParameterIsNotNull(feature, "feature");
            Validators.CheckParameterIsValid(feature, "feature");
            Validators.CheckParameterIsNotNull(targetFeature, "targetFeature");
            Validators.CheckParameterIsValid(targetFeature, "targetFeature");

            BaseShape shape = feature.GetShape();
            BaseShape targetShape = targetFeature.GetShape();

            return SqlTypesGeometryHelper.Touches(shape, targetShape);
        }

        /// <summary>
        /// Determines spatially whether the BaseShape is borderTouching with the target, returns true if it is, otherwise false.
        /// </summary>
        /// <param name="shape">The shape used to perform the comparison.</param>
        /// <param name="targetFeature">The target feature used to compare to the BaseShape.</param>
        /// <returns>A value (True or False) indicating whether the shape borderTouches the target feature.</returns>
        public static bool Touches(BaseShape shape, Feature targetFeature)
        {
            Validators.CheckParameterIsNotNull(targetFeature, "targetFeature");
            Validators.CheckShapeIsValidForOperation(shape);

            BaseShape targetShape = targetFeature.GetShape();
            return SqlTypesGeometryHelper.Touches(shape, targetShape);
        }

        /// <summary>
        /// Determines spatially whether the BaseShape is borderTouching with the target, returns true if it is, otherwise false.
        /// </summary>
        /// <param name="shape">The shape used to perform the comparison.</param>
        /// <param name="targetShape">The target shape used to compare to the input shape.</param>
        /// <returns>A value (True or False) indicating whether the shape borderTouches the target shape.</returns>
        public static bool Touches(BaseShape shape, BaseShape targetShape)
        {
            Validators.CheckParameterIsNotNull(targetShape, "targetShape");
            Validators.CheckShapeIsValidForOperation(shape);
            Validators.CheckParameterIsValid(targetShape, "targetShape");

            bool touches = false;
            Microsoft.SqlServer.Types.SqlGeometry inputWKB = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(shape.GetWellKnownBinary())), 0);
            Microsoft.SqlServer.Types.SqlGeometry targetWKB = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(targetShape.GetWellKnownBinary())), 0);
            System.Data.SqlTypes.SqlBoolean sqlTouches = inputWKB.STTouches(targetWKB);

            touches = sqlTouches.Value;
            return touches;
        }

        /// <summary>
        /// Creates a union of the collection of features passed in.
        /// </summary>
        /// <param name="targetFeatures">The collection of features to union together.</param>
        /// <returns>A <see cref="Feature"/> representing the the union of the collection of features.</returns>
        public static Feature Union(IEnumerable<Feature> targetFeatures)
        {
            Validators.CheckParameterIsNotNull(targetFeatures, "targetFeatures");

            // The sequence is walked once to count it and again inside GetUnionBySqlTypes, so it
            // must yield the same features both times.
            int count = 0;
            foreach (Feature feature in targetFeatures)
            {
                count++;
            }

            byte[] unionedBytes = GetUnionBySqlTypes(targetFeatures, count);
            // The union feature is built from geometry alone; it carries no Id and no column
            // values.
            Feature result = new Feature(unionedBytes);
            return result;
        }

        /// <summary>
        /// Creates a union of this feature and the passed in targetFeature.
        /// </summary>
        /// <param name="feature">The feature to union with the target.</param>
        /// <param name="targetFeature">The feature to union to the input features.</param>
        /// <returns>A <see cref="Feature"/> representing the union of the shapes on both features.</returns>
        public static Feature Union(Feature feature, Feature targetFeature)
        {
            Validators.CheckParameterIsNotNull(feature, "shape");
            Validators.CheckParameterIsNotNull(targetFeature, "targetFeature");

            Feature resultFeature = Union(new Feature[] { feature, targetFeature });
            // Only the first feature's column values are copied. Column values of the target
            // feature are not carried over.
            foreach (KeyValuePair<string, string> kvp in feature.ColumnValues)
            {
                resultFeature.ColumnValues.Add(kvp.Key, kvp.Value);
            }
            return resultFeature;
        }

        /// <summary>
        /// Creates a union of this shape and the passed in targetShape.
        /// </summary>
        /// <param name="shape">The shape to union with the target.</param>
        /// <param name="targetShape">The shape to union to the input shape.</param>
        /// <returns>A <see cref="BaseShape"/> representing the union of the input shapes.</returns>
        public static BaseShape Union(GeometryCollectionShape shape, BaseShape targetShape)
        {
            return GetUnionBySqlTypes(new BaseShape[] { shape, targetShape }, 2);
        }

        /// <summary>
        /// Creates a union of this shape and the passed in targetFeature.
        /// </summary>
        /// <param name="shape">The shape to union with the target.</param>
        /// <param name="targetFeature">The feature to union to the input shape.</param>
        /// <returns>A <see cref="MultipolygonShape"/> representing the union of the input shape and the targetFeature.</returns>
        public static MultipolygonShape Union(AreaBaseShape shape, Feature targetFeature)
        {
            Validators.CheckParameterIsNotNull(targetFeature, "targetFeature");
            Validators.CheckShapeIsValidForOperation(shape);

            BaseShape targetShape = targetFeature.GetShape();
            Validators.CheckShapeIsAreaBaseShape(targetShape);

            return Union(new AreaBaseShape[] { shape, (AreaBaseShape)targetShape });
        }

        /// <summary>
        /// Creates a union of this shape and the passed in targetFeature.
        /// </summary>
        /// <param name="shape">The shape to union with the target.</param>
        /// <param name="targetShape">The shape to union to the input shape.</param>
        /// <returns>A <see cref="MultipolygonShape"/> representing the union of the input shape and the targetShape.</returns>
        public static MultipolygonShape Union(AreaBaseShape shape, AreaBaseShape targetShape)
        {
            Validators.CheckParameterIsNotNull(targetShape, "targetShape");
            Validators.CheckShapeIsValidForOperation(shape);
            Validators.CheckParameterIsValid(targetShape, "targetShape");

            return Union(new AreaBaseShape[] { shape, targetShape });
        }

        /// <summary>
        /// Creates a union of the collection of area shapes passed in.
        /// </summary>
        /// <param name="areaShapes">The collection of area shapes to union together.</param>
        /// <returns>A <see cref="MultipolygonShape"/> representing the the union of the collection of area shapes.</returns>
        public static MultipolygonShape Union(IEnumerable<AreaBaseShape> areaShapes)
        {
            Validators.CheckParameterIsNotNull(areaShapes, "areaShapes");

            return Union((IEnumerable<BaseShape>)areaShapes, true);
        }

        /// <summary>
        /// Creates a union of this line and the passed in targetLine.
        /// </summary>
        /// <remarks>
        /// This method will combine two shapes that intersect or share a common border. If two features do not share a border or intersect, the return value will be a shape with the parts in the specified order.If two features are the same, the return value will be the same as the original shape.
        /// </remarks>
        /// <param name="shape">The line shape to union with the target.</param>
        /// <param name="targetShape">The line shape to union to the input line.</param>
        /// <returns>A <see cref="MultilineShape"/> representing the the union of the input lines.</returns>
        public static MultilineShape Union(LineBaseShape shape, LineBaseShape targetShape)
        {
            return UnionCoreForBaseShape(new LineBaseShape[] { shape, targetShape });
        }

        /// <summary>
        /// Creates a union of this line and the passed in targetFeature.
        /// </summary>
        /// <remarks>
        /// This method will combine two shapes that intersect or share a common border. If two features do not share a border or intersect, the return value will be a shape with the parts in the specified order.If two features are the same, the return value will be the same as the original shape.
        /// </remarks>
        /// <param name="shape">The line shape to union with the target.</param>
        /// <param name="targetFeature">The feature to union to the input shape.</param>
        /// <returns>A <see cref="MultilineShape"/> representing the union of the input line and the targetFeature.</returns>
        public static MultilineShape Union(LineBaseShape shape, Feature targetFeature)
        {
            Validators.CheckParameterIsNotNull(targetFeature, "targetFeature");

            BaseShape targetShape = targetFeature.GetShape();
            Validators.CheckShapeIsLineBaseShape(targetShape);

            return Union(shape, (LineBaseShape)targetShape);
        }

        /// <summary>
        /// Creates a union of the collection of lines passed in.
        /// </summary>
        /// <remarks>
        /// This method will combine two shapes that intersect or share a common border. If two features do not share a border or intersect, the return value will be a shape with the parts in the specified order.If two features are the same, the return value will be the same as the original shape.
        /// </remarks>
        /// <param name="lineBaseShapes">The collection of lines to union together.</param>
        /// <returns>A <see cref="MultilineShape"/> representing the the union of the collection of line shapes.</returns>
        public static MultilineShape Union(IEnumerable<LineBaseShape> lineBaseShapes)
        {
            Validators.CheckParameterIsNotNull(lineBaseShapes, "lineBaseShapes");

            List<LineBaseShape> list = new List<LineBaseShape>(lineBaseShapes);

            MultilineShape resultShape = null;
            // At least one line is required, because list[0] is read unconditionally.
            LineBaseShape firstBaseShape = (LineBaseShape)list[0];

            // Lines are merged pairwise, with the running result as the left operand. For three
            // lines this gives (a ∪ b) ∪ c.
            for (int i = 1; i < list.Count; i++)
            {
                if (resultShape == null)
                {
                    resultShape = UnionCoreForBaseShape(new LineBaseShape[] { firstBaseShape, list[i] });
                }
                else
                {
                    resultShape = UnionCoreForBaseShape(new LineBaseShape[] { resultShape, list[i] });
                }
            }

            // With a single input no union runs, and the line is only wrapped. A LineShape becomes
            // a one-line MultilineShape, and a MultilineShape is returned as the same instance.
            if (resultShape == null)
            {
                if (firstBaseShape is MultilineShape)
                {
                    resultShape = firstBaseShape as MultilineShape;
                }
                else
                {
                    LineShape resultLineShape = firstBaseShape as LineShape;
                    resultShape = new MultilineShape(new LineShape[] { resultLineShape });
                }
            }

            return resultShape;
        }

        /// <summary>
        /// Validates the shape to determine whether it is well formed.
        /// </summary>
        /// <remarks>
        /// This method tests if <see cref="BaseShape"/> is valid based on the <paramref name="validationMode"/> and returns the result.
        /// </remarks>
        /// <param name="shape">The shape to validate.</param>
        /// <param name="validationMode">The <see cref="ShapeValidationMode"/> you wish to use while validating. Cannot be null.</param>
        /// <returns>Returns a ShapeValidation object with information about the validation of the specified object. The <see cref="ShapeValidationResult.IsValid"/> property is true if the specified shape is valid.
        /// </returns>
        public static ShapeValidationResult Validate(BaseShape shape, ShapeValidationMode validationMode)
        {
            Validators.CheckShapeValidationModeIsValid(validationMode, "validationMode");

            ShapeValidationResult result = new ShapeValidationResult(true, String.Empty);
            // The shape is round-tripped through WKT. A text the parser rejects with
            // ArgumentException is reported as invalid, and other exceptions propagate.
            string wkt = shape.GetWellKnownText(RingOrder.Unknown);
            BaseShape baseShape = null;
            try
            {
                baseShape = BaseShape.CreateShapeFromWellKnownData(wkt);
            }
            catch (ArgumentException)
            {
                return new ShapeValidationResult(false, ExceptionDescription.WkbIsInvalid);
            }

            switch (baseShape.GetWellKnownType())
            {
                // Points and multipoints are accepted as soon as they parse.
                case WellKnownType.Point:
                    break;
                case WellKnownType.Line:
                    LineShape lineShape = (LineShape)baseShape;
                    // A line needs at least two vertices.
                    if (lineShape.Vertices.Count < 2)
                    {
                        result = new ShapeValidationResult(false, ExceptionDescription.ShapeIsInvalidForOperation);
                    }
                    break;
                case WellKnownType.Polygon:
                    PolygonShape polygonShape = (PolygonShape)baseShape;
                    result = polygonShape.OuterRing.Validate(validationMode);
                    if (!result.IsValid)
                    {
                        break;
                    }
                    // A break inside this loop leaves only the ring loop. The first invalid inner
                    // ring's result is kept because the loop stops there.
                    foreach (RingShape ringShape in polygonShape.InnerRings)
                    {
                        result = ringShape.Validate(validationMode);
                        if (!result.IsValid)
                        {
                            break;
                        }
                    }
                    break;
                case WellKnownType.Multipoint:
                    break;
                case WellKnownType.Multiline:
                    MultilineShape multilineShape = (MultilineShape)baseShape;
                    // A multiline without lines is invalid. Otherwise the first invalid line's
                    // result is returned.
                    if (multilineShape.Lines.Count == 0)
                    {
                        result = new ShapeValidationResult(false, ExceptionDescription.ShapeIsInvalidForOperation);
                    }
                    else
                    {
                        foreach (LineShape lineShapeItem in multilineShape.Lines)
                        {
                            result = lineShapeItem.Validate(validationMode);
                            if (!result.IsValid)
                            {
                                break;
                            }
                        }
                    }
                    break;
                case WellKnownType.Multipolygon:
                    MultipolygonShape multipolygonShape = (MultipolygonShape)baseShape;
                    // An empty multipolygon is marked invalid here. The loop below then has
                    // nothing to overwrite, so that result stands.
                    if (multipolygonShape.Polygons.Count == 0)
                    {
                        result = new ShapeValidationResult(false, ExceptionDescription.ShapeIsInvalidForOperation);
                    }
                    foreach (PolygonShape polygonShapeItem in multipolygonShape.Polygons)
                    {
                        result = polygonShapeItem.Validate(validationMode);
                        if (!result.IsValid)
                        {
                            break;
                        }
                    }
                    break;
            }

            return result;

        }

        private static byte[] GetBufferedBySqlTypes(Feature feature, double distance, BufferCapType bufferCapType)
        {
            Microsoft.SqlServer.Types.SqlGeometry inputWKB = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(feature.GetWellKnownBinary())), 0);
            Microsoft.SqlServer.Types.SqlGeometry sqlResult;
            if (bufferCapType == BufferCapType.Round)
            {
                // This overload takes a Feature and returns raw bytes. It uses BufferWithTolerance
                // for every round cap, without the positive-distance guard of the BaseShape
                // overload.
                sqlResult = inputWKB.BufferWithTolerance(distance, distance / 100, false);
            }
            else
            {
                sqlResult = inputWKB.STBuffer(distance);
            }

            return sqlResult.STAsBinary().Value;
        }

        private static MultipolygonShape GetBufferedBySqlTypes(BaseShape baseShape, double distance, BufferCapType bufferCapType)
        {
            Microsoft.SqlServer.Types.SqlGeometry inputWKB = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(baseShape.GetWellKnownBinary())), 0);
            Microsoft.SqlServer.Types.SqlGeometry sqlResult;
            // A round cap with a positive distance goes through BufferWithTolerance with a
            // tolerance of one hundredth of the distance; a distance of 50 gives 0.5. Any other
            // cap, or a zero or negative distance, falls back to plain STBuffer.
            if (bufferCapType == BufferCapType.Round && distance > 0)
            {
                sqlResult = inputWKB.BufferWithTolerance(distance, distance / 100, false);
            }
            else
            {
                sqlResult = inputWKB.STBuffer(distance);
            }

            byte[] resultBytes = sqlResult.STAsBinary().Value;

            MultipolygonShape multipolygon = null;
            // Only Polygon and MultiPolygon results are mapped. Any other result type, such as an
            // empty collection from a negative buffer that removes the whole shape, leaves the
            // method returning null.
            switch (sqlResult.STGeometryType().Value)
            {
                case "Polygon":
                    multipolygon = new MultipolygonShape();
                    multipolygon.Polygons.Add(new PolygonShape(resultBytes));
                    break;
                case "MultiPolygon":
                    multipolygon = new MultipolygonShape(resultBytes);
                    break;
            }

            if (multipolygon != null)
            {
                // The buffered shape keeps the Id of the source shape so callers can match it
                // back.
                multipolygon.Id = baseShape.Id;
            }

            return multipolygon;
        }

        private static MultipolygonShape GetAreaBaseShapeIntersectionBySqlTypes(AreaBaseShape shape, AreaBaseShape targetShape)
        {
            Microsoft.SqlServer.Types.SqlGeometry inputWKB = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(shape.GetWellKnownBinary())), 0);
            Microsoft.SqlServer.Types.SqlGeometry targetWKB = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(targetShape.GetWellKnownBinary())), 0);

            Microsoft.SqlServer.Types.SqlGeometry sqlResult = inputWKB.STIntersection(targetWKB);

            MultipolygonShape result = null;
            // An intersection can mix dimensions. Only polygon parts are kept; points and lines
            // where the shapes just touch are dropped.
            if (sqlResult.InstanceOf("GEOMETRYCOLLECTION"))
            {
                System.Data.SqlTypes.SqlInt32 geometriesCount = sqlResult.STNumGeometries();
                int count = geometriesCount.Value;
                // The multipolygon is created only when the collection has members. The loop below
                // runs only then, so result is never null inside it.
                if (count != 0)
                {
                    result = new MultipolygonShape();
                }

                for (int i = 1; i <= count; i++)
                {
                    Microsoft.SqlServer.Types.SqlGeometry nestedShape = sqlResult.STGeometryN(i);
                    // STGeometryN is 1-based, so the loop runs from 1 to count inclusive.
                    if (nestedShape.InstanceOf("POLYGON"))
                    {
                        result.Polygons.Add(new PolygonShape(nestedShape.STAsBinary().Value));
                    }
                    else if (nestedShape.InstanceOf("MULTIPOLYGON"))
                    {
                        MultipolygonShape nestedMultipolygonShape = new MultipolygonShape(nestedShape.STAsBinary().Value);
                        foreach (PolygonShape polygonShape in nestedMultipolygonShape.Polygons)
                        {
                            result.Polygons.Add(polygonShape);
                        }
                    }
                }
            }
            else
            {
                // Any non-area result, such as a shared edge or an empty result, returns null from
                // this method.
                if (sqlResult.InstanceOf("POLYGON"))
                {
                    result = new MultipolygonShape();
                    result.Polygons.Add(new PolygonShape(sqlResult.STAsBinary().Value));
                }
                else if (sqlResult.InstanceOf("MULTIPOLYGON"))
                {
                    result = new MultipolygonShape(sqlResult.STAsBinary().Value);
                }
            }

            return result;
        }

        private static MultilineShape GetLineBaseShapeIntersectionBySqlTypes(LineBaseShape shape, AreaBaseShape targetShape)
        {
            string wktResult = null;

            Microsoft.SqlServer.Types.SqlGeometry inputWKB = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(shape.GetWellKnownBinary())), 0);
            Microsoft.SqlServer.Types.SqlGeometry targetWKB = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(targetShape.GetWellKnownBinary())), 0);
            Microsoft.SqlServer.Types.SqlGeometry sqlResult = inputWKB.STIntersection(targetWKB);

            // An empty intersection yields an empty MultilineShape rather than null.
            if (sqlResult.ToString() != SqlTypesGeometryHelper.GEOM_EMPTY)
            {
                wktResult = sqlResult.STAsText().ToSqlString().ToString();
            }

            MultilineShape resultShape = new MultilineShape();
            if (wktResult != null)
            {
                BaseShape baseResult = BaseShape.CreateShapeFromWellKnownData(wktResult);
                WellKnownType type = baseResult.GetWellKnownType();
                // Point parts of the intersection, where the line only touches the area, give an
                // empty multiline.
                if (type == WellKnownType.Multiline)
                {
                    resultShape = (MultilineShape)baseResult;
                }
                else if (type == WellKnownType.Line)
                {
                    LineShape ls = (LineShape)baseResult;
                    resultShape.Lines.Add(ls);
                }
            }
            return resultShape;
        }

        private static BaseShape GetBaseShapeIntersectionBySqlTypes(GeometryCollectionShape shape, BaseShape targetShape)
        {
            string wktResult = null;
            Microsoft.SqlServer.Types.SqlGeometry inputWKB = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(shape.GetWellKnownBinary())), 0);
            Microsoft.SqlServer.Types.SqlGeometry targetWKB = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(targetShape.GetWellKnownBinary())), 0);

            Microsoft.SqlServer.Types.SqlGeometry sqlResult = inputWKB.STIntersection(targetWKB);

            if (sqlResult.ToString() != SqlTypesGeometryHelper.GEOM_EMPTY)
            {
                wktResult = sqlResult.STAsText().ToSqlString().ToString();
            }

            BaseShape result = null;
            // For collections, an empty intersection returns null.
            if (wktResult != null)
            {
                result = BaseShape.CreateShapeFromWellKnownData(wktResult);
            }
            return result;
        }

        internal static bool IsSqlTypesGeometryTypeAvailable()
        {
            bool result = true;
            string assemblyName = "Microsoft.SqlServer.Types.dll";
            string[] allPossibleFolders = UnmanagedAssembliesHelper.GetAllPossibleFolders();
            string assemblyPath = String.Empty;

            // The first folder that contains the file wins, in the order GetAllPossibleFolders
            // returns.
            foreach (string assemblyPathItem in allPossibleFolders)
            {
                if (File.Exists(Path.Combine(assemblyPathItem, assemblyName)))
                {
                    assemblyPath = Path.Combine(assemblyPathItem, assemblyName);
                    break;
                }
            }

            Assembly myAssembly = null;
            if (!String.IsNullOrWhiteSpace(assemblyPath))
            {
                // Assembly.LoadFrom throws rather than returning null when the file exists but
                // cannot be loaded, so a damaged file surfaces as an exception here.
                myAssembly = Assembly.LoadFrom(assemblyPath);
            }

            if (myAssembly == null) result = false;
            return result;
        }

        private static MultipolygonShape Union(IEnumerable<BaseShape> areaShapes, bool isPrivate)
        {
            List<BaseShape> areaList = new List<BaseShape>(areaShapes);

            int count = areaList.Count;
            Collection<BaseShape> unionShapes = new Collection<BaseShape>();

            int index = 0;
            // Shapes are unioned in batches of at most 50. For example, 120 shapes give batches of
            // 50, 50 and 20, taken at offsets 0, 50 and 100 through index * UnionLimit.
            const int UnionLimit = 50;
            while (count > 0)
            {
                int countPerUnion = UnionLimit;
                // count holds the shapes still to take, and countPerUnion is the size of this
                // batch. The last batch takes whatever is left.
                if (count > countPerUnion)
                {
                    count -= countPerUnion;
                }
                else
                {
                    countPerUnion = count;
                    count = 0;
                }

                BaseShape resultBaseShape = GetUnionBySqlTypes(areaList.GetRange(index * UnionLimit, countPerUnion), countPerUnion);
                index += 1;
                // From each batch result, only area parts are kept. Points and lines that a union
                // yields inside a collection are dropped here.
                if (resultBaseShape is GeometryCollectionShape)
                {
                    foreach (BaseShape tempShape in ((GeometryCollectionShape)resultBaseShape).Shapes)
                    {
                        if (tempShape is AreaBaseShape)
                        {
                            unionShapes.Add(tempShape);
                        }
                    }
                }
                else if (resultBaseShape is AreaBaseShape)
                {
                    unionShapes.Add(resultBaseShape);
                }
            }

            BaseShape unionBaseShape;
            // When more than one partial result remains, they are unioned again by the same
            // method. This repeats until one shape is left, so 2,600 inputs take two rounds of
            // batching.
            if (unionShapes.Count > 1)
            {
                unionBaseShape = Union(unionShapes, true);
            }
            else
            {
                // This branch needs at least one area result. An empty input list, or a list whose
                // batches yield no area parts, leaves unionShapes empty and indexing it throws.
                unionBaseShape = unionShapes[0];
            }

            MultipolygonShape multiShape = null;
            // The type check goes by the class name, so a subclass of PolygonShape or
            // MultipolygonShape does not match and the method returns null.
            if (unionBaseShape.GetType().Name == "PolygonShape")
            {
                multiShape = new MultipolygonShape();
                multiShape.Polygons.Add((PolygonShape)unionBaseShape);
            }
            else
            {
                if (unionBaseShape.GetType().Name == "MultipolygonShape")
                {
                    multiShape = (MultipolygonShape)unionBaseShape;
                }
            }

            return multiShape;
        }

        /// <summary>
        /// count must equal the number of shapes the sequence yields. A larger count leaves null
        /// slots that STUnion receives, and a smaller one overflows the array.
        /// </summary>
        private static BaseShape GetUnionBySqlTypes(IEnumerable<BaseShape> baseShapes, int count)
        {
            // Each element of the array is a different SqlGeometry.
            Microsoft.SqlServer.Types.SqlGeometry[] unionShapeArray = new Microsoft.SqlServer.Types.SqlGeometry[count];
            int index = 0;

            foreach (BaseShape shape in baseShapes)
            {
                unionShapeArray[index] = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(shape.GetWellKnownBinary())), 0);
                index++;
            }

            // All geometry instances are unioned.
            Microsoft.SqlServer.Types.SqlGeometry unionSqlGeometry = unionShapeArray[0];
            // The union folds left to right: ((s0 ∪ s1) ∪ s2) and so on. With count 1 the single
            // input is returned as is, and with count 0 indexing slot 0 throws.
            for (int i = 1; i < count; i++)
            {
                unionSqlGeometry = unionSqlGeometry.STUnion(unionShapeArray[i]);
            }

            BaseShape resultBaseShape = BaseShape.CreateShapeFromWellKnownData(unionSqlGeometry.STAsBinary().Value);
            return resultBaseShape;
        }

        /// <summary>
        /// This is the Feature variant of the same fold. It returns well-known binary directly,
        /// with no shape-type filtering.
        /// </summary>
        private static byte[] GetUnionBySqlTypes(IEnumerable<Feature> targetFeatures, int count)
        {
            // Each element of the array is a different SqlGeometry.
            Microsoft.SqlServer.Types.SqlGeometry[] unionShapeArray = new Microsoft.SqlServer.Types.SqlGeometry[count];
            int index = 0;

            foreach (Feature feature in targetFeatures)
            {
                unionShapeArray[index] = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(feature.GetWellKnownBinary())), 0);
                index++;
            }

            // All geometry instances are unioned.
            Microsoft.SqlServer.Types.SqlGeometry unionSqlGeometry = unionShapeArray[0];
            for (int i = 1; i < count; i++)
            {
                unionSqlGeometry = unionSqlGeometry.STUnion(unionShapeArray[i]);
            }

            return unionSqlGeometry.STAsBinary().Value;
        }

        private static MultilineShape UnionCoreForBaseShape(IEnumerable<LineBaseShape> lineBaseShapes)
        {
            Validators.CheckParameterIsNotNull(lineBaseShapes, "lineBaseShapes");

            int count = 0;
            foreach (LineBaseShape feature in lineBaseShapes)
            {
                count++;
            }

            BaseShape result = GetUnionBySqlTypes((IEnumerable<BaseShape>)lineBaseShapes, count);
            MultilineShape resultLine = null;
            // A union result that is neither a line nor a multiline, for example a collection,
            // makes this method return null.
            if (result.GetWellKnownType() == WellKnownType.Line)
            {
                resultLine = new MultilineShape();
                resultLine.Lines.Add((LineShape)result);
            }
            else if (result.GetWellKnownType() == WellKnownType.Multiline)
            {
                resultLine = (MultilineShape)result;
            }

            return resultLine;
        }

        private static MultipointShape GetCrossingForMultipolygonShape(BaseShape shape, BaseShape targetShape)
        {
            MultipointShape result = new MultipointShape();
            MultipolygonShape targetMultipolygonShape = targetShape as MultipolygonShape;
            if (targetMultipolygonShape != null)
            {
                for (int i = 0; i < targetMultipolygonShape.Polygons.Count; i++)
                {
                    MultipointShape tempPointsResult = GetCrossingForAreaBaseShape(shape, targetMultipolygonShape.Polygons[i]);
                    for (int j = 0; j < tempPointsResult.Points.Count; j++)
                    {
                        result.Points.Add(tempPointsResult.Points[j]);
                    }
                }
            }
            return result;
        }

        private static MultipointShape GetCrossingForAreaBaseShape(BaseShape shape, BaseShape targetShape)
        {
            MultipointShape result = new MultipointShape();
            // The target is rebuilt from its well-known binary so that any AreaBaseShape, such as
            // a rectangle or ellipse, arrives as a PolygonShape. A result that is not a single
            // polygon gives no points.
            PolygonShape target = BaseShape.CreateShapeFromWellKnownData(targetShape.GetWellKnownBinary()) as PolygonShape;
            if (target != null)
            {
                // Each ring becomes a LineShape so that the intersection is computed with the
                // boundary line and not the filled area.
                LineShape outerRing = new LineShape(target.OuterRing.Vertices);
                MultipointShape tempPointsResult = GetCrossingForSimpleBaseShape(shape, outerRing);
                for (int j = 0; j < tempPointsResult.Points.Count; j++)
                {
                    result.Points.Add(tempPointsResult.Points[j]);
                }

                // Inner rings are checked too, so crossings into holes are included after those of
                // the outer ring.
                for (int j = 0; j < target.InnerRings.Count; j++)
                {
                    LineShape ineerRing = new LineShape(target.InnerRings[j].Vertices);
                    MultipointShape tempPointsResult2 = GetCrossingForSimpleBaseShape(shape, ineerRing);
                    for (int k = 0; k < tempPointsResult2.Points.Count; k++)
                    {
                        result.Points.Add(tempPointsResult2.Points[k]);
                    }
                }
            }
            return result;
        }

        private static MultipointShape GetCrossingForSimpleBaseShape(BaseShape shape, BaseShape targetShape)
        {
            MultipointShape resultMultiPointShape = new MultipointShape();
            Microsoft.SqlServer.Types.SqlGeometry inputWKB = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(shape.GetWellKnownBinary())), 0);
            Microsoft.SqlServer.Types.SqlGeometry targetWKB = Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(targetShape.GetWellKnownBinary())), 0);

            Microsoft.SqlServer.Types.SqlGeometry resultWKB = inputWKB.STIntersection(targetWKB);

            // STIntersection returns an empty geometry when the shapes miss, and
            // AddResultToMultiPointShape adds nothing for it.
            if (resultWKB != null)
            {
                AddResultToMultiPointShape(resultWKB, resultMultiPointShape);
            }

            return resultMultiPointShape;
        }

        private static void AddResultToMultiPointShape(Microsoft.SqlServer.Types.SqlGeometry result, MultipointShape resultMultiPointShape)
        {
            BaseShape resultShape = BaseShape.CreateShapeFromWellKnownData(result.STAsBinary().Value);

            // Only points, multipoints, lines, multilines and collections add points. Polygon
            // parts of an intersection are ignored.
            switch (resultShape.GetWellKnownType())
            {
                case WellKnownType.Point:
                    resultMultiPointShape.Points.Add((PointShape)resultShape);
                    break;
                case WellKnownType.Multipoint:
                    Collection<PointShape> resultPointList = ((MultipointShape)resultShape).Points;
                    foreach (PointShape p in resultPointList)
                    {
                        resultMultiPointShape.Points.Add(p);
                    }
                    break;
                // A line result is split into its vertices.
                case WellKnownType.Line:
                    // Every vertex of an overlapping segment becomes a point. A shared segment
                    // with 3 vertices contributes 3 points, not only its end points.
                    LineShape resultlineShape = (LineShape)resultShape;
                    for (int j = 0; j < resultlineShape.Vertices.Count; j++)
                    {
                        resultMultiPointShape.Points.Add(new PointShape(resultlineShape.Vertices[j]));
                    }
                    break;
                case WellKnownType.Multiline:
                    MultilineShape resultMultilineShape = (MultilineShape)resultShape;
                    for (int i = 0; i < resultMultilineShape.Lines.Count; i++)
                    {
                        for (int j = 0; j < resultMultilineShape.Lines[i].Vertices.Count; j++)
                        {
                            resultMultiPointShape.Points.Add(new PointShape(resultMultilineShape.Lines[i].Vertices[j]));
                        }
                    }
                    break;
                case WellKnownType.GeometryCollection:
                    foreach (BaseShape s in ((GeometryCollectionShape)resultShape).Shapes)
                    {
                        // Collection members are converted back to SqlGeometry and handled
                        // recursively, so nested collections are flattened into the same
                        // multipoint.
                        AddResultToMultiPointShape(Microsoft.SqlServer.Types.SqlGeometry.STGeomFromWKB((new System.Data.SqlTypes.SqlBytes(s.GetWellKnownBinary())), 0), resultMultiPointShape);
                    }
                    break;

            }
        }
    }

}

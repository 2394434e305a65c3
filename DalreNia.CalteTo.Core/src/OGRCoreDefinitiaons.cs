/*
 * Holds constant strings and numbers for describing spatial reference systems in the text form of
 * OGC well-known text (WKT). They cover projection names, projection parameter names, a prime
 * meridian, datum names, unit names with conversion factors, the WGS 84 ellipsoid and one complete
 * WGS 84 geographic coordinate system. Every member is a compile-time constant, so the compiler
 * copies each value into the code that uses it. Several values exist twice, once as their own
 * constant and once inside the WKT string, so both copies must change together.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The class has no instance state, and its members are reached through the type name. The
    /// prefix of each constant shows its kind: SRS_PT_ for projections, SRS_PP_ for parameters,
    /// SRS_DN_ for datums, SRS_UL_ for linear units, SRS_UA_ for angular units and SRS_PM_ for the
    /// prime meridian. For the WGS 84 ellipsoid below, the flattening is 1/298.257223563, about
    /// 0.0033528, so the semi-minor axis is about 6378137 × (1 − 0.0033528) ≈ 6356752.3 m.
    /// </summary>
    internal class OGRCoreDefinitiaons
    {
        /// <summary>
        /// Each value is a plain string, so an ordinal comparison needs the exact spelling, case
        /// and underscores: "Eckert_IV" and "Eckert_iv" are different strings.
        /// </summary>
        internal const String SRS_PT_DOUBLE_STEREOGRAPHIC = "Double_Stereographic";
        internal const String SRS_PT_ALBERS_CONIC_EQUAL_AREA = "Albers_Conic_Equal_Area";
        internal const String SRS_PT_CASSINI_SOLDNER = "Cassini_Soldner";
        internal const String SRS_PT_EQUIRECTANGULAR = "Equirectangular";
        internal const String SRS_PT_CYLINDRICAL_EQUAL_AREA = "Cylindrical_Equal_Area";
        internal const String SRS_PT_ECKERT_I = "Eckert_I";
        internal const String SRS_PT_ECKERT_II = "Eckert_II";
        internal const String SRS_PT_ECKERT_III = "Eckert_III";
        internal const String SRS_PT_ECKERT_IV = "Eckert_IV";
        internal const String SRS_PT_ECKERT_V = "Eckert_V";
        internal const String SRS_PT_ECKERT_VI = "Eckert_VI";
        internal const String SRS_PT_AZIMUTHAL_EQUIDISTANT = "Azimuthal_Equidistant";

        internal const String SRS_PP_STANDARD_PARALLEL_1 = "standard_parallel_1";
        internal const String SRS_PP_STANDARD_PARALLEL_2 = "standard_parallel_2";
        internal const String SRS_PT_LAMBERT_CONFORMAL_CONIC_2SP = "Lambert_Conformal_Conic_2SP";

        internal const String SRS_PT_LAMBERT_CONFORMAL_CONIC_1SP = "Lambert_Conformal_Conic_1SP";

        /// <summary>
        /// Parameter names in this group are lower case with underscores, unlike the capitalized
        /// projection names, and each is its own key: latitude_of_center and latitude_of_origin
        /// never match each other as text.
        /// </summary>
        internal const String SRS_PP_AZIMUTH = "azimuth";
        internal const String SRS_PP_RECTIFIED_GRID_ANGLE = "rectified_grid_angle";
        internal const String SRS_PP_CENTRAL_MERIDIAN = "central_meridian";
        internal const String SRS_PP_LATITUDE_OF_ORIGIN = "latitude_of_origin";
        internal const String SRS_PP_LATITUDE_OF_CENTER = "latitude_of_center";
        internal const String SRS_PP_LONGITUDE_OF_CENTER = "longitude_of_center";
        internal const String SRS_PT_EQUIDISTANT_CONIC = "Equidistant_Conic";
        internal const String SRS_PT_LAMBERT_AZIMUTHAL_EQUAL_AREA = "Lambert_Azimuthal_Equal_Area";
        internal const String SRS_PT_SINUSOIDAL = "Sinusoidal";
        internal const String SRS_PT_ROBINSON = "Robinson";
        internal const String SRS_PT_POLAR_STEREOGRAPHIC = "Polar_Stereographic";
        internal const String SRS_PT_HOTINE_OBLIQUE_MERCATOR = "Hotine_Oblique_Mercator";
        internal const String SRS_PT_VANDERGRINTEN = "VanDerGrinten";

        internal const String SRS_PT_TRANSVERSE_MERCATOR = "Transverse_Mercator";

        internal const String SRS_PT_MERCATOR_1SP = "Mercator_1SP";

        /* -------------------------------------------------------------------- */
        /*      EPSG Prime Meridians                                            */
        /*                                                                      */
        /*      See also                                                        */
        /*      http://www.epsg.org/geomatics/synonyms/prime_meridians.html     */
        /* -------------------------------------------------------------------- */
        // WTK ellipsoid sample.
        // PRIMEM["Greenwich",0.000000,AUTHORITY["EPSG","8901"]]

        internal const String SRS_PM_GREENWICH = "Greenwich";
        /// <summary>
        /// Radians per degree, that is π/180: 90 × 0.0174532925199433 ≈ 1.5707963, which is π/2.
        /// The same digits appear in the UNIT clause of SRS_WKT_WGS84. The value is kept as a
        /// string like the other factors.
        /// </summary>
        internal const String SRS_UA_DEGREE_CONV = "0.0174532925199433";

        internal const String SRS_PP_SATELLITE_HEIGHT = "satellite_height";
        internal const String SRS_PP_FALSE_EASTING = "false_easting";
        internal const String SRS_PP_FALSE_NORTHING = "false_northing";

        internal const String SRS_PT_NEW_ZEALAND_MAP_GRID = "New_Zealand_Map_Grid";
        /// <summary>
        /// The five MapInfo variants differ only in the numeric suffix of the value, 21 to 25, so a
        /// lookup by these strings must keep the suffix.
        /// </summary>
        internal const String SRS_PT_TRANSVERSE_MERCATOR_MI_21 = "Transverse_Mercator_MapInfo_21";
        internal const String SRS_PT_TRANSVERSE_MERCATOR_MI_22 = "Transverse_Mercator_MapInfo_22";
        internal const String SRS_PT_TRANSVERSE_MERCATOR_MI_23 = "Transverse_Mercator_MapInfo_23";
        internal const String SRS_PT_TRANSVERSE_MERCATOR_MI_24 = "Transverse_Mercator_MapInfo_24";
        internal const String SRS_PT_TRANSVERSE_MERCATOR_MI_25 = "Transverse_Mercator_MapInfo_25";

        internal const String SRS_PP_SCALE_FACTOR = "scale_factor";
        internal const String SRS_PT_MERCATOR_2SP = "Mercator_2SP";

        internal const String SRS_PT_OBLIQUE_STEREOGRAPHIC = "Oblique_Stereographic";
        internal const String SRS_PT_STEREOGRAPHIC = "Stereographic";
        internal const String SRS_PT_GAUSSSCHREIBERTMERCATOR = "Gauss_Schreiber_Transverse_Mercator";

        internal const String SRS_PT_GNOMONIC = "Gnomonic";
        internal const String SRS_PT_ORTHOGRAPHIC = "Orthographic";
        internal const String SRS_PT_MILLER_CYLINDRICAL = "Miller_Cylindrical";
        internal const String SRS_PT_MOLLWEIDE = "Mollweide";

        internal const String SRS_PT_POLYCONIC = "Polyconic";

        internal const String SRS_PT_GALL_STEREOGRAPHIC = "Gall_Stereographic";
        internal const String SRS_PT_GOODE_HOMOLOSINE = "Goode_Homolosine";
        internal const String SRS_PT_GEOSTATIONARY_SATELLITE = "Geostationary_Satellite";

        internal const String SRS_PT_LAMBERT_CONFORMAL_CONIC_2SP_BELGIUM = "Lambert_Conformal_Conic_2SP_Belgium";
        internal const String SRS_PT_HOTINE_OBLIQUE_MERCATOR_TWO_POINT_NATURAL_ORIGIN = "Hotine_Oblique_Mercator_Two_Point_Natural_Origin";
        /// <summary>
        /// The value is spelled "Orientated" while the constant name says ORIENTED, so text being
        /// matched must use the value.
        /// </summary>
        internal const String SRS_PT_TRANSVERSE_MERCATOR_SOUTH_ORIENTED = "Transverse_Mercator_South_Orientated";
        internal const String SRS_PT_TUNISIA_MINING_GRID = "Tunisia_Mining_Grid";

        /// <summary>
        /// These numbered-point parameters are lower case. The Latitude_Of_1st_Point group further
        /// down is a separate set of keys with capital letters and ordinal suffixes, so the two
        /// sets never match each other as strings.
        /// </summary>
        internal const String SRS_PP_LATITUDE_OF_POINT_1 = "latitude_of_point_1";
        internal const String SRS_PP_LONGITUDE_OF_POINT_1 = "longitude_of_point_1";
        internal const String SRS_PP_LATITUDE_OF_POINT_2 = "latitude_of_point_2";
        internal const String SRS_PP_LONGITUDE_OF_POINT_2 = "longitude_of_point_2";
        internal const String SRS_PP_LONGITUDE_OF_ORIGIN = "longitude_of_origin";

        internal const String SRS_PT_KROVAK = "Krovak";
        internal const String SRS_PT_TWO_POINT_EQUIDISTANT = "Two_Point_Equidistant";

        internal const String SRS_PP_LATITUDE_OF_1ST_POINT = "Latitude_Of_1st_Point";
        internal const String SRS_PP_LONGITUDE_OF_1ST_POINT = "Longitude_Of_1st_Point";
        internal const String SRS_PP_LATITUDE_OF_2ND_POINT = "Latitude_Of_2nd_Point";
        internal const String SRS_PP_LONGITUDE_OF_2ND_POINT = "Longitude_Of_2nd_Point";

        internal const String SRS_PT_IMW_POLYCONIC = "International_Map_of_the_World_Polyconic";
        internal const String SRS_PT_WAGNER_I = "Wagner_I";
        internal const String SRS_PT_WAGNER_II = "Wagner_II";
        internal const String SRS_PT_WAGNER_III = "Wagner_III";
        internal const String SRS_PT_WAGNER_IV = "Wagner_IV";
        internal const String SRS_PT_WAGNER_V = "Wagner_V";
        internal const String SRS_PT_WAGNER_VI = "Wagner_VI";
        internal const String SRS_PT_WAGNER_VII = "Wagner_VII";
        internal const String SRS_PT_SWISS_OBLIQUE_CYLINDRICAL = "Swiss_Oblique_Cylindrical";

        /* -------------------------------------------------------------------- */
        /*      Well known datums.                                              */
        /* -------------------------------------------------------------------- */
        internal const String SRS_DN_NAD27 = "North_American_Datum_1927";
        /// <summary>
        /// Datum names use underscores where the spheroid name in the WKT string has a space.
        /// "WGS_1984" matches the DATUM clause of SRS_WKT_WGS84, not its SPHEROID name "WGS 84".
        /// </summary>
        internal const String SRS_DN_NAD83 = "North_American_Datum_1983";
        internal const String SRS_DN_WGS72 = "WGS_1972";
        internal const String SRS_DN_WGS84 = "WGS_1984";

        /* -------------------------------------------------------------------- */
        /*      Unit names.  The alternate names are substitutes when           */
        /*      the parser finds unsupported but parsable unit names.           */
        /* -------------------------------------------------------------------- */
        internal const String SRS_UL_METER = "Meter";

        /// <summary>
        /// Each _CONV string is the length of one unit in meters, and meter, the base unit, has no
        /// factor. For example, 10 international feet are 10 × 0.3048 = 3.048 m. The factors are
        /// strings, so numeric use needs a parse first, and a culture that uses a comma as decimal
        /// separator would misread the point.
        /// </summary>
        internal const String SRS_UL_FOOT = "Foot (International)";
        internal const String SRS_UL_FOOT_CONV = "0.3048";

        internal const String SRS_UL_US_FOOT = "Foot_US";


        /// <summary>
        /// This is 1200/3937 m, slightly longer than the international foot: over 1,000,000 feet
        /// the two differ by about 0.61 m.
        /// </summary>
        internal const String SRS_UL_US_FOOT_CONV = "0.3048006096012192";

        internal const String SRS_UL_NAUTICAL_MILE = "Nautical Mile";
        /// <summary>
        /// With 1852 m per nautical mile, 2 nautical miles convert to 3704 m.
        /// </summary>
        internal const String SRS_UL_NAUTICAL_MILE_CONV = "1852.0";

        internal const String SRS_UL_LINK = "Link";
        internal const String SRS_UL_LINK_CONV = "0.20116684023368047";

        /// <summary>
        /// The link and chain factors share the same digits with the decimal point moved two
        /// places, so one chain is exactly 100 links here: 0.20116684023368047 × 100 =
        /// 20.116684023368047.
        /// </summary>
        internal const String SRS_UL_CHAIN = "Chain";
        internal const String SRS_UL_CHAIN_CONV = "20.116684023368047";

        internal const String SRS_UL_ROD = "Rod";
        internal const String SRS_UL_ROD_CONV = "5.02921005842012";

        /* -------------------------------------------------------------------- */
        /*      Other various values.                                           */
        /* -------------------------------------------------------------------- */
        internal const String SRS_UA_DEGREE = "degree";

        /// <summary>
        /// The angle units are only named here. Degree gets its factor from SRS_UA_DEGREE_CONV, and
        /// no factor is defined for radian.
        /// </summary>
        internal const String SRS_UA_RADIAN = "radian";

        internal const String SRS_PT_BONNE = "Bonne";
        internal const String SRS_PT_LABORDE_OBLIQUE_MERCATOR = "Laborde_Oblique_Mercator";

        internal const String SRS_PP_PSEUDO_STD_PARALLEL_1 = "pseudo_standard_parallel_1";

        /*! Major axis for WGS84 ellipsoid, in meters (WGS84) */
        internal const double SRS_WGS84_SEMIMAJOR = 6378137.0;

        /*! Ellipsoid Inverse flattening for WGS84 ellipsoid(WGS84) */
        internal const double SRS_WGS84_INVFLATTENING = 298.257223563;

        /* -------------------------------------------------------------------- */
        /*      WWKT WGS 84 GEOGCS extracted from EPSG database (4326).         */
        /* -------------------------------------------------------------------- */
        internal const String SRS_WKT_WGS84 = @"GEOGCS[""WGS 84"",DATUM[""WGS_1984"",SPHEROID[""WGS 84"",6378137,298.257223563,AUTHORITY[""EPSG"",""7030""]],TOWGS84[0,0,0,0,0,0,0],AUTHORITY[""EPSG"",""6326""]],PRIMEM[""Greenwich"",0,AUTHORITY[""EPSG"",""8901""]],UNIT[""degree"",0.0174532925199433,AUTHORITY[""EPSG"",""9108""]],AUTHORITY[""EPSG"",""4326""]]";
    }
}

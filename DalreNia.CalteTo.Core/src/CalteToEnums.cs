using System;


namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Specifies the position where an adornment should be placed within its container.
    /// </summary>
    [Serializable]
    public enum AdornmentLocation
    {
        /// <summary>
        /// The offset properties of the adornment specify its location.
        /// </summary>
        UseOffsets = 0,
        /// <summary>
        /// Adornment is placed in the upper left corner of its container.
        /// </summary>
        UpperLeft = 1,
        /// <summary>
        /// Adornment is placed at the center of the upper edge of its container.
        /// </summary>
        UpperCenter = 2,
        /// <summary>
        /// Adornment is placed in the upper right corner of its container.
        /// </summary>
        UpperRight = 3,
        /// <summary>
        /// Adornment is placed at the center of the left edge of its container.
        /// </summary>
        CenterLeft = 4,
        /// <summary>
        /// Adornment is placed at the center of its container.
        /// </summary>
        Center = 5,
        /// <summary>
        /// Adornment is placed at the center of the right edge of its container.
        /// </summary>
        CenterRight = 6,
        /// <summary>
        /// Adornment is placed in the lower left corner of its container.
        /// </summary>
        LowerLeft = 7,
        /// <summary>
        /// Adornment is placed at the center of the lower edge of its container.
        /// </summary>
        LowerCenter = 8,
        /// <summary>
        /// Adornment is placed in the lower right corner of its container.
        /// </summary>
        LowerRight = 9
    }

    /// <summary>
    /// Specifies the unit of measure used to express areas.
    /// </summary>
    [Serializable]
    public enum AreaUnit
    {
        /// <summary>
        /// Area in acres.
        /// </summary>
        Acres,
        /// <summary>
        /// Area in square meters.
        /// </summary>
        SquareMeters,
        /// <summary>
        /// Area in hectares.
        /// </summary>
        Hectares,
        /// <summary>
        /// Area in square feet.
        /// </summary>
        SquareFeet,
        /// <summary>
        /// Area in square kilometers.
        /// </summary>
        SquareKilometers,
        /// <summary>
        /// Area in square miles.
        /// </summary>
        SquareMiles,
        /// <summary>
        /// Area in square U.S. survey feet.
        /// </summary>
        SquareUsSurveyFeet,
        /// <summary>
        /// Area in square yards.
        /// </summary>
        SquareYards
    }

    /// <summary>
    /// Provides the options of the Bing Maps map types for Aerial, Road, Birdseye, etc.
    /// </summary>
    [Serializable]
    public enum BingMapsMapType
    {
        /// <summary>
        /// Road map type.
        /// </summary>
        Road,
        /// <summary>
        /// Birdseye map type with labels.
        /// </summary>
        BirdseyeWithLabels,
        /// <summary>
        /// Birdseye map type.
        /// </summary>
        Birdseye,
        /// <summary>
        /// Aerial map type with labels.
        /// </summary>
        AerialWithLabels,
        /// <summary>
        /// Aerial map type.
        /// </summary>
        Aerial
    }

    /// <summary>
    /// Provides the options of the Bing Maps picture formats.
    /// </summary>
    [Serializable]
    public enum BingMapsPictureFormat
    {
        /// <summary>
        /// The default picture format.
        /// </summary>
        Default,
        /// <summary>
        /// GIF format.
        /// </summary>
        Gif,
        /// <summary>
        /// JPEG format.
        /// </summary>
        Jpeg,
        /// <summary>
        /// PNG format.
        /// </summary>
        Png
    }

    /// <summary>
    /// Defines whether the specified class range Minimum value or Maximum value is included to <see cref="T:DalreNia.CalteTo.Core.ClassRange"/>.
    /// </summary>
    [Serializable]
    public enum BreakValueInclusion
    {
        /// <summary>
        /// The class range will contain the specified value.
        /// </summary>
        IncludeValue,
        /// <summary>
        /// The class range will not contain the specified value.
        /// </summary>
        ExcludeValue
    }

    /// <summary>
    /// Defines the buffer line end cap type.
    /// </summary>
    [Serializable]
    public enum BufferCapType
    {
        /// <summary>
        /// End cap is rounded.
        /// </summary>
        Round,
        /// <summary>
        /// End cap is square.
        /// </summary>
        Square,
        /// <summary>
        /// Butt cap, no extension to end cap
        /// </summary>
        Butt
    }

    /// <summary>
    /// Defines how the index of a feature layer will be handled.
    /// </summary>
    [Serializable]
    public enum BuildIndexMode
    {
        /// <summary>
        /// The feature layer will reset the index If it is invalid.
        /// </summary>
        DoNotRebuild = 0,
        /// <summary>
        /// The feature layer will always reset the index.
        /// </summary>
        Rebuild = 1
    }

    /// <summary>
    /// Defines how the record id values of a feature layer will be handled.
    /// </summary>
    [Serializable]
    public enum BuildRecordIdMode
    {
        /// <summary>
        /// The feature layer will reset the recored ids If it is invalid.
        /// </summary>
        DoNotRebuild = 0,
        /// <summary>
        /// The feature layer will always reset the record ids.
        /// </summary>
        Rebuild = 1
    }

    /// <summary>
    /// The values are set explicitly, so reordering or inserting members does not renumber the
    /// existing ones.
    /// </summary>
    internal enum CPLES
    {
        CPLES_BackslashQuotable = 0,
        CPLES_XML = 1,
        CPLES_URL = 2,
        CPLES_SQL = 3,
        CPLES_CSV = 4
    }

    /// <summary>
    /// This enum holds the severity levels 0 through 4 and, after them, two unrelated sizes of 500
    /// and 25000. Because those sizes are larger than CE_Fatal, a test such as "value &gt;=
    /// CE_Failure" is also true for them.
    /// </summary>
    internal enum CPLErrEnum
    {
        CE_None = 0,
        CE_Debug = 1,
        CE_Warning = 2,
        CE_Failure = 3,
        CE_Fatal = 4,
        /// <summary>
        /// This is a size that shares the enum type, not a severity level, even though it compares
        /// above CE_Fatal.
        /// </summary>
        DEFAULT_LAST_ERR_MSG_SIZE = 500,
        /// <summary>
        /// This is the largest value in the enum. It sits far above the severity range, so it never
        /// collides with a level.
        /// </summary>
        ERROR_MAX = 25000
    }

    /// <summary>
    /// The handler receives the severity, an integer passed as tempInt, and the message text, in
    /// that order. Any method assigned to it must match this exact signature.
    /// </summary>
    internal delegate void CPLErrorHandler(CPLErrEnum errEnum, int tempInt, string errorInfo);

    /// <summary>
    /// CPLE codes run without gaps from 0 to 9. The two TAB_ warnings continue the sequence at 10
    /// and 11, so a new code has to start at 12 to stay distinct.
    /// </summary>
    internal enum CPLErrDetailEnum
    {
        CPLE_None = 0,
        CPLE_AppDefined = 1,
        CPLE_OutOfMemory = 2,
        CPLE_FileIO = 3,
        CPLE_OpenFailed = 4,
        CPLE_IllegalArg = 5,
        CPLE_NotSupported = 6,
        CPLE_AssertionFailed = 7,
        CPLE_NoWriteAccess = 8,
        CPLE_UserInterrupt = 9,
        /// <summary>
        /// These values continue the CPLE numbering instead of starting a new range, so they share
        /// the same space as the CPLE codes.
        /// </summary>
        TAB_WarningBoundsOverflow = 10,
        TAB_WarningFeatureTypeNotSupported = 11
    }

    /// <summary>
    /// Each member is a separate power of two, so the members can be OR-ed together. The type has
    /// no [Flags] attribute, so ToString on a combination prints a number. For example,
    /// CSLT_HONOURSTRINGS | CSLT_PRESERVEQUOTES is 1 | 4 = 5 and prints "5".
    /// </summary>
    internal enum CSLT
    {
        CSLT_HONOURSTRINGS = 1,		/* Do not split inside double quotes */
        CSLT_ALLOWEMPTYTOKENS = 2,	/* Return empty tokens */
        CSLT_PRESERVEQUOTES = 4,	/* Do not remove quotes by escaping material. Does not remove quotes produced by escaping however. */
        CSLT_PRESERVEESCAPES = 8	/* Do not unescape any (even quoted) material */
    }

    /// <summary>
    /// The values are explicit, with 0 as ExactString. A default or unset field of this type
    /// therefore reads as ExactString.
    /// </summary>
    internal enum CSVCompareCriteria
    {
        ExactString = 0,
        ApproxString = 1,
        Integer = 2
    }

    /// <summary>
    /// Slots 1 through 8 are taken and CTLS_MAX is 32, so 0 and 9 through 31 are not assigned to
    /// any member.
    /// </summary>
    internal enum CTLSEnum
    {
        CTLS_RLBUFFERINFO = 1,
        CTLS_DECDMSBUFFER = 2,
        CTLS_CSVTABLEPTR = 3,
        CTLS_CSVDEFAULTFILENAME = 4,
        CTLS_ERRORCONTEXT = 5,
        CTLS_FINDERINFO = 6,
        CTLS_PATHBUF = 7,
        CTLS_SPRINTFBUF = 8,
        /// <summary>
        /// This is the only member outside the consecutive 1 to 8 run, and any new slot placed
        /// above it would exceed the maximum.
        /// </summary>
        CTLS_MAX = 32
    }

    /// <summary>
    /// Specifies the cad work layer options.
    /// </summary>
    [Serializable]
    public enum CadStylingType
    {
        /// <summary>
        /// Embedded styling is the default option, AcDb entities will be styled with the settings in CAD files, other entities will be styled by default way.
        /// </summary>
        Default = 1,
        /// <summary>
        /// AcDb entities will be styled with the settings in CAD files, other entities will be styled by default way.
        /// </summary>
        EmbeddedStyling = 1,
        /// <summary>
        /// All the entities will be styled by default way. For this case, CadWorldLayer will have the same behavior as LineShapeLayer do.
        /// </summary>
        StandardStyling = 2
    }

    /// <summary>
    /// The values 0, 1 and 2 are explicit. The default value 0 is CLEAN.
    /// </summary>
    internal enum CleanFaxData
    {
        CLEAN = 0,
        REGENERATED = 1,
        UNCLEAN = 2
    }

    /// <summary>
    /// Specifies the direction of a curve from it's PC to PT points.
    /// </summary>
    public enum CogoCurveDirection
    {
        /// <summary>
        /// The direction of the curve is to the right
        /// </summary>
        Right,
        /// <summary>
        /// The direction of the curve is to the left
        /// </summary>
        Left
    }

    /// <summary>
    /// Represents the type of the direction
    /// </summary>
    public enum CogoDirectionType
    {
        /// <summary>
        /// Represents the direction as an angle from North. A range of
        /// positive values between [0, 360) and negative values between [0, -360)
        /// are used to measure the angle.
        /// </summary>
        NorthAzimuth,
        /// <summary>
        /// Represents the direction as an angle measured from due east in a rotation
        /// counterclockwise, with no negative angles.
        /// </summary>
        Polar,
        /// <summary>
        /// Represents the direction as an angle measured from due south in a rotation
        /// clockwise or counterclockwise. A range of positive values between [0, 360) and
        /// negative values between [0, -360) are used to measure the angle.
        /// </summary>
        SouthAzimuth,
        /// <summary>
        /// Represents the direction as a quadrant bearing angle or an angle from due north
        /// or south toward east or west. A positive value between [0, 90) is used to measure the angle.
        /// </summary>
        QuadrantBearing
    }

    /// <summary>
    /// Defines the direction measurement units.
    /// </summary>
    public enum CogoDirectionUnit
    {
        /// <summary>
        /// The direction measured in decimal degreees.
        /// </summary>
        DecimalDegrees,
        /// <summary>
        /// The direction measured in degrees, minutes, and seconds.
        /// </summary>
        DegreesMinutesSeconds,
        /// <summary>
        /// The direction measured in radians.
        /// </summary>
        Radians,
        /// <summary>
        /// The direction measured in Gradians, also known as gons.
        /// </summary>
        Gradians
    }

    /// <summary>
    /// Only First is given a value, so Second, Third and Forth become 1, 2 and 3 by declaration
    /// order. Reordering the members changes their numbers.
    /// </summary>
    internal enum CogoQuadrant
    {
        First = 0, Second, Third, Forth
    }

    /// <summary>
    /// Numbering starts at 1 and the rest follow as 2 through 5. No member has the value 0, so
    /// default(ColorResponseUnit) is 0 and names no member.
    /// </summary>
    internal enum ColorResponseUnit
    {
        /// <summary>
        /// Only this member has an explicit value. CRU100S through CRU100000S follow on as 2, 3, 4
        /// and 5.
        /// </summary>
        CRU10S = 1,
        CRU100S,
        CRU1000S,
        CRU10000S,
        CRU100000S
    }

    /// <summary>
    /// Binary serialization of an enum writes its underlying number. Changing the values 0 to 2
    /// would therefore make data written earlier read back as a different member.
    /// </summary>
    [Serializable]
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum ColorType
    {
        NonStandardColor = 0,
        StandardColor = 1,
        SimpleColor = 2
    }

    /// <summary>
    /// Defines the drawing direction
    /// </summary>
    [Serializable]
    public enum ColorWheelDirection
    {
        /// <summary>
        /// Drawing direction is clockwise
        /// </summary>
        Clockwise = 0,
        /// <summary>
        /// Drawing direction is counterclockwise
        /// </summary>
        CounterClockwise = 1,
    }

    /// <summary>
    /// Represents a complex number
    /// </summary>
    internal struct Complex
    {
        /// <summary>
        /// This is a value type, so assigning or passing it copies both fields. A change made
        /// through a copy does not reach the original, and a default instance has both fields at 0.
        /// </summary>
        internal double r;
        internal double i;
    };

    /// <summary>
    /// Specifies the curve turn type.
    /// </summary>
    public enum CurveTurnParameterType
    {
        /// <summary>
        /// The T parameter is a curve tangent. This type is not supported by the CogoLineList.Turn method.
        /// </summary>
        Tangent = 1,
        /// <summary>
        /// The T parameter is a curve chord
        /// </summary>
        Chord = 2,
        /// <summary>
        /// The T parameter is a curve radius
        /// </summary>
        Radial = 3
    }

    /// <summary>
    /// The values 0 and 1 are explicit, so default(CutDirection) is Horizontally.
    /// </summary>
    internal enum CutDirection
    {
        /// <summary>
        /// The direction across
        /// </summary>
        Horizontally = 0,
        /// <summary>
        /// The direction along
        /// </summary>
        Vertically = 1
    }

    /// <summary>
    /// Defines the resizing mode of the MsDataGrid.
    /// </summary>
    [Serializable]
    public enum DataGridResizeMode
    {
        /// <summary>
        /// Use the Manual mode to set the header size.
        /// </summary>
        Default = 0,
        /// <summary>
        /// The column width will be changed according to the data.
        /// </summary>
        AutoFit = 1,
        /// <summary>
        /// The column width will be kept.
        /// </summary>
        Fixed = 2
    }

    /// <summary>
    /// Defines the connections to the database.
    /// </summary>
    [Serializable]
    public enum DatabaseConnectionMode
    {
        /// <summary>
        /// Always open the database and close it as soon as the Open/Close commands are sent equals to calling the AutoClose mode.
        /// </summary>
        Default = 0,
        /// <summary>
        /// Always open the database and close it as soon as the Open/Close commands are sent.
        /// </summary>
        AutoClose = 1,
        /// <summary>
        /// The command of Open will be enabled only when the AutoClose command receives false.
        /// </summary>
        KeepOpen = 2
    }

    /// <summary>
    /// The values are explicit, with 0 as PJD_UNKNOWN. A field of this type that was never set
    /// reads as PJD_UNKNOWN rather than as any real datum kind.
    /// </summary>
    internal enum DatumType
    {
        PJD_UNKNOWN = 0,
        PJD_3PARAM = 1,
        PJD_7PARAM = 2,
        PJD_GRIDSHIFT = 3,
        PJD_WGS84 = 4      /* WGS84 (or anything considered equivelent) */
    }

    /// <summary>
    /// Numbering starts at 1 and runs without gaps to 230, so the enum has 230 members. No member
    /// has the value 0, so default(Datum_Index) names no member. A new member needs the next free
    /// number, 231, so that the existing values keep their meaning.
    /// </summary>
    internal enum Datum_Index
    {
        WGE = 1,
        WGC = 2,
        EUR_7 = 3,
        OGB_7 = 4,
        ADI_M = 5,
        ADI_A = 6,
        ADI_B = 7,
        ADI_C = 8,
        ADI_D = 9,
        ADI_E = 10,
        ADI_F = 11,
        AFG = 12,
        AIA = 13,
        AIN_A = 14,
        AIN_B = 15,
        AMA = 16,
        ANO = 17,
        ARF_M = 18,
        ARF_A = 19,
        ARF_B = 20,
        ARF_C = 21,
        ARF_D = 22,
        ARF_E = 23,
        ARF_F = 24,
        ARF_G = 25,
        ARF_H = 26,
        ARS_M = 27,
        ARS_A = 28,
        ARS_B = 29,
        ASC = 30,
        ASM = 31,
        ASQ = 32,
        ATF = 33,
        AUA = 34,
        AUG = 35,
        BAT = 36,
        BID = 37,
        BER = 38,
        BOO = 39,
        BUR = 40,
        CAC = 41,
        CAI = 42,
        CAO = 43,
        CAP = 44,
        CAZ = 45,
        CCD = 46,
        CGE = 47,
        CHI = 48,
        CHU = 49,
        COA = 50,
        DAL = 51,
        DID = 52,
        DOB = 53,
        EAS = 54,
        ENW = 55,
        EST = 56,
        EUR_M = 57,
        EUR_A = 58,
        EUR_B = 59,
        EUR_C = 60,
        EUR_D = 61,
        EUR_E = 62,
        EUR_F = 63,
        EUR_G = 64,
        EUR_H = 65,
        EUR_I = 66,
        EUR_J = 67,
        EUR_K = 68,
        EUR_L = 69,
        EUR_S = 70,
        EUR_T = 71,
        EUS = 72,
        FAH = 73,
        FLO = 74,
        FOT = 75,
        GAA = 76,
        GEO = 77,
        GIZ = 78,
        GRA = 79,
        GUA = 80,
        GSE = 81,
        HEN = 82,
        HER = 83,
        HIT = 84,
        HJO = 85,
        HKD = 86,
        HTN = 87,
        IBE = 88,
        IDN = 89,
        IND_B = 90,
        IND_I = 91,
        IND_P = 92,
        INF_A = 93,
        ING_A = 94,
        ING_B = 95,
        INH_A = 96,
        INH_A1 = 97,
        IRL = 98,
        ISG = 99,
        IST = 100,
        JOH = 101,
        KAN = 102,
        KEG = 103,
        KEA = 104,
        KUS = 105,
        LCF = 106,
        LEH = 107,
        LIB = 108,
        LUZ_A = 109,
        LUZ_B = 110,
        MAS = 111,
        MER = 112,
        MID = 113,
        MIK = 114,
        MIN_A = 115,
        MIN_B = 116,
        MOD = 117,
        MPO = 118,
        MVS = 119,
        NAH_A = 120,
        NAH_B = 121,
        NAH_C = 122,
        NAP = 123,
        NAR_A = 124,
        NAR_B = 125,
        NAR_C = 126,
        NAR_D = 127,
        NAR_E = 128,
        NAR_H = 129,
        NAS_A = 130,
        NAS_B = 131,
        NAS_C = 132,
        NAS_D = 133,
        NAS_E = 134,
        NAS_F = 135,
        NAS_G = 136,
        NAS_H = 137,
        NAS_I = 138,
        NAS_J = 139,
        NAS_L = 140,
        NAS_N = 141,
        NAS_O = 142,
        NAS_P = 143,
        NAS_Q = 144,
        NAS_R = 145,
        NAS_T = 146,
        NAS_U = 147,
        NAS_V = 148,
        NAS_W = 149,
        NSD = 150,
        OEG = 151,
        OGB_M = 152,
        OGB_A = 153,
        OGB_B = 154,
        OGB_C = 155,
        OGB_D = 156,
        OHA_M = 157,
        OHA_A = 158,
        OHA_B = 159,
        OHA_C = 160,
        OHA_D = 161,
        OHI_M = 162,
        OHI_A = 163,
        OHI_B = 164,
        OHI_C = 165,
        OHI_D = 166,
        PHA = 167,
        PIT = 168,
        PLN = 169,
        POS = 170,
        PRP_A = 171,
        PRP_B = 172,
        PRP_C = 173,
        PRP_D = 174,
        PRP_E = 175,
        PRP_F = 176,
        PRP_G = 177,
        PRP_H = 178,
        PRP_M = 179,
        PTB = 180,
        PTN = 181,
        PUK = 182,
        PUR = 183,
        QAT = 184,
        QUO = 185,
        REU = 186,
        SAE = 187,
        SAO = 188,
        SAP = 189,
        SAN_M = 190,
        SAN_A = 191,
        SAN_B = 192,
        SAN_C = 193,
        SAN_D = 194,
        SAN_E = 195,
        SAN_F = 196,
        SAN_G = 197,
        SAN_H = 198,
        SAN_I = 199,
        SAN_J = 200,
        SAN_K = 201,
        SAN_L = 202,
        SCK = 203,
        SGM = 204,
        SHB = 205,
        SOA = 206,
        SPK_A = 207,
        SPK_B = 208,
        SPK_C = 209,
        SPK_D = 210,
        SPK_E = 211,
        SPK_F = 212,
        SPK_G = 213,
        SRL = 214,
        TAN = 215,
        TDC = 216,
        TIL = 217,
        TOY_A = 218,
        TOY_B = 219,
        TOY_B1 = 220,
        TOY_C = 221,
        TOY_M = 222,
        TRN = 223,
        VOI = 224,
        VOR = 225,
        WAK = 226,
        YAC = 227,
        ZAN = 228,
        KGS = 229,
        SIR = 230					// Sicily Islands 75
    }

    /// <summary>
    /// Only the first member is explicit. The rest are 1, 2 and 3 by declaration order, so
    /// inserting a member in the middle renumbers every member after it.
    /// </summary>
    internal enum Datum_Type
    {
        Three_Param_Datum = 0,
        Seven_Param_Datum,
        WGS84_Datum,
        WGS72_Datum
    }

    /// <summary>
    /// Defines shown field types of a Dbf file.
    /// </summary>
    [Serializable]
    public enum DbfColumnType
    {
        ///<seealso cref="DalreNia.CalteTo.Core.ShapeFileTypes.Null"/>
        Null,
        /// <summary>
        /// Represent 254 byte of data. This API is obsolete and may be removed in or after Version 9.0.
        /// </summary>
        /// <remarks>
        /// This item is obsoleted, please use <see cref="DalreNia.CalteTo.Core.DbfColumnType.Character"/> instead
        /// </remarks>
        [Obsolete("This item is obsoleted, please use Character instead. This API is obsolete and may be removed in or after Version 9.0.")]
		String,
        /// <summary>
        /// Represent a double byte of data. This API is obsolete and may be removed in or after Version 9.0.
        /// </summary>
        /// <remarks>
        /// This item is obsoleted, please use <see cref="DalreNia.CalteTo.Core.DbfColumnType.Float"/> instead
        /// </remarks>
        [Obsolete("This item is obsoleted, please use Float instead. This API is obsolete and may be removed in or after Version 9.0.")]
		Double,
		///<seealso cref="DalreNia.CalteTo.Core.ShapeFileTypes.Logical"/>
		Logical,
        /// <summary>
        /// Represent 25 byte of data. This API is obsolete and may be removed in or after Version 9.0.
        /// </summary>
        /// <remarks>
        /// This item is obsoleted, please use <see cref="DalreNia.CalteTo.Core.DbfColumnType.Numeric"/> instead
        /// </remarks>
        [Obsolete("This item is obsoleted, please use Numeric instead. This API is obsolete and may be removed in or after Version 9.0.")]
        Integer,
		///<seealso cref="DalreNia.CalteTo.Core.ShapeFileTypes.Memo"/>
		Memo,
		///<seealso cref="DalreNia.CalteTo.Core.ShapeFileTypes.Date"/>
		Date,
		/// <summary>
		/// Represent 8 byte double data in another number form. This API is obsolete and may be removed in or after Version 9.0.
		/// </summary>
		/// <remarks>
        /// This type is obsoleted, use <see cref="DalreNia.CalteTo.Core.DbfColumnType.Date"/> instead
        /// </remarks>
		DateTime,
        /// <summary>
        /// This API is obsolete and may be removed in or after Version 9.0.
        /// </summary>
		IntegerInBinary,
        /// <summary>
        /// This API is obsolete and may be removed in or after Version 9.0.
        /// </summary>
		DoubleInBinary,
        ///<seealso cref="DalreNia.CalteTo.Core.ShapeFileTypes.Character"/>
        Character,
        ///<seealso cref="DalreNia.CalteTo.Core.ShapeFileTypes.Float"/>
        Float,
        ///<seealso cref="DalreNia.CalteTo.Core.ShapeFileTypes.Numeric"/>
        Numeric,
    }

    /// <summary>
    /// Defines the database file read write mode.
    /// </summary>
    [Serializable]
    public enum DbfReadWriteMode
    {
        /// <summary>
        /// Prevent data being written while reading data.
        /// </summary>
        ReadOnly = 0,
        /// <summary>
        /// Both read or write data available.
        /// </summary>
        ReadWrite = 1
    }

    /// <summary>
    /// This is a mutable struct with public fields. Only Declination is numeric, HIntensity and
    /// HChangeYear are HField, and most other results are held as strings. A default instance has
    /// HadError false, ErrNum 0, Declination 0 and every string null. A Declination of 0 alone
    /// therefore does not show that a value was computed.
    /// </summary>
    internal struct DeclinationResult
    {
        public double Declination;
        public string DecChangeYear;
        public string Inclination;
        public string IncChangeYear;
        public HField HIntensity;
        public HField HChangeYear;
        public string VIntensity;
        public string VChangeYear;
        public string TotalIntens;
        public string TotIntensChangeYear;
        public string MinYear;
        public string MaxYear;
        public string MinAltitude;
        public string MaxAltitude;
        public bool HadError;
        public string ErrorMsg;
        /// <summary>
        /// ErrNum defaults to 0, the same as a struct on which no error was ever recorded.
        /// </summary>
        public int ErrNum;
    }

    /// <summary>
    /// Unknown is 0, so a density unit that was never set reads as Unknown.
    /// </summary>
    internal enum DensityUnit
    {
        Unknown = 0,
        DotsInch = 1,
        /// <summary>
        /// DotsCm has no explicit value, so it takes 2 from following DotsInch = 1.
        /// </summary>
        DotsCm
    }

    /// <summary>
    /// Specifies the unit of distance.
    /// </summary>
    [Serializable]
    public enum DistanceUnit
    {
        /// <summary>
        /// Distance specified in meters.
        /// </summary>
        Meter = 0,
        /// <summary>
        /// Distance specified in International Feet (refers to 0.3048 meters).
        /// </summary>
        Feet = 1,
        /// <summary>
        /// Distance specified in kilometers.
        /// </summary>
        Kilometer = 2,
        /// <summary>
        /// Distance specified in statue mile.
        /// </summary>
        Mile = 3,
        /// <summary>
        /// Distance specified in U.S. survey feet (refers to 0.304800609601219 meters).
        /// </summary>
        UsSurveyFeet = 4,
        /// <summary>
        /// Distance specified in yards.
        /// </summary>
        Yard = 5,
        /// <summary>
        /// Distance specified in the international nautical mile (refers to 1852 meters).
        /// </summary>
        NauticalMile = 6,
        /// <summary>
        /// Distance specified in the inch (refers to 0.0254 meters).
        /// </summary>
        Inch = 7,
        /// <summary>
        /// Distance specified in the link (refers to 0.201168 meters).
        /// </summary>
        Link = 8,
        /// <summary>
        /// Distance specified in the chain (refers to 20.1168 meters).
        /// </summary>
        Chain = 9,
        /// <summary>
        /// Distance specified in the pole (refers to 5.0292 meters).
        /// </summary>
        Pole = 10,
        /// <summary>
        /// Distance specified in the rod (refers to 5.0292 meters).
        /// </summary>
        Rod = 11,
        /// <summary>
        /// Distance specified in the furlong (refers to 201.168 meters).
        /// </summary>
        Furlong = 12,
        /// <summary>
        /// Distance specified in the Spanish vara (refers to about 0.835905 meters).
        /// </summary>
        Vara = 13,
        /// <summary>
        /// Distance specified in the Argentine or 1893 French survey arpent (refers to about 34.1882 meters).
        /// </summary>
        Arpent = 14
    }

    /// <summary>
    /// Defines how the exceptions will be handled.
    /// </summary>
    [Serializable]
    public enum DrawingExceptionMode
    {
        /// <summary>
        /// Default option(ThrowException).
        /// </summary>
        Default = 0,
        /// <summary>
        /// The Exception will be throwed.
        /// </summary>
        ThrowException = 1,
        /// <summary>
        /// The Exception will be drawn directly on the map.
        /// </summary>
        DrawException = 2
    }

    /// <summary>
    /// Specifies a combination of font face attributes that were applied to the shape being drawn.
    /// </summary>
    [Serializable, Flags]
    public enum DrawingFontStyles
    {
        /// <summary>
        /// Normal text.
        /// </summary>
        Regular = 1,
        /// <summary>
        /// Bold text.
        /// </summary>
        Bold = 2,
        /// <summary>
        /// Italic text.
        /// </summary>
        Italic = 4,
        /// <summary>
        /// Underlined text.
        /// </summary>
        Underline = 8,
        /// <summary>
        /// Text with a line through it.
        /// </summary>
        Strikeout = 16
    }

    /// <summary>
    /// Defines the unit of measurement for a given page.
    /// </summary>
    [Serializable]
    public enum DrawingGraphicsUnit
    {
        /// <summary>
        /// Specifies the device unit as the unit of measure.
        /// </summary>
        Display = 0,
        /// <summary>
        /// Specifies the inch as the unit of measure.
        /// </summary>
        Inch = 1
    }

    /// <summary>
    /// Enumerates advanced label levels
    /// </summary>
    [Serializable]
    public enum DrawingLevel
    {
        /// <summary>
        /// The Level One drawing
        /// </summary>
        LevelOne,
        /// <summary>
        /// The Level Two drawing
        /// </summary>
        LevelTwo,
        /// <summary>
        /// The Level Three drawing
        /// </summary>
        LevelThree,
        /// <summary>
        /// The Level Four drawing
        /// </summary>
        LevelFour,
        /// <summary>
        /// The Label Level drawing
        /// </summary>
        LabelLevel
    }

    /// <summary>
    /// Defines how the joins between lines, such as in the connecting area between thick lines, should be drawn.
    /// </summary>
    [Serializable]
    public enum DrawingLineJoin
    {
        /// <summary>
        /// Bevel join.
        /// </summary>
        Bevel = 1,
        /// <summary>
        /// Standard miter.
        /// </summary>
        Miter = 0,
        /// <summary>
        /// Specifies a mixture of bevel and no clipping miter.
        /// </summary>
        MiterClipped = 2,
        /// <summary>
        /// Round join.
        /// </summary>
        Round = 3
    }

    /// <summary>
    /// Defines the alignment of the outline of a pen line.
    /// </summary>
    [Serializable]
    public enum DrawingPenAlignment
    {
        /// <summary>
        /// The line is centered on the outline of the shape.
        /// </summary>
        Center = 0,
        /// <summary>
        /// The line is drawn inside the outline of the shape.
        /// </summary>
        Inset = 1,
        /// <summary>
        /// The line is perpendicular.
        /// </summary>
        Left = 2,
        /// <summary>
        /// The line is drawn outside the shape's outline.
        /// </summary>
        Outset = 3,
        /// <summary>
        /// The line is right perpendicular.
        /// </summary>
        Right = 4
    }

    /// <summary>
    /// Defines how drawing will be rendered
    /// </summary>
    [Serializable]
    public enum DrawingQuality
    {
        /// <summary>
        /// Default quality(CanvasSettings).
        /// </summary>
        Default = 0,
        /// <summary>
        /// High quality will be drawn.
        /// </summary>
        HighQuality = 1,
        /// <summary>
        /// High speed rendering process.
        /// </summary>
        HighSpeed = 2,
        /// <summary>
        /// The rendering process will depends on the Canvas Settings.
        /// </summary>
        CanvasSettings = 3
    }

    /// <summary>
    /// This is a struct of plain fields. A default instance has every flag false, ErrMsgOutput null
    /// and ERRNUM 0. HadError is a separate field that nothing here keeps in step with the
    /// individual error flags.
    /// </summary>
    internal struct ERRORMSG
    {
        public bool TooManyModelsErr;
        public bool InvalidFileErr;
        public bool DateOutOfRangeErr;
        public bool DateWithin1YearErr;
        public bool RetrieveDataErr;
        public bool CalcValuesErr;
        public bool FileNotExist;
        public string ErrMsgOutput;
        public bool HadError;
        public int ERRNUM;
    };

    /// <summary>
    /// Encrypt is 0, so a default or unset mode reads as Encrypt.
    /// </summary>
    internal enum EncryptMode
    {
        Encrypt = 0,
        Decrypt = 1
    }

    /// <summary>
    /// The values are implicit: CLIP_LEFT 0, CLIP_MIDDLE 1, CLIP_RIGHT 2. The order of the members
    /// fixes these numbers, and the trailing comma is allowed by C#.
    /// </summary>
    internal enum Enum_Clip_State
    {
        CLIP_LEFT,
        CLIP_MIDDLE,
        CLIP_RIGHT,
    }

    /// <summary>   
    /// Define a list of operators which is a collection of expressions
    /// </summary>   
    [Serializable]
    internal enum ExpressionNodeType
    {
        /// <summary>
        /// Represent an unkown operator.
        /// </summary>
        Unknown,
        /// <summary>
        /// Represent an operator. Node type such as: Or / Not / And, these node types can form a node tree.
        /// </summary>
        Operator,
        /// <summary>
        /// Represent an expression. This expression can be composed in and calculated with another expression.
        /// </summary>
        SingularExpression,
        /// <summary>
        /// Represent a composite expression. Composite expression is combined with at least one expression.
        /// </summary>
        CompositeExpression
    }

    /// <summary>
    /// The values 0 to 2 are explicit. The default value 0 is UNSPECIFIED.
    /// </summary>
    internal enum ExtraSample
    {
        UNSPECIFIED = 0,
        ASSOCALPHA = 1,
        UNASSALPHA = 2
    }

    /// <summary>
    /// Both fields are float, which holds about 7 significant digits. For example, 123.456789 is
    /// stored as about 123.45679, which is coarser than the double fields used in GAUSS.
    /// </summary>
    internal struct FLP
    {
        internal float lam;
        internal float phi;
    }

    /// <summary>
    /// NORTC, NOEOL, BYTEALIGN and WORDALIGN are powers of two that can be combined with |. CLASSIC
    /// is 0, so it contributes nothing to a combination. CLASSF repeats the value 1 of NORTC, so a
    /// test for either one also matches the other.
    /// </summary>
    internal enum FaxMode
    {
        CLASSIC = 0,
        NORTC = 1,
        NOEOL = 2,
        BYTEALIGN = 4,
        WORDALIGN = 8,
        /// <summary>
        /// This has the same value as NORTC. When two members share a value, Enum.ToString does not
        /// specify which of the names it returns.
        /// </summary>
        CLASSF = 1
    }

    /// <summary>
    /// The values 1, 2 and 4 are separate bits, so they can be combined; REDUCEDIMAGE | MASK is 5.
    /// No member is 0, so a value with no bits set names no member.
    /// </summary>
    internal enum FileType
    {
        REDUCEDIMAGE = 1,
        PAGE = 2,
        MASK = 4
    }

    /// <summary>
    /// MSB2LSB is 1 and LSB2MSB follows as 2. No member has the value 0, so default(FillOrder)
    /// names no member.
    /// </summary>
    internal enum FillOrder
    {
        MSB2LSB = 1,
        LSB2MSB
    }

	/// <summary>
	/// All four fields are double. A default instance has every field at 0.
	/// </summary>
	internal struct GAUSS
	{
		internal double C;
		internal double K;
		internal double e;
		internal double ratexp;
	}

    /// <summary>
    /// Defines how the ends of a dash are drawn.
    /// </summary>
    [Serializable]
    public enum GeoDashCap
    {
        /// <summary>
        /// Specifies a square cap that squares off both ends of each dash.
        /// </summary>
        Flat = 0,
        /// <summary>
        /// Specifies a circular cap that rounds off both ends of each dash.
        /// </summary>
        Round = 1,
        /// <summary>
        /// Specifies a triangular cap that points both ends of each dash.
        /// </summary>
        Triangle = 2
    }
}

using System;

namespace DalreNia.CalteTo.Core
{
    internal class GlobalVariable
    { 
        //----------------------------------------------------------------------
        // Global MITAB defines
        //----------------------------------------------------------------------

        //the maximum number of vertices in a plinetype region feature.
        public const int TAB_REGION_PLINE_300_MAX_VERTICES = ((1 << 15) - 1);//32767

        //the maximum number of segments per plinetype region	feature.
        public const int TAB_REGION_PLINE_450_MAX_SEGMENTS = ((1 << 15) - 1); //32767

        //per plinetype region feature
        public const int TAB_REGION_PLINE_450_MAX_VERTICES = ((1 << 20) - 1); //1048575

        // the total number of points is limited to 1048576, or 2**20, in theory.
        // But that really includes dupes (as in border between adjacent regions).  However, in
        // practice there does seem to be a limit on the number of unique points somewhere around
        // 1048576.  (Though I haven't been able to pin it down.)
        // Creating an .NTF out of this and then converting back to .mif will bring the total closer
        // to what is expected for 1048576.
        public const int TAB_MULTIPOINT_650_MAX_VERTICES = ((1 << 20)); //1048576
        //----------------------------------------------------------------------
        // Misc. constants
        //----------------------------------------------------------------------
        public const double PI = 3.14159265358979323846;
        //Special field indices
        public const int SPF_FID = 0;
        /// <summary>
        /// These indices are offsets past the regular field count. Special field k is addressed as
        /// GetFieldCount() + k, so a feature with 5 fields exposes its FID at index 5 and its WKT
        /// at index 8.
        /// </summary>
        public const int SPF_OGR_GEOMETRY = 1;
        public const int SPF_OGR_STYLE = 2;
        public const int SPF_OGR_GEOM_WKT = 3;
        /// <summary>
        /// This equals the number of SPF_ indices above and must grow with them.
        /// </summary>
        public const int SPECIAL_FIELD_COUNT = 4;

        /// <summary>
        /// These integer codes follow the same order as the OGRErr enum that is returned by
        /// OGRFeature.
        /// </summary>
        public const int OGRERR_NONE = 0; /** Success */
        public const int OGRERR_NOT_ENOUGH_DATA = 1; /** Not enough data to deserialize */
        public const int OGRERR_NOT_ENOUGH_MEMORY = 2; /** Not enough memory */
        public const int OGRERR_UNSUPPORTED_GEOMETRY_TYPE = 3; /** Unsupported geometry type */
        public const int OGRERR_UNSUPPORTED_OPERATION = 4; /** Unsupported operation */
        public const int OGRERR_CORRUPT_DATA = 5; /** Corrupt data */
        public const int OGRERR_FAILURE = 6; /** Unspecified error */
        public const int OGRERR_UNSUPPORTED_SRS = 7; /** Unsupported SRS */

        /// <summary>
        /// New features start with this id so they do not collide with the numeric ids of features
        /// already stored when appended to an existing file.
        /// </summary>
        public const int OGRNullFID = -1; //!< Null feature identifier
        public const int OGRUnsetMarker = -21121;

        /// <summary>
        /// These OFT values are plain ints kept beside the OGRFieldType enum used by OGRFeature;
        /// they must stay numerically in step with it wherever the two are mixed.
        /// </summary>
        public const int OFTInteger = 0; //!< Simple 32bit integer
        public const int OFTIntegerList = 1;    //!< List of 32bit integers
        public const int OFTReal = 2;   //!< Double Precision floating point
        public const int OFTRealList = 3;   //!< List of doubles
        public const int OFTString = 4;  //!< String of ASCII chars
        public const int OFTStringList = 5;  //!< Array of strings
        public const int OFTWideString = 6;  //!< deprecated
        public const int OFTWideStringList = 7;  //!< deprecated
        public const int OFTBinary = 8;  //!< Raw Binary data
        public const int OFTDate = 9;    //!< Date
        public const int OFTTime = 10;    //!<Time
        public const int OFTDateTime = 11;    //!< Date and Time
        //----------------------------------------------------------------------
        //tool definition struct identifier
        //----------------------------------------------------------------------
        public const int TABMAP_TOOL_PEN = 0x1;
        public const int TABMAP_TOOL_BRUSH = 0x2;
        public const int TABMAP_TOOL_FONT = 0x3;
        public const int TABMAP_TOOL_SYMBOL = 0x4;

        //----------------------------------------------------------------------
        // Geometry object types... used in the TABGeom type
        //----------------------------------------------------------------------
        public const int TAB_GEOM_NONE = 0x000;

        /// <summary>
        /// Types ending in _C are the compressed-coordinate form of the type that follows them.
        /// Version detection relies on the numeric order of these codes, so existing values must
        /// not be renumbered.
        /// </summary>
        public const int TAB_GEOM_SYMBOL_C = 0x001;/*point w/ custom symbol selected in symbol opts.*/
        public const int TAB_GEOM_SYMBOL = 0x002;/*symbol from parent symbol list.*/
        public const int TAB_GEOM_LINE_C = 0x004;/*4 bytes = 1 vertex.*/
        public const int TAB_GEOM_LINE = 0x005;
        public const int TAB_GEOM_PLINE_C = 0x007;/**225 vertices per line max.*/
        public const int TAB_GEOM_PLINE = 0x008;
        public const int TAB_GEOM_ARC_C = 0x00A;
        public const int TAB_GEOM_ARC = 0x00B;
        public const int TAB_GEOM_REGION_C = 0x00D;
        public const int TAB_GEOM_REGION = 0x00E;
        public const int TAB_GEOM_TEXT_C = 0x010;/*text info, bbox coords, and text*/
        public const int TAB_GEOM_TEXT = 0x011;
        public const int TAB_GEOM_RECT_C = 0x013;
        public const int TAB_GEOM_RECT = 0x014;
        public const int TAB_GEOM_ROUNDRECT_C = 0x016; /* same as rect */
        public const int TAB_GEOM_ROUNDRECT = 0x017;
        public const int TAB_GEOM_ELLIPSE_C = 0x019;
        public const int TAB_GEOM_ELLIPSE = 0x01A;
        public const int TAB_GEOM_MULTIPLINE_C = 0x025;
        public const int TAB_GEOM_MULTIPLINE = 0x026;
        public const int TAB_GEOM_FONTSYMBOL_C = 0x028;
        public const int TAB_GEOM_FONTSYMBOL = 0x029;
        public const int TAB_GEOM_CUSTOMSYMBOL_C = 0x02B;
        public const int TAB_GEOM_CUSTOMSYMBOL = 0x02C;
        /// <summary>
        /// TAB_GEOM_GET_VERSION compares against this code: every type below it is treated as
        /// version 300.
        /// </summary>
        public const int TAB_GEOM_V450_REGION_C = 0x02E;
        public const int TAB_GEOM_V450_REGION = 0x02F;
        public const int TAB_GEOM_V450_MULTIPLINE_C = 0x031;
        public const int TAB_GEOM_V450_MULTIPLINE = 0x032;
        /// <summary>
        /// TAB_GEOM_GET_VERSION compares against this code: types from the V450 region up to here
        /// are version 450.
        /// </summary>
        public const int TAB_GEOM_MULTIPOINT_C = 0x034;
        public const int TAB_GEOM_MULTIPOINT = 0x035;
        public const int TAB_GEOM_COLLECTION_C = 0x037;
        public const int TAB_GEOM_COLLECTION = 0x038;
        /// <summary>
        /// TAB_GEOM_GET_VERSION compares against this code: types from multipoint up to here are
        /// version 650, and this one and all later types are version 800.
        /// </summary>
        public const int TAB_GEOM_UNKNOWN1_C = 0x03A; /* A0 XX XX XX */
        public const int TAB_GEOM_UNKNOWN1 = 0x03B; /* A1 XX XX XX */
        public const int TAB_GEOM_V800_REGION_C = 0x03D;
        public const int TAB_GEOM_V800_REGION = 0x03E;
        public const int TAB_GEOM_V800_MULTIPLINE_C = 0x040;
        public const int TAB_GEOM_V800_MULTIPLINE = 0x041;
        public const int TAB_GEOM_V800_MULTIPOINT_C = 0x043;
        public const int TAB_GEOM_V800_MULTIPOINT = 0x044;
        public const int TAB_GEOM_V800_COLLECTION_C = 0x046;
        public const int TAB_GEOM_V800_COLLECTION = 0x047;
        //----------------------------------------------------------------------
        // Block types... used in TABRawBinBlock
        //----------------------------------------------------------------------
        public const int TAB_RAWBIN_BLOCK = -1;  /* Used internally by TABRawBinBlock. */

        /// <summary>
        /// The header block is recognised by its file offset rather than by this value; the factory
        /// in GlobalFunction builds a header block for offset 0 whatever the first byte holds.
        /// </summary>
        public const int TABMAP_HEADER_BLOCK = 0;    /* Map Header block       */
        public const int TABMAP_INDEX_BLOCK = 1;     /* Map Index block        */
        public const int TABMAP_OBJECT_BLOCK = 2;    /* Map Objects block      */
        public const int TABMAP_COORD_BLOCK = 3;     /* Map Coordinates block  */
        public const int TABMAP_GARB_BLOCK = 4;      /* Old deleted Obj. block */
        public const int TABMAP_TOOL_BLOCK = 5;
        /// <summary>
        /// Code that validates a block type read from a file can compare against this upper bound,
        /// so it must be raised whenever a higher block type is added above.
        /// </summary>
        public const int TABMAP_LAST_VALID_BLOCK_TYPE = 5; /* Set to highest block type */
        //----------------------------------------------------------------------
        // Various constants
        //----------------------------------------------------------------------

        /*
         * DO NOT CHANGE the values of any of these #defines unless you know
         * exactly what you're doing.  Many core functions assume these values!
         */
        /* .MAP Header block */
        public const int HDR_MAGIC_COOKIE = 42424242;
        /// <summary>
        /// The header values below are relied on by code that reads and writes .MAP blocks and must
        /// not be changed on their own.
        /// </summary>
        public const int HDR_VERSION_NUMBER = 500;
        /// <summary>
        /// Every .MAP block is this many bytes, so block offsets are multiples of 512.
        /// </summary>
        public const int HDR_DATA_BLOCK_SIZE = 512;
        public const int HDR_DEF_ORG_QUADRANT = 1;
        public const int HDR_DEF_REFLECTXAXIS = 0;

        //The first byte of object data blocks contains the length of the object
        //to follow (including type but not the "size" byte). 
        //To facilitate finding the length of an object, a "length array" is
        //declared on this number of entries follows:
        public const int HDR_OBJ_LEN_ARRAY_SIZE = 73; // IMPORTANT: Keep this value updated if gabyObjLenArray changes!

        //Different products use different scales for the .MAP file coordinates.
        //The scale value stored in the .MAP file header is a normalized value
        //of the desired scale precision... i.e. entries that are relative to 
        //the header are written as an integer value that should be divided by
        //the actual scale value defined in the header block to obtain the true 
        //relative position.
        public const double TAB_MAX_ENTRIES_INDEX_BLOCK = 25.4;

        //----------------------------------------------------------------------
        // Length of the object inside an object block
        // g_nObjLenArray[i] contains the length in bytes, not including the 1st 
        // byte of object ID, of the object with ID==i, unless the length is
        // undetermined, in which case 0 is put in the array.
        //----------------------------------------------------------------------
        public byte[] gabyObjLenArray = new byte[]{0,
            10, 14, 21,   14, 22, 27,   162, 166, 171,
            26, 42, 47,   165, 169, 181,   167, 181, 217,
            15, 23, 35,   19, 31, 43,   15, 23, 35,
            79, 87, 99,   156, 164, 169,   160, 168, 173,
            164, 168, 173,   22, 26, 57,   13, 17, 55,
            165, 169, 181,   164, 168, 173,   178, 182, 220,
            189, 189, 244,   43, 47, 85,   200, 204, 216,
            199, 203, 208,   211, 215, 253,   194, 194, 249
        };
    
        //----------------------------------------------------------------------
        // Objects definitions to be used as defaults for objects that require
        // a pen, brush, etc... when writing a new object of that type to
        // the file without explicitly specifing a tool.
        //----------------------------------------------------------------------
        public static readonly TABFontDef MITAB_FONT_DEFAULT = new TABFontDef(0, "Arial");
        /// <summary>
        /// These defaults are shared static instances, so any change to one is seen by every object
        /// that falls back to it.
        /// </summary>
        public static readonly TABBrushDef MITAB_BRUSH_DEFAULT = new TABBrushDef(0, 1, 0, 0, 0xFFFFFF);
        public static readonly TABPenDef MITAB_PEN_DEFAULT = new TABPenDef(0, 1, 2, 0, 0);
        public static readonly TABSymbolDef MITAB_SYMBOL_DEFAULT = new TABSymbolDef(0, 35, 12, 0, 0);
    }
}

using System;
using System.Diagnostics;
using System.Globalization;

using  System.IO;
using  System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Table of reference ellipsoids read from the embedded ellips.dat when constructed. Every
    /// query returns a bit mask of the error codes below, zero on success, and hands its result
    /// back through out parameters. Ellipsoid indices are one-based.
    /// </summary>
    internal class Ellipse
    {
        #region Error Codes

        // no error
        internal const uint ELLIPSE_NO_ERROR = 0x0000;
        // could not open ellipsoid file 
        internal const uint ELLIPSE_FILE_OPEN_ERROR = 0x0001;
        // unable to initialize table
        internal const uint ELLIPSE_INITIALIZE_ERROR = 0x0002;
        // too many ellipsoids defined
        internal const uint ELLIPSE_TABLE_OVERFLOW_ERROR = 0x0004;
        // ellipse table not initialized
        internal const uint ELLIPSE_NOT_INITIALIZED_ERROR = 0x0008;
        // ellipsoid index out of bounds
        internal const uint ELLIPSE_INVALID_INDEX_ERROR = 0x0010;
        // ellipsoid code not valid
        internal const uint ELLIPSE_INVALID_CODE_ERROR = 0x0020;
        // Semi-Major axis parameter out of bounds
        internal const uint ELLIPSE_A_ERROR = 0x0040;
        // Inverse Flattening parameter out of bounds
        internal const uint ELLIPSE_INV_F_ERROR = 0x0080;
        // entry is already in table
        internal const uint ELLIPSE_IN_USE_ERROR = 0x0100;
        // attempted to overwrite a builtin ellipsoid
        internal const uint ELLIPSE_NOT_USERDEF_ERROR = 0x0200;

        #endregion

        #region Constants

        // max number of ellipsoids to read in
        private const long MAX_ELLIPSOIDS = 32;
        // 2 character string + terminating character
        private const long ELLIPSOID_CODE_LENGTH = 3;
        // 30 character string + terminating character
        private const long ELLIPSOID_NAME_LENGTH = 30;
        // holds one line of the ellipsoids file
        private const long ELLIPSOID_BUF = 90;
        // holds name of ellipsoids file
        private const long FILENAME_LENGTH = 128;
        /// <summary>
        /// Flags are longs compared by value against Ellipsoid_Initialized and User_Defined.
        /// </summary>
        private const long FALSE = 0;
        private const long TRUE = 1;
        // WGS 84 Code
        private const string WGS84_Ellipsoid_Code = "WE";
        // WGS 72 Code
        private const string WGS72_Ellipsoid_Code = "WD";

        #endregion

        #region Global Variables

        /// <summary>
        /// One ellipsoid per row. Recp_F holds 1/f: for example, 300 stands for a flattening of
        /// about 0.0033333.
        /// </summary>
        private struct Ellipsoid_Table_Row
        {
            internal string Name;       /* ellipsoid name */
            internal string Code;       /* 2-character abbreviation */
            internal double A;          /* semi-major axis (meters) */
            internal double B;          /* semi-minor axis (meters) */
            internal double Recp_F;     /* reciprocal of flattening */
            internal long User_Defined; /* TRUE if user defined, FALSE if built in */
        }
        /// <summary>
        /// Fixed capacity of MAX_ELLIPSOIDS rows. Number_of_Ellipsoids tells how many are filled.
        /// </summary>
        private Ellipsoid_Table_Row[] Ellipsoid_Table = new Ellipsoid_Table_Row[MAX_ELLIPSOIDS];/* holds data on available ellipsoids */
        /// <summary>
        /// Both indices are one-based, as returned by _Ellipsoid_Index, and stay 0 until a lookup
        /// succeeds. The WGS queries subtract one to reach the row.
        /// </summary>
        private long WGS84_Index = 0;       /* holds index of WGS 84 */
        private long WGS72_Index = 0;       /* holds index of WGS 72 */
        private long Number_of_Ellipsoids = 0;/* holds number of ellipsoid in the table */
        private long Ellipsoid_Initialized = 0;/* initialization flag */

        #endregion

        public Ellipse()
        {
            // A failure is only written to debug output, and the object is still built. If the
            // load failed, later queries report ELLIPSE_NOT_INITIALIZED_ERROR.
            long Error_Code = _Initialize_Ellipsoids();
            if (Error_Code != ELLIPSE_NO_ERROR) Debug.WriteLine("construct Ellipse fail!");
        }

        private void _Assign_Ellipsoid_Row(out Ellipsoid_Table_Row destination, Ellipsoid_Table_Row source)
        {
            destination.Name = source.Name;
            destination.Code = source.Code;
            destination.A = source.A;
            destination.B = source.B;
            destination.Recp_F = source.Recp_F;
            destination.User_Defined = source.User_Defined;
        }

        internal long _Initialize_Ellipsoids()
        {
            // Function: Initialize/read the ellipsoids file ELLIPS.DAT
            long Temp_Index = 0; /* used to fill in correct table index */
            long Error_Code = ELLIPSE_NO_ERROR;/* initialize error code to no error */
            StreamReader File = null;

            Assembly assembly = this.GetType().Assembly;
            // The name must match the embedded resource name exactly. If it is not found, the
            // method returns ELLIPSE_FILE_OPEN_ERROR and the table stays uninitialized.
            Stream stream = assembly.GetManifestResourceStream("DalreNia.CalteTo.Resources.ellips.dat");
            if (stream == null)
            {
                return ELLIPSE_FILE_OPEN_ERROR;
            }
            File = new StreamReader(stream);
            // Each line is fixed-width: name in columns 0-29, one separator, 2-character code at
            // 31, then semi-major axis at 34 (12 wide), semi-minor axis at 46 (12 wide) and
            // reciprocal flattening at 58 (14 wide). A line shorter than 72 characters throws
            // ArgumentOutOfRangeException. Numbers are parsed with the invariant culture.
            while (File.Peek() != -1 && Error_Code == ELLIPSE_NO_ERROR)
            {
                string Ellipsoid_Data;           /* holds one line of ellipsoids file information */
                int Position = 0;

                /* read one line of the ellipsoids file */
                Ellipsoid_Data = File.ReadLine();
                /* load data into temporary row in Ellipsoid_Table */
                Ellipsoid_Table[Temp_Index].Name = Ellipsoid_Data.Substring(Position, (int)ELLIPSOID_NAME_LENGTH).Trim();
                // The +1 skips the separator column after the name. The code width is
                // ELLIPSOID_CODE_LENGTH - 1 because that constant counts a terminator.
                Position = (int)(Position + ELLIPSOID_NAME_LENGTH + 1);
                Ellipsoid_Table[Temp_Index].Code = Ellipsoid_Data.Substring(Position, (int)ELLIPSOID_CODE_LENGTH - 1).Trim();
                Position = (int)(Position + ELLIPSOID_CODE_LENGTH);
                Ellipsoid_Table[Temp_Index].A = Convert.ToDouble(Ellipsoid_Data.Substring(Position, 12).Trim(), CultureInfo.InvariantCulture);
                Position += 12;
                Ellipsoid_Table[Temp_Index].B = Convert.ToDouble(Ellipsoid_Data.Substring(Position, 12).Trim(), CultureInfo.InvariantCulture);
                Position += 12;
                Ellipsoid_Table[Temp_Index].Recp_F = Convert.ToDouble(Ellipsoid_Data.Substring(Position, 14).Trim(), CultureInfo.InvariantCulture);
                // Every row read from the resource counts as built-in.
                Ellipsoid_Table[Temp_Index].User_Defined = FALSE;
                /* get next ellipsoid */
                Temp_Index++;
                /* check to see if the maximum number of ellipsoids has been reached */
                if (Temp_Index >= MAX_ELLIPSOIDS && File.Peek() != -1)
                {
                    /* error message -- ellipse table size overflow */
                    Error_Code |= ELLIPSE_TABLE_OVERFLOW_ERROR;
                    /* exit while loop */
                    break;
                }
            }/* End of WHILE Loop that reads ELLIPS.DAT */
            File.Close();
            // Rows read so far. This is reset to zero below if the loop ended on an error.
            Number_of_Ellipsoids = Temp_Index;
            /* check for error condition in while loop */
            if (Error_Code != ELLIPSE_NO_ERROR)
            {
                /* set flag to indicate table is not initialized */
                Ellipsoid_Initialized = FALSE;
                /* set number of ellipsoids to zero */
                Number_of_Ellipsoids = 0;
            }
            else
                Ellipsoid_Initialized = TRUE;
            /* get indices of default ellipsoids */
            if (_Ellipsoid_Index(WGS84_Ellipsoid_Code, out WGS84_Index) != 0)
                Error_Code |= ELLIPSE_INITIALIZE_ERROR;
            // Each failed lookup ORs in the same bit, so one or both missing codes give a single
            // ELLIPSE_INITIALIZE_ERROR. The table stays marked initialized.
            if (_Ellipsoid_Index(WGS72_Ellipsoid_Code, out WGS72_Index) != 0)
                Error_Code |= ELLIPSE_INITIALIZE_ERROR;
            /* Function Complete */
            return (Error_Code);
        }/* End of ELLIPSE_InitializeEllipsoids */

        /// Outside call for Number_of_Ellipsoids
        internal long _Ellipsoid_Count(out long Count)
        {
            /* Function: Return number of ellipsoids in table. */
            long Error_Code = ELLIPSE_NO_ERROR; /* initialize error code to no error */
            // Count is filled even when the table is not initialized. After a failed load it is
            // zero.
            Count = 0;

            /* check initialization flag */
            if (Ellipsoid_Initialized != TRUE)
                /* error message */
                Error_Code |= ELLIPSE_NOT_INITIALIZED_ERROR;
            /* return number of ellipsoids */
            Count = Number_of_Ellipsoids;
            /* function complete */
            return (Error_Code);
        }/* end of _Ellipsoid_Count */

        ///  Outside call for Ellipse Index
        internal long _Ellipsoid_Index(string Code, out long Index)
        {
            string Ellip;                       /* temporary variable */
            long Error_Code = ELLIPSE_NO_ERROR;        /* initialize error code to no error */
            long K = 0;                    /* counter */
            // Index stays 0 on failure. On success it is the one-based position K + 1. Only the
            // input is upper-cased, so codes in the table must be stored in upper case to match.
            // The comparison is ordinal.
            Index = 0;

            if (Ellipsoid_Initialized == TRUE)
            {
                /* convert input to upper case for comparison */
                Ellip = Code.ToUpper();
                /* keep getting index until match is found or no more ellipsoids */
                while ((K < Number_of_Ellipsoids) && (Ellip != Ellipsoid_Table[K].Code))
                {
                    // Linear scan; if codes repeat, the first match wins.
                    K++;
                }
                /* check for failed search -- invalid ellipsoid code */
                if ((K >= Number_of_Ellipsoids) || (Ellip != Ellipsoid_Table[K].Code))
                    Error_Code |= ELLIPSE_INVALID_CODE_ERROR;
                else           /* setup return value */
                    Index = K + 1;
            }
            else
            {
                /* error message */
                Error_Code |= ELLIPSE_NOT_INITIALIZED_ERROR;
            }
            return (Error_Code);
        }/* End of _Ellipsoid_Index */

        /// Outside call for Ellipse Name
        internal long _Ellipsoid_Name(long Index, out string Name)
        {
            long Error_Code = ELLIPSE_NO_ERROR;
            Name = "";
            if (Ellipsoid_Initialized == TRUE)
            {
                // Valid indices run from 1 to Number_of_Ellipsoids and map to row Index - 1.
                if ((Index < 1) || (Index > Number_of_Ellipsoids))
                    Error_Code |= ELLIPSE_INVALID_INDEX_ERROR;
                else
                    Name = Ellipsoid_Table[Index - 1].Name;
            }
            else
                Error_Code |= ELLIPSE_NOT_INITIALIZED_ERROR;
            return (Error_Code);
        }/* End of _Ellipsoid_Name */


        /// Outside call for Ellipse Code
        internal long _Ellipsoid_Code(long Index, out String Code)
        {
            // Function: Returns Ellipsoid Code from given Index
            long Error_Code = ELLIPSE_NO_ERROR;
            Code = "";
            if (Ellipsoid_Initialized == TRUE)
            {
                if ((Index < 1) || (Index > Number_of_Ellipsoids))
                    Error_Code |= ELLIPSE_INVALID_INDEX_ERROR;
                else
                    Code = Ellipsoid_Table[Index - 1].Code;
            }
            else
                Error_Code |= ELLIPSE_NOT_INITIALIZED_ERROR;
            return (Error_Code);
        }/* End of _Ellipsoid_Code */

        /// Outside call for Ellipse Parameters
        internal long _Ellipsoid_Parameters(long Index, out double a, out double f)
        {
            // Function: Returns Ellipsoid Information From Index 
            long Error_Code = ELLIPSE_NO_ERROR;        /* initialize error code to no error */
            a = 0.0e0;
            f = 0.0e0;

            if (Ellipsoid_Initialized == TRUE)
            {
                if ((Index < 1) ||
                    (Index > Number_of_Ellipsoids))
                {
                    Error_Code |= ELLIPSE_INVALID_INDEX_ERROR;
                }
                else
                {
                    a = Ellipsoid_Table[Index - 1].A;
                    // Flattening comes from the stored reciprocal. Example: 300 gives about
                    // 0.0033333. A zero reciprocal gives infinity, not an exception.
                    f = 1.0e0 / Ellipsoid_Table[Index - 1].Recp_F;
                }
            }
            else
                Error_Code |= ELLIPSE_NOT_INITIALIZED_ERROR;

            return (Error_Code);
        }/* End of _Ellipsoid_Parameters */

        
        // Outside call for Ellipse Eccentricity Squared by Index
        internal long _Ellipsoid_Eccentricity2(long Index, out Double e2)
        {
            // Function: Returns Ellispoid Eccentricity Squared by User Index
            double f;               /* flattening */
            long Error_Code = ELLIPSE_NO_ERROR;        /* error code - zero unless error occurs */
            e2 = 0.0e0;

            if (Ellipsoid_Initialized == TRUE)
            {
                if ((Index < 1) ||
                    (Index > Number_of_Ellipsoids))
                {
                    Error_Code |= ELLIPSE_INVALID_INDEX_ERROR;
                }
                else
                {
                    f = 1.0e0 / Ellipsoid_Table[Index - 1].Recp_F;
                    // e² = 2f - f². Example: f = 0.0033333 gives e² of about 0.0066556.
                    e2 = 2.0e0 * f - f * f;
                }
            }
            else
                Error_Code |= ELLIPSE_NOT_INITIALIZED_ERROR;
            return (Error_Code);
        }/* End of _Ellipsoid_Eccentricity2 */

        // Outside call for WGS84 Parameters
        internal long _WGS84_Parameters(out double a, out double f)
        {
            // Function: Returns WGS 84 Ellispoid Parameters
            long Error_Code = ELLIPSE_NO_ERROR;/* error code - zero unless error occurs */
            a = 0.0e0;
            f = 0.0e0;

            if (Ellipsoid_Initialized == TRUE)
            {
                // Row WGS84_Index - 1, because the stored index is one-based.
                a = Ellipsoid_Table[WGS84_Index - 1].A;
                f = 1.0 / Ellipsoid_Table[WGS84_Index - 1].Recp_F;
            }
            else
                Error_Code |= ELLIPSE_NOT_INITIALIZED_ERROR;
            return (Error_Code);
        }/* End of _WGS84_Parameters */

        // Outside call for WGS84 ellipsoid eccentricity squared
        internal long _WGS84_Eccentricity2(out double e2)
        {
            // Function: Returns WGS 84 Ellispoid Eccentricity Squared
            double f;               /* flattening */
            long Error_Code = ELLIPSE_NO_ERROR;/* error code - zero unless error occurs */
            e2 = 0.0e0;
            /* check initialization flag */
            if (Ellipsoid_Initialized == TRUE)
            {
                f = 1.0 / Ellipsoid_Table[WGS84_Index - 1].Recp_F;
                e2 = 2.0e0 * f - f * f;
            }
            else
                Error_Code |= ELLIPSE_NOT_INITIALIZED_ERROR;
            /* function complete */
            return (Error_Code);
        }/* End of _WGS84_Eccentricity2 */

        // Outside call for WGS72 Parameters
        internal long _WGS72_Parameters(out double a, out double f)
        {
            // Function: Returns WGS 72 Ellipsoid Parameters
            long Error_Code = ELLIPSE_NO_ERROR;        /* error code - zero unless error occurs */
            a = 0.0e0;
            f = 0.0e0;

            if (Ellipsoid_Initialized == TRUE)
            {
                // Row WGS72_Index - 1, because the stored index is one-based.
                a = Ellipsoid_Table[WGS72_Index - 1].A;
                f = 1.0e0 / Ellipsoid_Table[WGS72_Index - 1].Recp_F;
            }
            else
                Error_Code |= ELLIPSE_NOT_INITIALIZED_ERROR;
            return (Error_Code);
        }/* End of _WGS72_Parameters */

        // Outside call for WGS72 Eccentricity Squared
        internal long _WGS72_Eccentricity2(out double e2)
        {
            // Function: Returns WGS 72 ellispoid eccentricity squared
            double f;               /* flattening */
            long Error_Code = ELLIPSE_NO_ERROR;        /* error code - zero unless error occurs */
            e2 = 0.0e0;

            if (Ellipsoid_Initialized == TRUE)
            {
                f = 1.0 / Ellipsoid_Table[WGS72_Index - 1].Recp_F;
                e2 = 2.0e0 * f - f * f;
            }
            else
                Error_Code |= ELLIPSE_NOT_INITIALIZED_ERROR;
            return (Error_Code);
        }/* End of _WGS72_Eccentricity2 */

    }/* End of ELLIPSE Package*/


}

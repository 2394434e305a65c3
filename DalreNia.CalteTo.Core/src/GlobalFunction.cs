using System;
using System.IO;

namespace DalreNia.CalteTo.Core
{
    internal class GlobalFunction:GlobalVariable
    {
        //----------------------------------------------------------------------
        // TABCreateMAPBlockFromFile()
        //
        // Create a map block from a region in a .MAP file
        // 
        //
        // Return a new TABMAP...Block object or NULL if the object could not
        // be created for any reason.
        //----------------------------------------------------------------------
        public static TABRawBinBlock TABCreateMAPBlockFromFile(FileStream fsSrc, int nOffset, int nSize, bool bHardBlockSize, TABAccess eAccessMode)
        {
            TABRawBinBlock poBlock = null;
            byte[] pabyBuf;

            // A zero size would allocate an empty buffer and the pabyBuf[0] type test below would
            // then fail, so it is rejected before any read.
            if (fsSrc == null || nSize == 0)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrorClass.CPLErrorNumber.CPLE_AssertionFailed, "TABCreateMAPBlockFromFile(): Assertion Failed!");
                return null;
            }

            /*-----------------------------------------------------------------
             * First, read the data from the file...
             *----------------------------------------------------------------*/
            pabyBuf = new byte[nSize];

            // A short read counts as a failure, so a block that ends past the end of the file is
            // never built from a partly filled buffer.
            if (CPLVSISimple.VSIFSeek(fsSrc, nOffset, 0) != 0 ||
                nSize != CPLVSISimple.VSIFRead(pabyBuf, 1, nSize, fsSrc))
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrorClass.CPLErrorNumber.CPLE_FileIO, "TABCreateMAPBlockFromFile() failed reading {0} bytes at offset {1}.", nSize, nOffset);
                pabyBuf = null;
                return null;
            }

            /*-----------------------------------------------------------------
             * Create the appropriate mapinfo block.
             * First, create a TABMAP...Block of the appropriate type, then
             * initialize it from the data in pabyBuf.
             *----------------------------------------------------------------*/
            if (nOffset == 0)
            {
                poBlock = new TABMAPHeaderBlock(TABAccess.TABRead);
            }
            else
            {
                // For other blocks the first byte holds the block type. An unrecognised value,
                // such as the garbage block type, falls back to a raw block that honours
                // bHardBlockSize.
                switch (pabyBuf[0])
                {
                    case TABMAP_INDEX_BLOCK:
                        poBlock = new TABMAPIndexBlock(eAccessMode);
                        break;
                    case TABMAP_OBJECT_BLOCK:
                        poBlock = new TABMAPObjectBlock(eAccessMode);
                        break;
                    case TABMAP_COORD_BLOCK:
                        poBlock = new TABMAPCoordBlock(eAccessMode);
                        break;
                    case TABMAP_TOOL_BLOCK:
                        poBlock = new TABMAPToolBlock(eAccessMode);
                        break;
                    default:
                        poBlock = new TABRawBinBlock(eAccessMode, bHardBlockSize);
                        break;
                }
            }

            // Buffer size and data size are both nSize because the whole buffer was filled by the
            // read. On failure the partly set up block is dropped and null is returned.
            if (poBlock.InitBlockFromData(pabyBuf, nSize, nSize,
                                       false, fsSrc, nOffset) != 0)
            {
                poBlock = null;
            }

            return poBlock;
        }
         
        //----------------------------------------------------------------------
        // strlen(char[] charArray) 
        // C# does not have function of strlen; I write this function instead of
        // the C function,it  can calculate the number of bytes of the char array.
        //----------------------------------------------------------------------
        public static int strlen(char[] charArray) 
        {
            int m = 0;
            for (m = 0; m < charArray.Length; m++) 
            {
                if (charArray[m] == '\0') 
                {
                    break;
                }
            }
            return m;
        }

 
         
        //----------------------------------------------------------------------
        // strstr(char[] ,char[] ) 
        // C# does not have function of strstr;I write this function instead of
        // the C function.return a pointer to the found subchar array from char array
        //---------------------------------------------------------------------- 
        public static char[] strstr(char[] szCharSet,char[] szCharSetToBeFound) 
        {
            string firstString = new string(szCharSet);
            string secondString = new string(szCharSetToBeFound);
            int strIndex = firstString.IndexOf(secondString);
            if (strIndex == -1) 
            {
                return null;
            }
            else 
            {
                char[] returnbuffer = firstString.Substring(strIndex).ToCharArray();
                return returnbuffer;
            }
        }


        //----------------------------------------------------------------------
        // strtol16(char[] ) 
        // C# does not have function of strtol16;I write this function instead of
        // the C function.Convert a hexadecimal number into int.
        //---------------------------------------------------------------------- 
        public static int strtol16(char[] numCharArray)
        {
            string charString;
            string resultNum;
            string strNumber;
            charString = new string(numCharArray);
            resultNum = "";
            strNumber = "";
            while (charString.Length > 0)
            {
                resultNum = charString.Substring(0,2);
                strNumber += resultNum;
                charString = charString.Substring(2,charString.Length-2);
            }

            int dblResult = int.Parse(strNumber, System.Globalization.NumberStyles.HexNumber);
            return dblResult;
        }
 
        //----------------------------------------------------------------------
        // TAB_GEOM_GET_VERSION()
        //
        // Get the version of the Map/Info tables based on the geometry type.
        // Basically, the version was not encoded in the file header before v450
        // so we need to look at the geometry type to retrieve this information.
        //----------------------------------------------------------------------
        public static int TAB_GEOM_GET_VERSION(int nGeomType)
        {
            if (nGeomType < TAB_GEOM_V450_REGION_C)
                return 300;
            else if (nGeomType < TAB_GEOM_MULTIPOINT_C)
                return 450;
            else if (nGeomType < TAB_GEOM_UNKNOWN1_C)
                return 650;
            else
                return 800;
        }

        //----------------------------------------------------------------------
        // TAB_REGION_PLINE_REQUIRES_V800()
        //
        // Check if a region/pline needs nSegments or numVertices that exceeds the
        // old V450 limits.
        // Indicates if switching to V800 will be required.
        //----------------------------------------------------------------------
        public static bool TAB_REGION_PLINE_REQUIRES_V800(int numSegments,
                                 int umVerticesTotal)
        {
            if (numSegments > TAB_REGION_PLINE_450_MAX_SEGMENTS ||
                numSegments * 3 + umVerticesTotal > TAB_REGION_PLINE_450_MAX_VERTICES)
                return true;
            else
                return false;
        }

        //----------------------------------------------------------------------
        // ROUND_INT()
        //
        // Round and convert double to int.
        //----------------------------------------------------------------------
        public static int ROUND_INT(double dX)
        {
            return (int)((dX < 0) ? (dX - 0.5) : (dX + 0.5));
        }

        //----------------------------------------------------------------------
        // Colors : these macros work on a color stored in format 0x00FFFFFF 
        // (also the format used by TABRGB() macro)
        //----------------------------------------------------------------------
        public static byte COLOR_R(int color)
        {
            byte m=(byte)(((color) & 0xFF0000) / 0x10000);
            return m;
        }
        public static byte COLOR_G(int color)
        {
            byte m=(byte)(((color) &  0xFF00) / 0x100);
            return m;
        }
        public static byte COLOR_B(int color)
        {
            byte m=(byte)((color) &   0xFF);
            return m;
        }

        //----------------------------------------------------------------------
        // strEQUALN(const char[],const char[],int ) 
        // C# does not have function of strEQUALN;I write this function instead of
        // the C function.
        //---------------------------------------------------------------------- 
        public static bool EQUALN(string charArray1, string charArray2, int count)
        {
            string string1 = charArray1;
            string string2 = charArray2;
            if (charArray1.Length > count) { string1 = charArray1.Substring(0, count); }
            if (charArray2.Length > count) { string2 = charArray2.Substring(0, count); }
            if (System.String.Compare(string1, string2, true) == 0) { return true; }
            else
            { return false; }
        } 

        //----------------------------------------------------------------------
        // strEQUAL(const char[],const char[]) 
        // C# does not have function of strEQUAL;I write this function instead of
        // the C function.
        //----------------------------------------------------------------------
        public static bool EQUAL(string charArray1, string charArray2)
        {
            if (System.String.Compare(charArray1, charArray2, true) == 0) { return true; }
            else
            { return false; }
        }

        //----------------------------------------------------------------------
        // CPLRealloc()
        // C# does not have function of CPLRealloc;I write this function instead of
        // the C function.It will copy the data from orginal array to the new array 
        //----------------------------------------------------------------------
        public static T[] CPLRealloc<T> ( T[] srcArray, int destLength) 
        {
            if (null == srcArray)
            {
                srcArray=new T[destLength];
            }

            if ( destLength<srcArray.Length)
            {
                return null;
            }

            T[] newArray=new T[destLength];
            for (int i = 0; i < srcArray.Length; i++)
            {
                newArray[i] = srcArray[i];
            }
            return newArray;
        }
         

        //----------------------------------------------------------------------
        // ORDER_MIN_MAX()
        // Order two values such as min < max.
        //----------------------------------------------------------------------
        public static void ORDER_MIN_MAX(ref double min, ref double max)
        {
            if (max < min)
            {
                double dTemp = max;
                max = min;
                min = dTemp;
            }
        }

        public static void ORDER_MIN_MAX(ref int min, ref int max)
        {
            if (max < min)
            {
                int dTemp = max;
                max = min;
                min = dTemp;
            }
        }

        //----------------------------------------------------------------------
        //TABFIELDTYPE_2_STRING()  
        // A utility function to return the text string that corresponds to
        // a TABFieldType... intended for debugging purpose only.
        //----------------------------------------------------------------------
        public static string TABFIELDTYPE_2_STRING(TABFieldType type)
        {
            switch (type)
            {
                case TABFieldType.TABFChar:
                    return "Char";
                case TABFieldType.TABFInteger:
                    return "Integer";
                case TABFieldType.TABFSmallInt:
                    return "SmallInt";
                case TABFieldType.TABFDecimal:
                    return "Decimal";
                case TABFieldType.TABFFloat:
                    return "Float";
                case TABFieldType.TABFDate:
                    return "Date";
                case TABFieldType.TABFLogical:
                    return "Logical";
                case TABFieldType.TABFTime:
                    return "Time";
                case TABFieldType.TABFDateTime:
                    return "DateTime";
                default:
                    break;
            }
            return "Unknown field type";
        }

        //----------------------------------------------------------------------
        // wkbFlatten()
        // Remove geometry modifiers (ie. 2.5D and 3D flags) and return //OGRwkbGeometryType.
        //----------------------------------------------------------------------
        public static OGRwkbGeometryType wkbFlatten(int x)
        {
            uint m = 0x80000000;
            return (OGRwkbGeometryType)((uint)x & ~m);
        }

        public static OGRwkbGeometryType wkbFlatten(uint x)
        {
            return wkbFlatten((int)x);
        }
 
        //----------------------------------------------------------------------
        // memmove<T>(T[], int, T[], int, int) 
        // C# does not have function of memmove;I write this function instead of
        // the C function.
        //---------------------------------------------------------------------- 
        public static bool memmove<T>(T[] src, int indexSrc, T[] dest, int indexDest, int count) 
        {
            if (indexSrc + count > src.Length) 
            {
                return false;
            }
            if (indexDest + count > dest.Length) 
            {
                return false;
            }
            for (int i = 0; i < count; i++) 
            {
                src[indexSrc + i] = dest[indexDest + i];
            }
            return true;
        }
    }
}

/*
 * Static helpers that mimic C string and array routines, treating a '\0' character as the end of a
 * string.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    internal class OGRPublicFun
    {


        /// <summary>
        /// Cuts destString at the first '\0' at or after index, then appends srcString; for example
        /// "ab\0\0" with index 0 becomes "ab" + srcString. A null destString or an index past its
        /// length leaves it unchanged.
        /// </summary>
        public static void strcat(ref string destString, int index, string srcString)
        {

            if (destString == null || destString.Length < index)
            {
                return;
            }
            int i = index;
            for (; i < destString.Length; i++)
            {
                if (destString[i] == (char)0)
                {
                    break;
                }
            }
            if (i != destString.Length)
            {
                destString = destString.Substring(0, i);
            }
            destString += srcString;

        }

        /// <summary>
        /// Does nothing when either range would run past its array. Copying from a snapshot of src
        /// keeps the result correct when dest and src are the same array with overlapping ranges.
        /// </summary>
        public static void memmove<T>(T[] dest, int indexDest, T[] src, int indexSrc, int count)
        {

            if (indexSrc + count > src.Length)
            {
                return;
            }
            if (indexDest + count > dest.Length)
            {
                return;
            }
            T[] tempStr = new T[src.Length];

            src.CopyTo(tempStr, 0);
            for (int i = 0; i < count; i++)
            {
                dest[indexDest + i] = tempStr[indexSrc + i];
            }
        }

        /// <summary>
        /// Returns a new array of destLength holding srcArray's elements followed by default
        /// values. A null srcArray yields an all-default array, and a destLength shorter than
        /// srcArray yields null.
        /// </summary>
        public static T[] CPLRealloc<T>(T[] srcArray, int destLength)
        {
            if (null == srcArray)
            {
                srcArray = new T[destLength];
            }
            if (destLength < srcArray.Length)
            {
                string tempStr = "The array to be alloced is smaller than srcArray";
                if (tempStr != null)
                {
                    CPLErrorClass._CPLAssert("tempString == null", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
                }
                return null;

            }
            T[] tempDest = new T[destLength];
            for (int i = 0; i < srcArray.Length; i++)
            {
                tempDest[i] = srcArray[i];
            }

            return tempDest;
        }

        /// <summary>
        /// Returns the position of the first '\0' at or after index, or the string length, counted
        /// from the start of the string: "abc\0" with index 1 gives 3.
        /// </summary>
        public static int strlen(ref string stringDst, int index)
        {
            int returnValue = 0;
            returnValue = index;

            for (; returnValue < stringDst.Length; returnValue++)
            {
                if (stringDst[returnValue] == (char)0)
                {
                    break;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Counts characters before the first '\0', or the whole length if there is none.
        /// </summary>
        public static int strlen(string charArray)
        {
            int returnValue = 0;
            returnValue = 0;
            for (; returnValue < charArray.Length; returnValue++)
            {
                if (charArray[returnValue] == (char)0)
                {
                    break;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Returns the tail of strOgr from the first occurrence of strSub ("map.tab" and "." give
        /// ".tab"), or null when strSub is absent.
        /// </summary>
        public static string strstr(string strOgr, string strSub)
        {
            string strReturn = null;
            if (strOgr.IndexOf(strSub) >= 0 && strOgr.IndexOf(strSub) <= strOgr.Length)
            {
                for (int i = strOgr.IndexOf(strSub); i < strOgr.Length; i++)
                {
                    strReturn = strReturn + strOgr[i];
                }
                return strReturn;
            }
            else
                return null;
        }

        /// <summary>
        /// Case-insensitive comparison of at most count leading characters.
        /// </summary>
        public static bool EQUALN(string string1, string string2, int count)
        {

            if (string.Compare(string1, 0, string2, 0, count, true) == 0)
            {
                return true;
            }
            else
            {
                return false;
            }


        }

        /// <summary>
        /// Whole-string comparison that is case-sensitive and uses the current culture.
        /// </summary>
        public static bool EQUAL(string string1, string string2)
        {

            if (string.Compare(string1, string2) == 0)
            {
                return true;
            }
            else
            {
                return false;
            }

        }
    }//internal class OGRPublicFun
}//namespace DalreNia.CalteTo.Core

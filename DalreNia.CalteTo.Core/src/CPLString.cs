/*
 * Static helpers for List<string>: appending, counting, lookup by index or by name=value,
 * case-insensitive search, tokenizing with quote and escape handling, a per-thread ring of
 * formatted strings, and byte-to-hex conversion. Most helpers take a null list as empty and return
 * "", null or -1 rather than throwing. Each tokenizing entry point passes its own CSLT flags to
 * CSLTokenizeString2, which does the work.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DalreNia.CalteTo.Core
{

    /// <summary>
    /// String operations class.
    /// </summary>
    internal static class CPLString
    {
        #region
        /// <summary>
        /// The max number of the static string return value used.
        /// </summary>
        public static readonly int CPLSPrintf_BUF_Count = 10;
        /// <summary>
        /// ThreadStatic fields run their initializer only on the thread that runs the static
        /// initializer, so on other threads this list starts null; CPLSPrintf creates it on first
        /// use.
        /// </summary>
        [ThreadStatic]
        public static List<string> gszCPLSPrintfBuffer = new List<string>(CPLSPrintf_BUF_Count);
        /// <summary>
        /// Next ring slot that CPLSPrintf writes on this thread, cycling from 0 to
        /// CPLSPrintf_BUF_Count-1.
        /// </summary>
        [ThreadStatic]
        public static int gnCPLSPrintfBuffer = 0;
        #endregion

        public static List<string> CSLAddString(List<string> papszStrList, string pszNewString)
        {
            // A null string is ignored and the list comes back unchanged, and that list may itself
            // be null.
            if (null == pszNewString)
            {
                return papszStrList;
            }
            if(null == papszStrList)
            {
                // A null list is replaced by a new one, so callers must keep the return value.
                papszStrList=new List<string>();
            }
            papszStrList.Add(pszNewString);
            return papszStrList;
        }
        public static int CSLCount(List<string> papszStrList)
        {
            int nItems = 0;
            if (null != papszStrList)
            {
                nItems = papszStrList.Count;
            }
            return nItems;
        }

        /// <summary>
        /// A null list, a negative index or an index past the end gives an empty string, as does a
        /// null entry at or before iField.
        /// </summary>
        public static string CSLGetField(List<string> papszStrList, int iField)
        {
            int i = 0;
            if (null == papszStrList || 0 > iField)
            {
                return "";
            }
            // Checks every index up to iField, so a null entry earlier in the list ends the lookup
            // as if the list stopped there.
            for (; i < iField + 1; i++)
            {
                if (i >= papszStrList.Count || null == papszStrList[i])
                {
                    return "";
                }
            }
            return papszStrList[iField];
        }
        public static string CSLFetchNameValue(List<string> papszStrList, string pszName)
        {
            int j;

            if (null == papszStrList || null == pszName)
            {
                return null;
            }

            j = pszName.Length;

            foreach (string referedElement in papszStrList)
            {
                // Case-sensitive match on the first j characters, and the next character must be
                // '=' or ':'. For example, name "SIZE" with "SIZE=10" or "SIZE:10" gives "10",
                // while "SIZEX=1" fails. The first matching entry wins.
                if ( string.Compare(referedElement, 0, pszName, 0, j) == 0
                    && referedElement.Length > j
                    && ('=' == referedElement[j] || ':' ==referedElement[j]) )
                {           
                    return referedElement.Substring(j + 1);
                }
            }
            return null;
        }
        public static void CSLDestroy(List<string> papszStrList)
        {
            if (null != papszStrList)
            {
                papszStrList = null;
            }
        }

        public static int CSLFindString(List<string> papszList, string pszTarget)
        {
            int i = -1;
            if (null == papszList)
            {
                return -1;
            }

            // i starts at -1 and tests i+1, so the scan begins at index 0 and stops at the end or
            // at the first null entry.
            for (; i + 1 < papszList.Count && !(null == papszList[i + 1]); i++ )
            {
                // The comparison ignores case: in ["a","B"], target "b" returns 1.
                if ( 0==string.Compare(papszList[i+1],pszTarget,true))
                {
                    return i + 1;
                }
            }
            return -1;
        }

        public static List<string> CSLTokenizeString(string pszString)
        {
            // Splits on spaces, lets double quotes group words, and drops empty tokens.
            return CSLTokenizeString2(pszString, " ", (int)CSLT.CSLT_HONOURSTRINGS);
        }

        public static List<string> CSLTokenizeStringComplex(string pszString,string pszDelimiters,bool bHonourStrings,bool bAllowEmptyTokens)
        {
            int nFlags = 0;

            if (bHonourStrings)
                nFlags |= (int)CSLT.CSLT_HONOURSTRINGS;

            if (bAllowEmptyTokens)
                nFlags |= (int)CSLT.CSLT_ALLOWEMPTYTOKENS;

            return CSLTokenizeString2(pszString, pszDelimiters, nFlags);
        }

        public static List<string> CSLTokenizeString2(string pszString, string pszDelimiters, int nCSLTFlags)
        {
            List<string> papszRetList = new List<string>();
            StringBuilder pszToken = null;
            int nTokenMax = 0;
            int nTokenLen = 0;
            int bHonourStrings = nCSLTFlags & (int)CSLT.CSLT_HONOURSTRINGS;
            int bAllowEmptyTokens =  nCSLTFlags & (int)CSLT.CSLT_ALLOWEMPTYTOKENS;

            pszToken = new StringBuilder(10);
            nTokenMax = 10;
            // Each outer pass builds one token, and the inner loop reads characters up to a
            // delimiter outside quotes, which it skips. For `a "b c" d` with delimiter " " and
            // CSLT_HONOURSTRINGS this gives "a", "b c", "d". A trailing delimiter ends the last
            // token without adding an empty one.
            for (int i = 0; i < pszString.Length; )
            {
                bool bInString = false;
                nTokenLen = 0;

                for (; i < pszString.Length; i++)
                {
                    // Each character of pszDelimiters is its own delimiter.
                    if (false == bInString && pszDelimiters.Contains(pszString[i].ToString()))
                    {
                        ++i;
                        break;
                    }
                    else if ( 0!=bHonourStrings && pszString[i]=='"' )
                    {
                        // A double quote switches the in-quote state and stays in the token only
                        // with CSLT_PRESERVEQUOTES; the closing quote moves straight on to the
                        // next character.
                        if( 0 != (nCSLTFlags & (int)CSLT.CSLT_PRESERVEQUOTES))
                        {
                            pszToken.Append(pszString[i]);
                        }

                        if (true == bInString)
                        {
                            bInString = false;
                            continue;
                        }
                        else
                        {
                            bInString = true;
                        }
                    }
                    else
                    {
                        // Inside quotes, \" and \\ add only the second character, unless
                        // CSLT_PRESERVEESCAPES keeps the backslash too; the index moves past the
                        // backslash.
                        if(true == bInString && i + 1 < pszString.Length && pszString[i] == '\\' && pszString[i + 1] == '"')
                        {
                            if(0 != (nCSLTFlags & (int)CSLT.CSLT_PRESERVEESCAPES))
                            {
                                pszToken.Append(pszString[i]);
                            }
                            ++i;
                        }
                        else if(true == bInString && i + 1 < pszString.Length && pszString[i] == '\\' && pszString[i + 1] == '\\')
                        {
                            if(0 != (nCSLTFlags & (int)CSLT.CSLT_PRESERVEESCAPES))
                            {
                                pszToken.Append(pszString[i]);
                            }
                            ++i;
                        }
                        if (nTokenLen >= nTokenMax - 3)
                        {
                            nTokenMax = nTokenMax * 2 + 10;
                            pszToken.Capacity = nTokenMax;
                        }
                        pszToken.Append(pszString[i]);
                    }
                }

                // With CSLT_ALLOWEMPTYTOKENS, back-to-back delimiters give empty strings: "a,,b"
                // split on "," gives "a", "", "b".
                if (pszToken.Length != 0 || 0 != bAllowEmptyTokens)
                {
                    papszRetList.Add(pszToken.ToString());
                    pszToken.Remove(0, pszToken.Length);
                }
            }
            if (null == papszRetList)
            {
                papszRetList = new List<string>();
            }
            pszToken.Remove(0, pszToken.Length);
            pszToken = null;
            return papszRetList;
        }

        public static string CPLSPrintf(string fmt, params object[] vaList)
        {
            // Covers threads where the ThreadStatic initializer never ran.
            if (null == gszCPLSPrintfBuffer)
                gszCPLSPrintfBuffer = new List<string>(CPLSPrintf_BUF_Count);

            // Overwrites a slot that already exists, otherwise grows the list up to
            // CPLSPrintf_BUF_Count entries; the eleventh call on a thread reuses slot 0.
            if (gszCPLSPrintfBuffer.Count > gnCPLSPrintfBuffer)
                gszCPLSPrintfBuffer[gnCPLSPrintfBuffer] = String.Format(fmt, vaList);
            else
                gszCPLSPrintfBuffer.Add(String.Format(fmt, vaList));

            var temp = gnCPLSPrintfBuffer;

            // Wraps to 0 after the last slot.
            if ((++gnCPLSPrintfBuffer) == CPLSPrintf_BUF_Count)
                gnCPLSPrintfBuffer = 0;

            return gszCPLSPrintfBuffer[temp] ;
        }
        public static string CPLBinaryToHex(int nBytes, byte[] pabyData)
        {
            // Each byte becomes two uppercase hex digits, high nibble first, so 0x3C gives "3C".
            // Only the first nBytes of pabyData are read, so nBytes must not exceed its length.
            StringBuilder pszHex = new StringBuilder( nBytes * 2 );
            const string hex = "0123456789ABCDEF";
            for (int i = 0; i < nBytes; ++i)
            {
                int b = pabyData[i] & 0xf;
                int a = (pabyData[i] & 0xf0) >> 4;

                pszHex.Append(hex[a]);
                pszHex.Append(hex[b]);
            }
            return pszHex.ToString();
        }
    }
}

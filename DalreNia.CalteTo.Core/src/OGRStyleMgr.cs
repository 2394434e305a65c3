using System;
using System.Collections.Generic;
using System.Linq;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Splits a style string into ';'-separated parts and builds a tool for each part.
    /// </summary>
    class OGRStyleMgr
    {
        public OGRStyleMgr(OGRStyleTable poDataSetStyleTable = null)
        {
            _poDataSetStyleTable = poDataSetStyleTable;
            _pszStyleString = null;
        }

        /// <summary>
        /// Initialize a style manager.
        /// 
        /// The manager will be initialize with a style string, that can be a single
        /// style or a list of styles.
        /// 
        /// When the style manager is initialized with a style string, it will reset
        /// the style manager by setting fields to NULL, 0, etc.
        /// 
        /// </summary>
        /// <param name="pszStyleString">an instance of style manager that already has a style string or an empty string</param>
        /// <returns>TRUE on success, FALSE on failure</returns>
        public bool InitStyleString(string pszStyleString)
        {
            _pszStyleString = null;

            // A string starting with '@' is looked up by name in the dataset style table.
            if (pszStyleString != null && pszStyleString.Length > 0 && pszStyleString[0] == '@')
                // return a style string matching the requested name.
                _pszStyleString = GetStyleByName(pszStyleString.Substring(1));
            else
                _pszStyleString = null;

            // If the lookup fails, the raw string including '@' is kept, and the call always
            // returns true.
            if (_pszStyleString == null)
                _pszStyleString = pszStyleString;

            return true;
        }


        /// <summary>
        /// Return a style whose name is the given string.
        /// </summary>
        /// <param name="pszStyleName"></param>
        /// <returns>the style string (or NULL if the name is no defined)</returns>
        public string GetStyleByName(string pszStyleName)
        {
            if (_poDataSetStyleTable != null)
            {
                return _poDataSetStyleTable.Find(pszStyleName);
            }

            return null;
        }


        /// <summary>
        /// number of parts in the style string.
        /// </summary>
        /// <param name="pszStyleString">a style string or NULL to use the one defined for the OGRStyleManager (mostly for internal use)</param>
        /// <returns>the number of style substrings</returns>
        public int GetPartCount(string pszStyleString = null)
        {
            // Counts separators plus one, so "PEN(c:#FF0000);BRUSH(fc:#00FF00)" gives 2 and an
            // empty string gives 1; only a null string gives 0.
            int nCount = 1;
            string pszTmpString;

            if (pszStyleString != null)
                pszTmpString = pszStyleString;
            else
                pszTmpString = _pszStyleString;

            if (pszTmpString == null)
                return 0;

            string pszTmp = pszTmpString;

            int i = 0;

            while ((i = pszTmp.IndexOf(";")) != -1)
            {
                pszTmp = pszTmp.Substring(i + 1);
                nCount++;
            }

            return nCount;
        }


        /// <summary>
        /// return a reference to the nth part of the style string
        /// </summary>
        /// <param name="hPartId">the part id between 0 and GetPartCount()</param>
        /// <param name="pszStyleString">a style string or NULL to use the one defined for the OGRStyleManager (mostly for internal use)</param>
        /// <returns></returns>
        public OGRStyleTool GetPart(int hPartId, string pszStyleString = null)
        {
            List<string> papszList;

            string pszTmpString;
            if (pszStyleString != null)
                pszTmpString = pszStyleString;
            else
                pszTmpString = _pszStyleString;

            if (pszTmpString == null)
                return null;

            // Tokenize style string on ';' (parts separator)
            papszList = CPLString.CSLTokenizeString2(pszTmpString, ";", 13);

            // Out-of-range part ids return null.
            string pszPart = CPLString.CSLGetField(papszList, hPartId);
            if (pszPart != null)
            {
                OGRStyleTool poStyleTool = CreateStyleToolFromStyleString(pszPart);
                if (poStyleTool != null)
                    poStyleTool.SetStyleString(pszPart);

                papszList.Clear();
                papszList = null;
                return poStyleTool;
            }
            else
            {
                papszList.Clear();
                papszList = null;
                return null;
            }
        }


        public OGRStyleTool CreateStyleToolFromStyleString(string pszStyleString)
        {
            // The tool name is the text before '('; fewer than two tokens means there are no
            // parameters and no tool is built.
            List<string> papszTokens = CPLString.CSLTokenizeString2(pszStyleString, "();", 13);

            if (papszTokens.Count < 2)
            {
                return null;
            }

            OGRStyleTool poStyleTool;
            /* Create specified tool type */
            if (papszTokens[0].ToUpper().Equals("PEN".ToUpper()))
                poStyleTool = new OGRStylePen();
            else if (papszTokens[0].ToUpper().Equals("BRUSH".ToUpper()))
                poStyleTool = new OGRStyleBrush();
            else if (papszTokens[0].ToUpper().Equals("SYMBOL".ToUpper()))
                poStyleTool = new OGRStyleSymbol();
            else if (papszTokens[0].ToUpper().Equals("LABEL".ToUpper()))
                poStyleTool = new OGRStyleLabel();
            else if (papszTokens[0].ToUpper().Equals("VECTOR".ToUpper()))
                poStyleTool = new OGRStyleVector();
            else
                poStyleTool = null;


            papszTokens.Clear();
            papszTokens = null;

            return poStyleTool;
        }

        private OGRStyleTable _poDataSetStyleTable;
        private string _pszStyleString;
    }
}

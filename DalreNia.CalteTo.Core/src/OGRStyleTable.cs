using System;
using System.Collections.Generic;



namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// OGR表类
    /// </summary>
    internal class OGRStyleTable
    {
        /// <summary>
        /// Each entry has the form name:style. The array stays null until it is filled.
        /// </summary>
        private string[] m_papszStyleTable;
        /// <summary>
        ///     构造函数
        /// </summary>
        public OGRStyleTable()
        {
            this.m_papszStyleTable = null;
        }

        /// <summary>
        /// Find style in table.在表中找到风格
        /// </summary>
        /// <param name="pszName">风格名</param>
        /// <returns></returns>
        public string Find(string pszName)
        {
            string pszStyleString = null;
            string pszTableString = null;
            int i;

            // Returns the text after the first colon of the matching entry. For example,
            // "red:PEN(c:#FF0000)" gives "PEN(c:#FF0000)". Null comes back when the name is absent
            // or the entry has no colon.
            if( ( i = IsExist(pszName)) != -1)
            {
                pszTableString = CPLString.CSLGetField(new List<string>(this.m_papszStyleTable), i);
                pszStyleString = OGRPublicFun.strstr(pszTableString,":");

                if( pszStyleString != null )
                    return pszStyleString.Substring(1);
            }

            return null;
        }
        /// <summary>
        /// Check if a pattern is already defined in the table
        /// </summary>
        /// <param name="pszName"></param>
        /// <returns>Return -1 if this pattern is not defined in the Style Table, return the index in the Style Table</returns>
        public int IsExist(string pszName)
        {
            // A null name is never found.
            if (pszName == null || m_papszStyleTable == null)
                return -1;

            string pszToFind = string.Format("{0:s}:", pszName);

            // The first entry containing "name:" wins, so earlier entries take priority over later
            // ones.
            for (int i = 0; i < m_papszStyleTable.Length; i++)
            {
                if (OGRPublicFun.strstr(m_papszStyleTable[i], pszToFind) != null)
                {
                    
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns the Style Table Record associated with the given Style String
        /// </summary>
        /// <param name="pszStyleString"></param>
        /// <returns></returns>
        public string GetStyleName(string pszStyleString)
        {
            int i;
            char[] c; 
            string pszTableRecord;
            string pszTableString = null; ;

            if (pszTableString != null) pszTableString = null;
            pszTableString = null;
            if (m_papszStyleTable == null)
                return null;

            // Entries are scanned in order, stopping at the first whose text after the colon
            // equals the given style string.
            for (i = 0; i < m_papszStyleTable.Length; i++)
            {
                pszTableRecord = OGRPublicFun.strstr(m_papszStyleTable[i], ":");
                if (pszTableRecord != null && OGRPublicFun.EQUAL(pszTableRecord.Substring(1), pszStyleString))
                {
                    pszTableString = m_papszStyleTable[i];
                    c = OGRPublicFun.strstr(pszTableString, ":").ToCharArray();
                    if (c != null)
                        pszTableString = pszTableString.Substring(0, pszTableString.Length - c.Length);
                    break;
                }
            }
            return pszTableString;
        }
    }
    
}

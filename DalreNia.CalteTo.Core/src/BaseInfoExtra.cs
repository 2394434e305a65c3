/*
 * Loads one of five embedded XML resources, picked by a case-insensitive key, into an XmlDocument
 * and selects nodes from it with an XPath expression given at construction. The constructor does
 * the load once and throws when no node list results, so NodeList and ExtraXmlNode share that
 * single selection. ExtraXmlNode scans the selection for the node whose named attribute equals a
 * keyword.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;

//CalteTo - Extra class

namespace DalreNia.CalteTo.Core
{
    internal class BaseInfoExtra
    {
        private string baseInfoFile;
        private string xmlPath;

        private System.Resources.ResourceManager manager;
        private XmlDocument doc;
        private XmlNodeList list;

        internal BaseInfoExtra(string baseInfoFile, string xmlPath)
        {
            this.baseInfoFile = baseInfoFile;
            this.xmlPath = xmlPath;
            manager = new System.Resources.ResourceManager(typeof(Resources));
            // Loading must come after the field assignments because _InitXmlDoc reads baseInfoFile
            // and xmlPath.
            if (!_InitXmlDoc())
                throw new XmlException("Xml node list is not loaded.");
        }

        internal XmlNodeList NodeList
        {
            get
            {
                return list;
            }
        }

        private bool FileExists()
        {
            bool ret = false;
            if (File.Exists(baseInfoFile)) ret = true;
            return ret;
        }

        private bool _InitXmlDoc()
        {
            bool ret = false;
            doc = new XmlDocument();
            // With no resolver, external resources referenced by the XML are not fetched while
            // loading.
            doc.XmlResolver = null;

            byte[] result = null;
            // Keys are compared after invariant upper-casing, so "proj" and "Proj" both pick
            // Resources.Proj. A key matching none of the five leaves the document empty, and a
            // null key throws here.
            if (string.Equals(baseInfoFile.ToUpper(System.Globalization.CultureInfo.InvariantCulture), "PROJ"))
            {
                result = Resources.Proj;
            }
            else if (string.Equals(baseInfoFile.ToUpper(System.Globalization.CultureInfo.InvariantCulture), "DATUMS"))
            {
                result = Resources.Datums;
            }
            else if (string.Equals(baseInfoFile.ToUpper(System.Globalization.CultureInfo.InvariantCulture), "ELLPS"))
            {
                result = Resources.Ellps;
            }
            else if (string.Equals(baseInfoFile.ToUpper(System.Globalization.CultureInfo.InvariantCulture), "MERIDIANS"))
            {
                result = Resources.Meridians;
            }
            else if (string.Equals(baseInfoFile.ToUpper(System.Globalization.CultureInfo.InvariantCulture), "UNIT"))
            {
                result = Resources.Unit;
            }

            if (result != null && result.Length > 0)
            {
                MemoryStream ms = new MemoryStream(result);
                doc.Load(ms);
                ms.Close();
                ms.Dispose();
            }

            list = doc.SelectNodes(xmlPath);
            if (null != list) ret = true;
            return ret;
        }

        internal XmlNode ExtraXmlNode(string xmlKeyField, string xmlKeyWord)
        {
            XmlNode node = null;
            foreach (XmlNode xnode in list)
            {
                // There is no break, so when several nodes match, the last one wins, and null is
                // returned when none match. Every node must carry xmlKeyField, or reading Value on
                // the missing attribute throws.
                if (xnode.Attributes[xmlKeyField].Value == xmlKeyWord) node = xnode;
            }
            return node;
        }
    }
}

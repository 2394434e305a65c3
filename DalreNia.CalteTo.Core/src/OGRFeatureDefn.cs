using System.Collections.Generic;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Schema of a layer's features: its name, its field definitions in order and its geometry
    /// type. It is shared by the features and the layer, which count their references to it.
    /// </summary>
    internal class OGRFeatureDefn
    {
        private string pszFeatureClassName;
        private List<OGRFieldDefn> papoFieldDefn = new List<OGRFieldDefn>();
        private OGRwkbGeometryType eGeomType;
        private int nRefCount;

        public OGRFeatureDefn(string pszName)
        {
            pszFeatureClassName = pszName;
            eGeomType = OGRwkbGeometryType.wkbUnknown;
            nRefCount = 0;
        }

        public string GetName()
        {
            return pszFeatureClassName;
        }

        public int GetFieldCount()
        {
            return papoFieldDefn.Count;
        }

        /// <summary>
        /// An index outside 0 .. GetFieldCount() - 1 gives null.
        /// </summary>
        public OGRFieldDefn GetFieldDefn(int iField)
        {
            if (iField < 0 || iField >= papoFieldDefn.Count)
            {
                return null;
            }
            return papoFieldDefn[iField];
        }

        /// <summary>
        /// Finds a field by name, ignoring case; -1 when there is none.
        /// </summary>
        public int GetFieldIndex(string pszFieldName)
        {
            for (int i = 0; i < papoFieldDefn.Count; i++)
            {
                if (string.Compare(papoFieldDefn[i].GetNameRef(), pszFieldName, true) == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        public void AddFieldDefn(OGRFieldDefn poNewDefn)
        {
            papoFieldDefn.Add(poNewDefn);
        }

        public void SetGeomType(OGRwkbGeometryType eNewType)
        {
            eGeomType = eNewType;
        }

        public int Reference()
        {
            return ++nRefCount;
        }

        /// <summary>
        /// Returns the references left; the owner that sees 0 drops the definition.
        /// </summary>
        public int Dereference()
        {
            return --nRefCount;
        }
    }
}

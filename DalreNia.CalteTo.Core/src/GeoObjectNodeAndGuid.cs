using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The node that GeoObjectModeler made for an object it has modeled, with the hash code (a
    /// Guid string) written into that node, so that a later reference to the same object can point
    /// back to it.
    /// </summary>
    [Serializable]
    internal class GeoObjectNodeAndGuid
    {
        private GeoObjectNode node;
        private string id;

        public GeoObjectNodeAndGuid(GeoObjectNode node, string id)
        {
            this.node = node;
            this.id = id;
        }

        public GeoObjectNode Node
        {
            get { return node; }
        }

        public string Id
        {
            get { return id; }
        }
    }
}

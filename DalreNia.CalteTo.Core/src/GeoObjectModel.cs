using System;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Model for CalteToObject
    /// </summary>
    [Serializable]
    public class GeoObjectModel
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            // LoadCore names every loaded model "GeoObjectModel".
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Gets or sets the root node.
        /// </summary>
        /// <value>The root node.</value>
        public GeoObjectNode RootNode
        {
            get { return rootNode; }
            set { rootNode = value; }
        }

        [Obfuscation(Exclude = true)]
        private string name;

        /// <summary>
        /// A core object node which contains the core information which was serialization from the CalteTo Object.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private GeoObjectNode rootNode;

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoObjectModel"/> class.
        /// </summary>
        public GeoObjectModel()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoObjectModel"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="rootNode">The root node.</param>
        public GeoObjectModel(string name, GeoObjectNode rootNode)
        {
            // Stored as given with no null checks; SaveCore reads RootNode, so saving with a null
            // root fails.
            Name = name;
            RootNode = rootNode;
        }
    }
}

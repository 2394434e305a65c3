using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents the arguments of the CreatingMemberObject event of GeoObjectModeler, raised before
    /// the value of a member is created from its node.
    /// </summary>
    [Serializable]
    public class CreatingMemberObjectGeoObjectModelerEventArgs : EventArgs
    {
        [System.Reflection.Obfuscation(Exclude = true)]
        private string name;
        [System.Reflection.Obfuscation(Exclude = true)]
        private Type type;
        [System.Reflection.Obfuscation(Exclude = true)]
        private object owner;
        [System.Reflection.Obfuscation(Exclude = true)]
        private GeoObjectNode node;

        /// <summary>
        /// Creates a new instance of the CreatingMemberObjectGeoObjectModelerEventArgs class.
        /// </summary>
        public CreatingMemberObjectGeoObjectModelerEventArgs()
        { }

        /// <summary>
        /// Creates a new instance of the CreatingMemberObjectGeoObjectModelerEventArgs class with the
        /// member's name, declared type and owner, and the node the value is created from.
        /// </summary>
        public CreatingMemberObjectGeoObjectModelerEventArgs(string name, Type type, object owner, GeoObjectNode node)
        {
            this.name = name;
            this.type = type;
            this.owner = owner;
            this.node = node;
        }

        /// <summary>
        /// Gets or sets the name of the member.
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Gets or sets the declared type of the member.
        /// </summary>
        public Type Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// Gets or sets the object that will own the member's value.
        /// </summary>
        public object Owner
        {
            get { return owner; }
            set { owner = value; }
        }

        /// <summary>
        /// Gets or sets the node the member's value is created from.
        /// </summary>
        public GeoObjectNode Node
        {
            get { return node; }
            set { node = value; }
        }
    }
}

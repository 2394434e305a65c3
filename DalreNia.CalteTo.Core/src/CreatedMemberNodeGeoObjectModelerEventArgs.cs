using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents the arguments of the CreatedMemberNode event of GeoObjectModeler, raised after the
    /// node of a member has been added under the owner's node.
    /// </summary>
    [Serializable]
    public class CreatedMemberNodeGeoObjectModelerEventArgs : EventArgs
    {
        [System.Reflection.Obfuscation(Exclude = true)]
        private string name;
        [System.Reflection.Obfuscation(Exclude = true)]
        private object value;
        [System.Reflection.Obfuscation(Exclude = true)]
        private Type type;
        [System.Reflection.Obfuscation(Exclude = true)]
        private object owner;
        [System.Reflection.Obfuscation(Exclude = true)]
        private GeoObjectNode ownerNode;

        /// <summary>
        /// Creates a new instance of the CreatedMemberNodeGeoObjectModelerEventArgs class.
        /// </summary>
        public CreatedMemberNodeGeoObjectModelerEventArgs()
        { }

        /// <summary>
        /// Creates a new instance of the CreatedMemberNodeGeoObjectModelerEventArgs class with the
        /// member's name, value, declared type and owner, and the owner's node that the member's
        /// node was added to.
        /// </summary>
        public CreatedMemberNodeGeoObjectModelerEventArgs(string name, object value, Type type, object owner, GeoObjectNode ownerNode)
        {
            this.name = name;
            this.value = value;
            this.type = type;
            this.owner = owner;
            this.ownerNode = ownerNode;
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
        /// Gets or sets the value of the member.
        /// </summary>
        public object Value
        {
            get { return value; }
            set { this.value = value; }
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
        /// Gets or sets the object that owns the member.
        /// </summary>
        public object Owner
        {
            get { return owner; }
            set { owner = value; }
        }

        /// <summary>
        /// Gets or sets the owner's node, whose last child is the member's node when one was made.
        /// </summary>
        public GeoObjectNode OwnerNode
        {
            get { return ownerNode; }
            set { ownerNode = value; }
        }
    }
}

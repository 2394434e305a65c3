using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents the arguments of the CreatedMemberObject event of GeoObjectModeler, raised after
    /// the value of a member has been created from its node, before it is set on the owner.
    /// </summary>
    [Serializable]
    public class CreatedMemberObjectGeoObjectModelerEventArgs : EventArgs
    {
        [System.Reflection.Obfuscation(Exclude = true)]
        private string name;
        [System.Reflection.Obfuscation(Exclude = true)]
        private object value;
        [System.Reflection.Obfuscation(Exclude = true)]
        private Type type;
        [System.Reflection.Obfuscation(Exclude = true)]
        private object owner;

        /// <summary>
        /// Creates a new instance of the CreatedMemberObjectGeoObjectModelerEventArgs class.
        /// </summary>
        public CreatedMemberObjectGeoObjectModelerEventArgs()
        { }

        /// <summary>
        /// Creates a new instance of the CreatedMemberObjectGeoObjectModelerEventArgs class with the
        /// member's name, the value created, the member's declared type and its owner.
        /// </summary>
        public CreatedMemberObjectGeoObjectModelerEventArgs(string name, object value, Type type, object owner)
        {
            this.name = name;
            this.value = value;
            this.type = type;
            this.owner = owner;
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
        /// Gets or sets the value created for the member.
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
    }
}

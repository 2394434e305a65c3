using System;
namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents the arguments of the CreatingMemberNodeGeoObjectModeler event.
    /// </summary>
    [Serializable]
    public class CreatingMemberNodeGeoObjectModelerEventArgs : EventArgs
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
        /// Creates a new instance of the CreatingMemberNodeGeoObjectModelerEventArgs class.
        /// </summary>
        public CreatingMemberNodeGeoObjectModelerEventArgs()
        { }

        /// <summary>
        /// Creates a new instance of the CreatingMemberNodeGeoObjectModelerEventArgs class with the specified name, value, type and owner.
        /// </summary>
        /// <param name="name">
        /// A member node name.
        /// </param>
        /// <param name="value">
        /// A member node value.
        /// </param>
        /// <param name="type">
        /// A member node type.
        /// </param>
        /// <param name="owner">
        /// A member node owner.
        /// </param>
        public CreatingMemberNodeGeoObjectModelerEventArgs(string name, object value, Type type, object owner)
        {
            // Stored as given with no checks, so any of them may be null. The parameterless
            // constructor leaves all four unset: null references.
            this.name = name;
            this.value = value;
            this.type = type;
            this.owner = owner;
        }

        /// <summary>
        /// Gets or sets a name of a member node.
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Gets or sets a value of a member node.
        /// </summary>
        public object Value
        {
            // Inside the getter there is no implicit value parameter, so this name refers to the
            // field.
            get { return value; }
            // The field shares its name with the setter's implicit value parameter, so "this." is
            // required. Without it the parameter would be assigned to itself and the field would
            // never change.
            set { this.value = value; }
        }

        /// <summary>
        /// Gets or sets a type of a member node.
        /// </summary>
        public Type Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// Gets or sets a object of a owner.
        /// </summary>
        public object Owner
        {
            get { return owner; }
            set { owner = value; }
        }
    }
}

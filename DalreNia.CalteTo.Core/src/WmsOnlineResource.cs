using System;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents an online resource.
    /// </summary>
    [Serializable]
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    internal struct WmsOnlineResource
    {
        [Obfuscation(Exclude = true)]
        private string onlineResource;

        [Obfuscation(Exclude = true)]
        private string type;

        /// <summary>
        /// Initializes a new instance of the struct.
        /// </summary>
        /// <param name="onlineResource">The online resource.</param>
        /// <param name="type">The type.</param>
        public WmsOnlineResource(string onlineResource, string type)
        {
            // A default-constructed value of this struct has both fields null.
            this.onlineResource = onlineResource;
            this.type = type;
        }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        internal string Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// Gets or sets the online resource.
        /// </summary>
        /// <value>The online resource.</value>
        internal string OnlineResource
        {
            get { return onlineResource; }
            set { onlineResource = value; }
        }

        #region Overriden Methods

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object"/> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Equality looks only at onlineResource, compared case-insensitively under the
            // invariant culture, and Type is ignored. Two values whose resources are both null are
            // equal, and null or any other type compares unequal.
            bool result = false;
            if (obj != null)
            {
                if (obj is WmsOnlineResource)
                {
                    result = string.Equals(onlineResource, ((WmsOnlineResource)obj).OnlineResource, StringComparison.InvariantCultureIgnoreCase);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer hash code.</returns>
        public override int GetHashCode()
        {
            // The hash uses the same comparer as Equals, so values that compare equal, such as "A"
            // and "a", also hash equal. A null resource hashes to 0.
            return onlineResource == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(onlineResource);
        }

        #endregion //Overriden Methods
    }
}

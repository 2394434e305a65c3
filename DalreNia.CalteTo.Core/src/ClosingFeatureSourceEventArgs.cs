using System;
using System.Linq;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// ClosingFeatureSource event is raised by the FeatureSource when the layer is removed from the mapName or closed.
    /// </summary>
    [Serializable]
    [System.Reflection.Obfuscation(Exclude = false, ApplyToMembers = true)]
    public class ClosingFeatureSourceEventArgs : EventArgs
    {
        /// <summary>
        /// Intializes a new instance of the ClosingFeatureSourceEventArgs class.
        /// </summary>
        public ClosingFeatureSourceEventArgs()
        {
        }
    }
}

using System;
using System.Reflection;
using DalreNia.CalteTo.Core;
using NetTopologySuite.Geometries;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Provides an advanced styling support to the AreaStyle class.
    /// </summary>
    [Serializable]
    public class AreaStyleAdvanced
    {
        [Obfuscation(Exclude=true)]
        private GeoBrush fillCustomBrush;

        /// <summary>
        /// Initializes a new instance of the AreaStyleAdvanced class.
        /// </summary>
        public AreaStyleAdvanced() { }

        /// <summary>
        /// Gets or sets a custom brush used to fill areas.
        /// </summary>
        public GeoBrush FillCustomBrush
        {
            get { return fillCustomBrush; }
            set { fillCustomBrush = value; }
        }

        /// <summary>
        /// Create a deep clone of the AreaStyleAdvanced object.
        /// </summary>
        /// <returns>A deep clone of the AreaStyleAdvanced object.</returns>
        public AreaStyleAdvanced CloneDeep()
        {
            // The clone starts with no brush, so a null FillCustomBrush stays null in the copy.
            AreaStyleAdvanced newAreaStyleAdvanced = new AreaStyleAdvanced();

            if (FillCustomBrush != null)
            {
                // Uses the brush's own CloneDeep instead of sharing the reference with the
                // original.
                newAreaStyleAdvanced.FillCustomBrush = FillCustomBrush.CloneDeep();
            }

            return newAreaStyleAdvanced;
        }
    }
}

/*
 * Abstract base for writing a GeoObjectModel to a Stream, with the output format defined by a
 * derived class.
 */
using System;
using System.IO;

namespace DalreNia.CalteTo.Core
{
    [Serializable]
    public abstract class GeoCodeFormatter
    {
        #region Constructors

        protected GeoCodeFormatter()
        { }

        #endregion Constructors

        #region Protected Methods

        protected abstract void SaveCore(GeoObjectModel model, Stream stream);

        #endregion Protected Methods

        #region Public Methods

        /// <summary>
        /// Forwards unchanged to SaveCore and adds no argument checks of its own.
        /// </summary>
        public void Save(GeoObjectModel model, Stream stream)
        {
            SaveCore(model, stream);
        }

        #endregion Public Methods
    }
}

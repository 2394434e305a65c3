using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The base of the brushes that fill areas and text: GeoSolidBrush, GeoHatchBrush,
    /// GeoLinearGradientBrush and GeoTextureBrush.
    /// </summary>
    [Serializable]
    public abstract class GeoBrush
    {
        /// <summary>
        /// Creates a copy of this brush that shares nothing with it.
        /// </summary>
        public GeoBrush CloneDeep()
        {
            return CloneDeepCore();
        }

        /// <summary>
        /// Copies the brush through binary serialization, so every serializable field is copied.
        /// </summary>
        protected virtual GeoBrush CloneDeepCore()
        {
            using (MemoryStream buffer = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(buffer, this);
                buffer.Seek(0, SeekOrigin.Begin);
                return (GeoBrush)formatter.Deserialize(buffer);
            }
        }
    }
}

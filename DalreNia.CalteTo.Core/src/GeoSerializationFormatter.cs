using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Provides a way to specify how the objects should be serialized.
    /// </summary>
    [Serializable]
    public abstract class GeoSerializationFormatter
    {
        /// <summary>
        /// The field name is kept as is so serialized data still matches the field.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private Encoding encoding;

        /// <summary>
        /// The save core method used to save the <see cref="GeoObjectModel"/> to a file.
        /// </summary>
        /// <param name="model">The object model that you want to save.</param>
        /// <param name="stream">The stream to save to.</param>
        protected abstract void SaveCore(GeoObjectModel model, Stream stream);

        /// <summary>
        /// The load core method used to load anything supported by the <see cref="GeoSerializationFormatter"/> and converts it to an 
        /// instance of the <see cref="GeoObjectModel"/>.
        /// </summary>
        /// <param name="stream">The stream to load from.</param>
        /// <returns>The <see cref="GeoObjectModel"/>.</returns>
        protected abstract GeoObjectModel LoadCore(Stream stream);


        /// <summary>
        /// Initializes a new instance of the <see cref="GeoSerializationFormatter" /> class.
        /// </summary>
        protected GeoSerializationFormatter()
        {
            // UTF-8 is the default; subclasses and callers may replace it through the Encoding
            // property.
            this.Encoding = Encoding.UTF8;
        }

        /// <summary>
        /// Gets or sets the encoding used by the file.
        /// </summary>
        public Encoding Encoding
        {
            get { return encoding; }
            // Null is accepted here; handling of a null encoding is up to the subclass that uses
            // it.
            set { encoding = value; }
        }

        /// <summary>
        /// Saves a <see cref="GeoObjectModel"/> to a file.
        /// </summary>
        /// <param name="model">The object you want to save.</param>
        /// <param name="stream">The stream to save to.</param>
        public void Save(GeoObjectModel model, Stream stream)
        {
            // Save and Load add no checks of their own, so null arguments go straight to the
            // subclass.
            this.SaveCore(model, stream);
        }

        /// <summary>
        /// Loads anything supported by the <see cref="GeoSerializationFormatter"/> and converts it to an instance of <see cref="GeoObjectModel"/>.
        /// </summary>
        /// <param name="stream">The stream to load from.</param>
        public GeoObjectModel Load(Stream stream)
        {
            return this.LoadCore(stream);
        }


    }
}

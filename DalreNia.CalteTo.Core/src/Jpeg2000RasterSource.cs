using System;

namespace DalreNia.CalteTo.Core
{
    ///<summary>
    /// A raster source for serving a Jpeg2000 image as a layer.
    ///</summary>
    [Serializable]
    public class Jpeg2000RasterSource : EcwRasterSource
    {
        /// <summary>
        /// Initializes a new instance of the Jpeg2000RasterSource class.
        /// </summary>
        public Jpeg2000RasterSource()
        { }

        /// <summary>
        /// Initializes a new instance of the Jpeg2000RasterSource class.
        /// </summary>
        /// <param name="imagePathFilename"></param>
        public Jpeg2000RasterSource(string imagePathFilename)
            : base(imagePathFilename)
        { }

        /// <summary>
        /// Initializes a new instance of the Jpeg2000RasterSource class.
        /// </summary>
        /// <param name="imagePathFilename"></param>
        /// <param name="worldFilePathFilename"></param>
        public Jpeg2000RasterSource(string imagePathFilename, string worldFilePathFilename)
            : base(imagePathFilename, worldFilePathFilename)
        { }

        /// <summary>
        /// Initializes a new instance of the Jpeg2000RasterSource class.
        /// </summary>
        /// <param name="imagePathFilename"></param>
        /// <param name="imageExtent"></param>
        public Jpeg2000RasterSource(string imagePathFilename, RectangleShape imageExtent)
            : base(imagePathFilename, imageExtent)
        { }
    }
}

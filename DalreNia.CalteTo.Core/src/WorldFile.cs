using System;
using System.Collections.ObjectModel;
using System.Globalization;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents a file that let GIS software know how to georeference an image
    /// </summary>
    [Serializable]
    public class WorldFile
    {
        [System.Reflection.Obfuscation(Exclude = true)]
        private float horizontalResolution;
        [System.Reflection.Obfuscation(Exclude = true)]
        private float rotationRow;
        [System.Reflection.Obfuscation(Exclude = true)]
        private float rotationColumn;
        [System.Reflection.Obfuscation(Exclude = true)]
        private float verticalResolution;
        [System.Reflection.Obfuscation(Exclude = true)]
        private float upperLeftX;
        [System.Reflection.Obfuscation(Exclude = true)]
        private float upperLeftY;

        /// <summary>
        /// Default constructor
        /// </summary>
        public WorldFile()
        { }

        /// <summary>
        /// Read world file from content
        /// </summary>
        /// <param name="worldFileText">
        /// <para>
        /// A worldFile contents
        /// </para>
        /// <para>
        /// It should: 
        /// 1. have six lines
        /// 2. lines won't be empty(empty lines will automatically be removed) 
        /// </para>
        /// </param>
        public WorldFile(string worldFileText)
        {
            Validators.CheckParameterIsNotNull(worldFileText, "worldFileText");
            // Splits on '\n' only. The Trim below strips the '\r' left by CRLF text, and lines
            // holding only whitespace are dropped, so they never count toward the six values.
            string[] splitted = worldFileText.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

            Collection<string> readedStrings = new Collection<string>();
            for (int i = 0; i < splitted.Length; i++)
            {
                string lineString = splitted[i].Trim();
                if (!string.IsNullOrEmpty(lineString))
                {
                    readedStrings.Add(lineString);
                    // Reading stops at the sixth non-blank line; anything after it is ignored.
                    if (readedStrings.Count == 6)
                    {
                        break;
                    }
                }
            }

            // Fewer than six non-blank lines, including empty text, throws ArgumentException. A
            // line that is not a number throws FormatException from Convert.ToSingle.
            if (readedStrings.Count < 6)
            {
                throw new ArgumentException(ExceptionDescription.WorldFileShould6Lines, "worldFileText");
            }

            // Invariant culture makes "0.5" parse the same whatever the machine's decimal
            // separator. Line order: pixel width, row rotation, column rotation, pixel height,
            // then x and y of the upper-left pixel.
            horizontalResolution = Convert.ToSingle(readedStrings[0].Trim(), CultureInfo.InvariantCulture);
            rotationRow = Convert.ToSingle(readedStrings[1].Trim(), CultureInfo.InvariantCulture);
            rotationColumn = Convert.ToSingle(readedStrings[2].Trim(), CultureInfo.InvariantCulture);
            verticalResolution = Convert.ToSingle(readedStrings[3].Trim(), CultureInfo.InvariantCulture);
            upperLeftX = Convert.ToSingle(readedStrings[4].Trim(), CultureInfo.InvariantCulture);
            upperLeftY = Convert.ToSingle(readedStrings[5].Trim(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Create world file by bouding box and width height
        /// </summary>
        /// <param name="worldExtent">extent of map</param>
        /// <param name="imageWidth">width of map</param>
        /// <param name="imageHeight">height of map</param>
        public WorldFile(RectangleShape worldExtent, float imageWidth, float imageHeight)
        {
            Validators.CheckParameterIsNotNull(worldExtent, "worldExtent");
            // Example: an extent 1000 wide and 500 high on a 200x100 image gives 5 and -5. The
            // vertical value is negative because y falls as rows go down. A zero width or height
            // gives infinity, not an exception.
            horizontalResolution = (float)worldExtent.Width / (float)imageWidth;
            verticalResolution = -(float)worldExtent.Height / (float)imageHeight;
            // The stored point is the centre of the upper-left pixel, half a pixel right of and
            // below the extent corner. Example: corner (0, 500) with 5-unit pixels gives (2.5,
            // 497.5). Rotations stay zero.
            upperLeftX = (float)worldExtent.UpperLeftPoint.X + HorizontalResolution / 2f;
            upperLeftY = (float)worldExtent.UpperLeftPoint.Y - System.Math.Abs(VerticalResolution / 2f);
        }

        /// <summary>
        /// Constructor, by given six double value
        /// </summary>
        /// <param name="horizontalResolution">horizontalResolution</param>
        /// <param name="rotationRow">rotationRow</param>
        /// <param name="rotationColumn">rotationColumn</param>
        /// <param name="verticalResolution">verticalResolution</param>
        /// <param name="upperLeftX">upperLeftX</param>
        /// <param name="upperLeftY">upperLeftY</param>
        public WorldFile(double horizontalResolution, double rotationRow, double rotationColumn, double verticalResolution, double upperLeftX, double upperLeftY)
        {
            // Values are narrowed to float, which keeps about 7 significant digits. Example:
            // 1234567.89 is stored as 1234567.875.
            this.horizontalResolution = (float)horizontalResolution;
            this.rotationRow = (float)rotationRow;
            this.rotationColumn = (float)rotationColumn;
            this.verticalResolution = (float)verticalResolution;
            this.upperLeftX = (float)upperLeftX;
            this.upperLeftY = (float)upperLeftY;
        }

        /// <summary>
        /// Constructor, by given six float value
        /// </summary>
        /// <param name="horizontalResolution">horizontalResolution</param>
        /// <param name="rotationRow">rotationRow</param>
        /// <param name="rotationColumn">rotationColumn</param>
        /// <param name="verticalResolution">verticalResolution</param>
        /// <param name="upperLeftX">upperLeftX</param>
        /// <param name="upperLeftY">upperLeftY</param>
        public WorldFile(float horizontalResolution, float rotationRow, float rotationColumn, float verticalResolution, float upperLeftX, float upperLeftY)
        {
            this.horizontalResolution = horizontalResolution;
            this.rotationRow = rotationRow;
            this.rotationColumn = rotationColumn;
            this.verticalResolution = verticalResolution;
            this.upperLeftX = upperLeftX;
            this.upperLeftY = upperLeftY;
        }

        /// <summary>
        /// Gets the horizontal resolution of the world file.
        /// </summary>
        public float HorizontalResolution
        {
            get { return horizontalResolution; }
        }

        /// <summary>
        /// Gets the rotation on the rows of the world file.
        /// </summary>
        public float RotationRow
        {
            get { return rotationRow; }
        }

        /// <summary>
        /// Gets the rotation on the columns of the world file.
        /// </summary>
        public float RotationColumn
        {
            get { return rotationColumn; }
        }

        /// <summary>
        /// Gets the Vertical resolution of the world file.
        /// </summary>
        public float VerticalResolution
        {
            get { return verticalResolution; }
        }

        /// <summary>
        /// Gets the upper left x coordinate of an world file.
        /// </summary>
        public float UpperLeftX
        {
            get { return upperLeftX; }
        }

        /// <summary>
        /// Gets the upper left y coordinate of an world file.
        /// </summary>
        public float UpperLeftY
        {
            get { return upperLeftY; }
        }

        /// <summary>
        /// Reverses the extent constructor: steps half a pixel from the stored centre back to the
        /// outer corner, then spans width by height pixels. Rotation terms are not used. Example:
        /// (2.5, 497.5) with resolutions 5 and -5 on 200x100 gives (0, 500) to (1000, 0).
        /// </summary>
        public RectangleShape GetBoundingBox(float width, float height)
        {
            double x = UpperLeftX;
            double y = UpperLeftY;
            double dx = HorizontalResolution;
            // The absolute value gives the same box whether the vertical resolution is stored
            // positive or negative.
            double dy = Math.Abs(VerticalResolution);
            double minX = x - dx / 2;
            double maxY = y + dy / 2;
            double maxX = minX + (dx * width);
            double minY = maxY - (dy * height);
            // Arguments are in the order left, top, right, bottom.
            var boundingBox = new RectangleShape(minX, maxY, maxX, minY);
            return boundingBox;
        }
    }
}

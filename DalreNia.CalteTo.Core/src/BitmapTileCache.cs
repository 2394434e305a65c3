using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Keeps tile images as files, under CacheDirectory/CacheId/scale/, at the current scale of its
    /// tile matrix. A tile whose box is one cell of the matrix is kept as row/column.png (or .jpg);
    /// any other box, such as a whole view, is kept under its four edges, so that only the same box
    /// finds it again.
    /// </summary>
    [Serializable]
    public class BitmapTileCache
    {
        // An edge within this fraction of a cell of the cell's edge counts as the same edge.
        private const double cellTolerance = 1e-6;

        [Obfuscation(Exclude = true)]
        private string cacheDirectory;
        [Obfuscation(Exclude = true)]
        private string cacheId;
        [Obfuscation(Exclude = true)]
        private TileImageFormat imageFormat;
        [Obfuscation(Exclude = true)]
        private TileMatrix tileMatrix;

        /// <summary>
        /// Occurs when a tile image has been read from the cache; handlers may replace the tile.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<GottenCacheImageBitmapTileCacheEventArgs> GottenCacheImageBitmapTile;

        /// <summary>
        /// Initializes a new instance of the <see cref="BitmapTileCache"/> class.
        /// </summary>
        /// <param name="cacheDirectory">The folder the cache keeps its files in.</param>
        /// <param name="cacheId">The name of this cache's subfolder, so that caches can share a folder.</param>
        /// <param name="imageFormat">The format tiles are saved in.</param>
        /// <param name="tileMatrix">The matrix tiles are laid out by.</param>
        public BitmapTileCache(string cacheDirectory, string cacheId, TileImageFormat imageFormat, TileMatrix tileMatrix)
        {
            Validators.CheckParameterIsNotNullOrEmpty(cacheDirectory, "cacheDirectory");
            Validators.CheckParameterIsNotNull(tileMatrix, "tileMatrix");
            this.cacheDirectory = cacheDirectory;
            this.cacheId = cacheId ?? string.Empty;
            this.imageFormat = imageFormat;
            this.tileMatrix = tileMatrix;
        }

        /// <summary>
        /// Gets or sets the folder the cache keeps its files in.
        /// </summary>
        public string CacheDirectory
        {
            get { return cacheDirectory; }
            set { cacheDirectory = value; }
        }

        /// <summary>
        /// Gets or sets the name of this cache's subfolder.
        /// </summary>
        public string CacheId
        {
            get { return cacheId; }
            set { cacheId = value; }
        }

        /// <summary>
        /// Gets or sets the format tiles are saved in.
        /// </summary>
        public TileImageFormat ImageFormat
        {
            get { return imageFormat; }
            set { imageFormat = value; }
        }

        /// <summary>
        /// Gets or sets the matrix tiles are laid out by; its scale is the scale tiles are saved
        /// and looked up at.
        /// </summary>
        public TileMatrix TileMatrix
        {
            get { return tileMatrix; }
            set { tileMatrix = value; }
        }

        /// <summary>
        /// Gets the tile of the box at the matrix's scale. Its Bitmap is null when the cache has no
        /// image for the box; otherwise the tile owns the bitmap.
        /// </summary>
        public BitmapTile GetTile(RectangleShape tileBoundingBox)
        {
            Validators.CheckParameterIsNotNull(tileBoundingBox, "tileBoundingBox");

            RectangleShape boundingBox;
            string path = GetTilePath(tileBoundingBox, out boundingBox);
            FileBitmapTile tile = new FileBitmapTile(boundingBox, tileMatrix.Scale);
            tile.FilePathName = path;
            if (File.Exists(path))
            {
                // Read through memory so that the file is not held open by the bitmap.
                tile.Bitmap = new Bitmap(new MemoryStream(File.ReadAllBytes(path)));

                GottenCacheImageBitmapTileCacheEventArgs e = new GottenCacheImageBitmapTileCacheEventArgs(tile);
                OnGottenCacheImageBitmapTile(e);
                return e.BitmapTile;
            }
            return tile;
        }

        /// <summary>
        /// Saves the tile's bitmap under its box at the matrix's scale, replacing what was there.
        /// </summary>
        public void SaveTile(BitmapTile tile)
        {
            Validators.CheckParameterIsNotNull(tile, "tile");
            Validators.CheckParameterIsNotNull(tile.BoundingBox, "tile.BoundingBox");

            if (tile.Bitmap != null)
            {
                RectangleShape boundingBox;
                string path = GetTilePath(tile.BoundingBox, out boundingBox);
                SaveBitmap(tile.Bitmap, path);
            }
        }

        /// <summary>
        /// Cuts the bitmap, which shows the extent, into the matrix's cells and saves each cell that
        /// lies wholly inside the extent.
        /// </summary>
        public void SaveTiles(Bitmap bitmap, RectangleShape bitmapExtent)
        {
            Validators.CheckParameterIsNotNull(bitmap, "bitmap");
            Validators.CheckParameterIsNotNull(bitmapExtent, "bitmapExtent");

            foreach (TileMatrixCell cell in tileMatrix.GetIntersectingCells(bitmapExtent))
            {
                if (!IsInside(cell.BoundingBox, bitmapExtent))
                {
                    continue;
                }

                Rectangle source = ExtentHelper.ToScreenCoordinate(bitmapExtent, cell.BoundingBox, bitmap.Width, bitmap.Height);
                using (Bitmap tileBitmap = new Bitmap(tileMatrix.TileWidth, tileMatrix.TileHeight))
                {
                    using (Graphics graphics = Graphics.FromImage(tileBitmap))
                    {
                        // The whole bitmap is drawn through a scale transform, shifted so that the
                        // cell's part lands on the tile: libgdiplus misscales DrawImage's source
                        // rectangle when it spans the image's whole width or height but not both.
                        // Nearest neighbour keeps the tile's edge pixels from blending with what
                        // lies outside the bitmap.
                        graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                        graphics.PixelOffsetMode = PixelOffsetMode.Half;
                        graphics.ScaleTransform(tileBitmap.Width / (float)source.Width, tileBitmap.Height / (float)source.Height);
                        graphics.DrawImage(bitmap, -source.X, -source.Y, bitmap.Width, bitmap.Height);
                    }
                    SaveBitmap(tileBitmap, GetCellPath(cell));
                }
            }
        }

        /// <summary>
        /// Deletes every tile of this cache (the CacheId subfolder).
        /// </summary>
        public void ClearCache()
        {
            string folder = Path.Combine(cacheDirectory, cacheId);
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Raises the <see cref="GottenCacheImageBitmapTile"/> event.
        /// </summary>
        protected virtual void OnGottenCacheImageBitmapTile(GottenCacheImageBitmapTileCacheEventArgs e)
        {
            EventHandler<GottenCacheImageBitmapTileCacheEventArgs> handler = GottenCacheImageBitmapTile;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private string GetTilePath(RectangleShape tileBoundingBox, out RectangleShape boundingBox)
        {
            RowColumnRange range = tileMatrix.GetIntersectingRowColumnRange(tileBoundingBox);
            if (range.MinRowIndex == range.MaxRowIndex && range.MinColumnIndex == range.MaxColumnIndex)
            {
                TileMatrixCell cell = tileMatrix.GetCell(range.MinRowIndex, range.MinColumnIndex);
                if (IsSameBox(cell.BoundingBox, tileBoundingBox))
                {
                    boundingBox = cell.BoundingBox;
                    return GetCellPath(cell);
                }
            }

            boundingBox = tileBoundingBox;
            string name = string.Format(CultureInfo.InvariantCulture, "{0:R}_{1:R}_{2:R}_{3:R}",
                tileBoundingBox.UpperLeftPoint.X, tileBoundingBox.UpperLeftPoint.Y, tileBoundingBox.LowerRightPoint.X, tileBoundingBox.LowerRightPoint.Y);
            return Path.Combine(GetScaleFolder(), name + GetExtension());
        }

        private string GetCellPath(TileMatrixCell cell)
        {
            return Path.Combine(Path.Combine(GetScaleFolder(), cell.Row.ToString(CultureInfo.InvariantCulture)), cell.Column.ToString(CultureInfo.InvariantCulture) + GetExtension());
        }

        private string GetScaleFolder()
        {
            return Path.Combine(Path.Combine(cacheDirectory, cacheId), tileMatrix.Scale.ToString(CultureInfo.InvariantCulture));
        }

        private string GetExtension()
        {
            return imageFormat == TileImageFormat.Jpeg ? ".jpg" : ".png";
        }

        private void SaveBitmap(Bitmap bitmap, string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            bitmap.Save(path, imageFormat == TileImageFormat.Jpeg ? System.Drawing.Imaging.ImageFormat.Jpeg : System.Drawing.Imaging.ImageFormat.Png);
        }

        private bool IsSameBox(RectangleShape cellBox, RectangleShape box)
        {
            double tolerance = cellBox.Width * cellTolerance;
            return Math.Abs(cellBox.UpperLeftPoint.X - box.UpperLeftPoint.X) <= tolerance
                && Math.Abs(cellBox.UpperLeftPoint.Y - box.UpperLeftPoint.Y) <= tolerance
                && Math.Abs(cellBox.LowerRightPoint.X - box.LowerRightPoint.X) <= tolerance
                && Math.Abs(cellBox.LowerRightPoint.Y - box.LowerRightPoint.Y) <= tolerance;
        }

        private static bool IsInside(RectangleShape cellBox, RectangleShape extent)
        {
            double tolerance = cellBox.Width * cellTolerance;
            return cellBox.UpperLeftPoint.X >= extent.UpperLeftPoint.X - tolerance
                && cellBox.UpperLeftPoint.Y <= extent.UpperLeftPoint.Y + tolerance
                && cellBox.LowerRightPoint.X <= extent.LowerRightPoint.X + tolerance
                && cellBox.LowerRightPoint.Y >= extent.LowerRightPoint.Y - tolerance;
        }
    }
}

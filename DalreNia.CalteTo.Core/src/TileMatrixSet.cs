using System;
using System.Collections.ObjectModel;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Describes a set of tile matrices in a tile matrix set
    /// </summary>
    [Serializable]
    public class TileMatrixSet
    {
        [Obfuscation(Exclude = true)]
        private string id;
        [Obfuscation(Exclude = true)]
        private string crs;
        [Obfuscation(Exclude = true)]
        private Collection<TileMatrix> tileMatrices;

        /// <summary>
        /// Initializes a new instance of the <see cref="TileMatrixSet"/> class.
        /// </summary>
        /// <param name="id">id</param>
        /// <param name="crs">crs</param>
        public TileMatrixSet(string id, string crs)
        {
            // The collection is created here and has no setter, so it is never null; callers fill
            // it through TileMatrices rather than replacing it.
            tileMatrices = new Collection<TileMatrix>();
            // Id and crs are stored as given, without checks; the parameterless constructor passes
            // empty strings for both.
            this.id = id;
            this.crs = crs;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TileMatrixSet"/> class.
        /// </summary>
        public TileMatrixSet() : this(string.Empty, string.Empty) { }

        /// <summary>
        /// Gets the tile matrices.
        /// </summary>
        /// <value>The tile matrices.</value>
        public Collection<TileMatrix> TileMatrices { get { return tileMatrices; } }

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        public string Id { get { return id; } set { id = value; } }

        /// <summary>
        /// Gets or sets the CRS
        /// </summary>
        /// <value>The CRS.</value>
        public string Crs { get { return crs; } set { crs = value; } }
    }
}

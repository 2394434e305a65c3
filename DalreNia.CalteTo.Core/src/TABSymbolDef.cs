namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A object to describe the TABDef
    /// </summary>
    internal class TABSymbolDef
    {
        // Structure used to hold definition of marker's symbols.
        // Note that nPointSize will be very large when using bitmap symbols, due
        // to the fact that we need to support up to 256 x 256 symbols bitmaps.

        /// <summary>
        /// Initializes an instance of the <see cref="TABSymbolDef"/> class.
        /// </summary>
        /// <param name="nRefCount">The number of references to this object.</param>
        /// <param name="nSymbolNo">The symbol index in the list of definitions.</param>
        /// <param name="nPointSize">The pointsize</param>
        /// <param name="_nUnknownValue_">An unknown value.</param>
        /// <param name="rgbColor">The color of the symbol.</param>
        public TABSymbolDef(int nRefCount, short nSymbolNo, short nPointSize, byte _nUnknownValue_, int rgbColor)
        {
            this.nRefCount = nRefCount;
            this.nSymbolNo = nSymbolNo;
            this.nPointSize = nPointSize;
            this._nUnknownValue_ = _nUnknownValue_;
            this.rgbColor = rgbColor;
        }

        /// <summary>
        /// Leaves every field at zero, for callers that fill the public fields afterwards.
        /// </summary>
        public TABSymbolDef() { }

        public int nRefCount;//'number of references to this object'
        public short nSymbolNo; //'index in list of symbol defs'
        /// <summary>
        /// Held as a short, so it cannot exceed 32767, even for the large values that bitmap
        /// symbols need.
        /// </summary>
        public short nPointSize;
        public byte _nUnknownValue_;
        public int rgbColor;
    }
}

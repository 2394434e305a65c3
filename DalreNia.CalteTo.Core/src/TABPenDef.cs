namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A pen of the .MAP drawing tools: a width in pixels or, when nPointWidth is above 0, in
    /// tenths of a point, a MapInfo line pattern and a 0xRRGGBB colour.
    /// </summary>
    internal class TABPenDef
    {
        public TABPenDef(int nRefCount, byte nPixelWidth, byte nLinePattern, int nPointWidth, int rgbColor)
        {
            this.nRefCount = nRefCount;
            this.nPixelWidth = nPixelWidth;
            this.nLinePattern = nLinePattern;
            this.nPointWidth = nPointWidth;
            this.rgbColor = rgbColor;
        }

        public TABPenDef() { }

        public int nRefCount;
        public byte nPixelWidth;
        public byte nLinePattern;
        public int nPointWidth;
        public int rgbColor;
    }
}

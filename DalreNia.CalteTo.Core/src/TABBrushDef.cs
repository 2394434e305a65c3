namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A brush of the .MAP drawing tools: a MapInfo fill pattern, a transparency flag and the
    /// foreground and background 0xRRGGBB colours.
    /// </summary>
    internal class TABBrushDef
    {
        public TABBrushDef(int nRefCount, byte nFillPattern, byte bTransparentFill, int rgbFGColor, int rgbBGColor)
        {
            this.nRefCount = nRefCount;
            this.nFillPattern = nFillPattern;
            this.bTransparentFill = bTransparentFill;
            this.rgbFGColor = rgbFGColor;
            this.rgbBGColor = rgbBGColor;
        }

        public TABBrushDef() { }

        public int nRefCount;
        public byte nFillPattern;
        public byte bTransparentFill;
        public int rgbFGColor;
        public int rgbBGColor;
    }
}

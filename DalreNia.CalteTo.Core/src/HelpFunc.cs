namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Small helpers for the R-tree index geometry.
    /// </summary>
    internal static class HelpFunc
    {
        /// <summary>
        /// Orders two corners so that (x1, y1) is the lower left and (x2, y2) the upper right.
        /// </summary>
        internal static void NormalizeToArea_D(ref double x1, ref double y1, ref double x2, ref double y2)
        {
            double temp;
            if (x1 > x2)
            {
                temp = x1;
                x1 = x2;
                x2 = temp;
            }
            if (y1 > y2)
            {
                temp = y1;
                y1 = y2;
                y2 = temp;
            }
        }
    }
}

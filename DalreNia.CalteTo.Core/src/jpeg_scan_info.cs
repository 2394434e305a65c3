/*
 * Holds one scan's component count, up to four component indexes, and Ss, Se, Ah, Al.
 */
namespace DalreNia.CalteTo.Core
{
    internal class jpeg_scan_info
    {
        public int comps_in_scan;
        public int[] component_index = new int[4];
        public int Ss, Se;
        public int Ah, Al;
    }
}

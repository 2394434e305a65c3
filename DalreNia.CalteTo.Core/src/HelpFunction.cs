namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Angle unit conversions for the grid conversions, which take and give degrees but compute
    /// in radians.
    /// </summary>
    internal static class HelpFunction
    {
        internal static double Degree2Radian(double degree)
        {
            return degree * DataConst.DEG_TO_RAD;
        }

        internal static double Radian2Degree(double radian)
        {
            return radian * DataConst.RAD_TO_DEG;
        }
    }
}

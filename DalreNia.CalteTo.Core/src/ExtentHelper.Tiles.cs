namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// The size of a pixel in world units at a scale, for the tile matrices.
	/// </summary>
	internal static partial class ExtentHelper
	{
		/// <summary>
		/// World units per pixel at the scale, with pixels of 1/dpi inch: a scale of 96 000 in
		/// meters at 96 dpi gives 25.4 meters.
		/// </summary>
		internal static double GetResolutionFromScale(double scale, GeographyUnit unit, double dpi)
		{
			return scale / (GetInchesPerUnit(unit) * dpi);
		}
	}
}

namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// Value struct; copies on assignment, so changing a copy leaves the source unchanged.
	/// </summary>
	internal struct ProjUV
	{
		internal double u;/* longitude   x  ; east;  metres*/
		internal double v;/* latitude    y  ; north; metres*/
	}
}

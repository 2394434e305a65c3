namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// The side through which an iso line leaves a grid cell, in the cell's frame where it came in
	/// on the left: by the left-top, right-top, right-bottom or left-bottom side, or through none
	/// when it only touches a corner.
	/// </summary>
	internal enum IntersectionStatus
	{
		TangentNone = 0,
		ExitLT = 1,
		ExitRT = 2,
		ExitRB = 3,
		ExitLB = 4
	}
}

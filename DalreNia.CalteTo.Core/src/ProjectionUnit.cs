namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// meter, US survey foot, etc.
	/// </summary>
	internal class ProjectionUnit
	{
		/// <summary>
		/// Kept as text, so it must be parsed before use.
		/// </summary>
		internal string toMeterValue; // multiply by value to get meters
		internal ProjectionUnit( string id, string to_meter, string name )
		{
			toMeterValue = to_meter;
		}
	}
}

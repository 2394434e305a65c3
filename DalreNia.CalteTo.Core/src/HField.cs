/*
 * Groups HIntens, XComponent and YComponent strings, copied together by value as a struct.
 */
namespace DalreNia.CalteTo.Core
{
	internal struct HField
	{
		public string HIntens;
		public string XComponent;
		public string YComponent;
	}
}

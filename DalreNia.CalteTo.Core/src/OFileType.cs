/*
 * File type codes 1 to 3: image, reduced image and page.
 */
namespace DalreNia.CalteTo.Core
{
	internal enum OFileType
	{
		IMAGE = 1,
		REDUCEDIMAGE = 2,
		PAGE = 3
	}
}

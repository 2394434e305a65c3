/*
 * Tab or Mif file kind; Tab is zero and Mif follows as one.
 */
namespace DalreNia.CalteTo.Core
{
	internal enum ManagedTabFileType
	{
		Tab = 0,
		Mif
	}
}

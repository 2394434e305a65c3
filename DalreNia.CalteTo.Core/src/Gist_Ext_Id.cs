/*
 * Point and rectangle ids; gist_numext, 2, equals the count of ids before it.
 */
using System;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
	[Serializable()]
	[Obfuscation(Exclude=true)]
	internal enum Gist_Ext_Id
	{
		rt_point_ext_id = 0,
		rt_rect_ext_id = 1,
		gist_numext = 2
	}
}

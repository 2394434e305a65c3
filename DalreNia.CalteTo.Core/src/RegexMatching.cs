/*
 * Apply a pattern to the first match only (zero) or to every match.
 */
using System;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
	[Serializable()]
	public enum RegexMatching
	{
		MatchFirstOnly = 0,
		MatchAll = 1
	}
}

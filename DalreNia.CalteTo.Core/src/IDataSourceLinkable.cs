/*
 * Get-only properties that return mutable collections of link expressions and LinkSource entries.
 */
using System.Collections.ObjectModel;

namespace DalreNia.CalteTo.Core
{
	internal interface IDataSourceLinkable
	{
		Collection<string> LinkExpressions { get; }
		Collection<LinkSource> LinkSources { get; }
	}
}

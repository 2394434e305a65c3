/*
 * Lists the kinds of JSON value. unknown is zero, so an unassigned GeoJsonType reads as unknown.
 */
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
	[Obfuscation(Exclude=true, ApplyToMembers=true)] 
    internal enum GeoJsonType
    {
        unknown,
        @string,
        number,
        boolean,
        @object,
        array,
        @null
    }
}

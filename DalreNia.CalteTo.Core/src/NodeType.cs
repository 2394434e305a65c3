/*
 * Tags a tree entry as Node (zero) or Leaf (one).
 */
namespace DalreNia.CalteTo.Core
{
	internal enum NodeType
	{
		Node,
		Leaf
	}
}

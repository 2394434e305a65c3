/*
 * A node in a singly linked list of error handlers; psNext links to the following node.
 */
namespace DalreNia.CalteTo.Core
{
    internal class CPLErrorHandlerNode
    {
        public CPLErrorHandlerNode psNext;
        public CPLErrorHandler pfnHandler;
    }
}

/*
 * Pairs a Node with a distance so that sorting orders these elements by that distance, smallest
 * first.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    internal class NodeElement : IComparable
    {
        public double minDistance;
        public Node node;

        public NodeElement(double minDist, Node node)
        {
            this.minDistance = minDist;
            this.node = node;
        }

        /// <summary>
        /// Only minDistance is compared, so the node plays no part in the order.
        /// </summary>
        public int CompareTo(object rhs)
        {
            NodeElement e = (NodeElement)rhs;
            return this.minDistance.CompareTo(e.minDistance);
        }
    }
}

/*
 * Pairs a Vertex with a label string, an integer list and a flag. The constructor starts the list
 * empty and the flag false, and ToString returns the vertex's text.
 */
using System.Collections.Generic;

namespace DalreNia.CalteTo.Core
{
    internal class ShpPoint
    {

        /// <summary>
        /// The vertex of the point
        /// </summary>
        public Vertex Vertex { get; set; }

        public string Lable { get; set; }

        public List<int> Indices { get; set; }

        public bool IsConnectToInner { get; set; }

        public ShpPoint()
        {
            this.IsConnectToInner = false;
            Indices = new List<int>();
        }
        public override string ToString()
        {
            return Vertex.ToString();
        }
    }
}

// Stand-in for the old NetTopologySuite's untyped STRtree (that build is served by no registry):
// items go in by Envelope and Query hands back an ArrayList, as its callers in 001 expect. The tree
// itself is NetTopologySuite 2.6's STRtree<object>.
using System.Collections;
using NetTopologySuite.Geometries;
using NetTopologySuite.Index.Strtree;

namespace GisSharpBlog.NetTopologySuite.Index.Strtree
{
    public class STRtree
    {
        private readonly STRtree<object> tree;

        public STRtree()
        {
            tree = new STRtree<object>();
        }

        public STRtree(int nodeCapacity)
        {
            tree = new STRtree<object>(nodeCapacity);
        }

        public void Insert(Envelope itemEnv, object item)
        {
            tree.Insert(itemEnv, item);
        }

        public void Build()
        {
            tree.Build();
        }

        public IList Query(Envelope searchEnv)
        {
            return new ArrayList((ICollection)tree.Query(searchEnv));
        }
    }
}

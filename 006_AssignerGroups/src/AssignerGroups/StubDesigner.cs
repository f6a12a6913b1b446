/*
 * Tree node with an int Guid and a list of child nodes, which PrintPane appends to. InsertView
 * finds a node by guid with a pre-order depth-first search, and SortPartition returns the node's
 * guid with a summary of each direct child from ReducePlugin. ListAspect defaults to that same
 * summary; the virtual members let derived nodes send richer data.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerGroups;

namespace PRIRORA.AssignerGroups
{
    internal class StubDesigner
    {
        private int previousName;
        private List<StubDesigner> nodeDisposed;
        private bool childFont;

        public StubDesigner(int outputID)
        {
            this.Guid = outputID;
            this.Children = new List<StubDesigner>();
            this.HaveParsedChildren = false;
        }

        public int Guid
        {
            get { return previousName; }
            private set { previousName = value; }
        }

        public List<StubDesigner> Children
        {
            get { return nodeDisposed; }
            private set { nodeDisposed = value; }
        }

        protected bool HaveParsedChildren
        {
            get { return childFont; }
            set { childFont = value; }
        }

        public void PrintPane(StubDesigner outputID)
        {
            this.Children.Add(outputID);
        }

        /// <summary>
        /// Checks this node before its children, in insertion order, and returns the first match or
        /// null; for a root 1 with children 2 and 3, where 2 has child 4, a search for 4 visits 1,
        /// 2, 4.
        /// </summary>
        public StubDesigner InsertView(int outputID)
        {
            if (this.Guid == outputID)
            {
                return this;
            }
            foreach (var child in this.Children)
            {
                var found = child.InsertView(outputID);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        public virtual GtNodeChildData SortPartition()
        {
            // Only one level deep: each child gives its own summary, and grandchildren are not
            // included.
            return new GtNodeChildData(this.Guid, this.Children.Select(tn => tn.ReducePlugin()));
        }

        public virtual GroupTreeNodeData ReducePlugin()
        {
            return new GroupTreeNodeData(this.Guid);
        }

        public virtual GroupTreeNodeData ListAspect()
        {
            return this.ReducePlugin();
        }
    }
}

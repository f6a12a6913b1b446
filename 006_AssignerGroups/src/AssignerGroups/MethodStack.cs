/*
 * A tree node identified by an integer guid, with child nodes added through ExtractWindow. Lookups
 * walk the subtree depth-first by guid. The virtual data methods let subclasses supply their own
 * payloads. By default, child data is the list of each child's detailed data, and root data is the
 * node's own detailed data.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerGroups;

namespace PRIRORA.AssignerGroups
{
    internal class MethodStack
    {
        private int _guid;

        private List<MethodStack> _children;

        private bool _haveParsedChildren;

        public MethodStack(int guid)
        {
            Guid = guid;
            Children = new List<MethodStack>();
            HaveParsedChildren = false;
        }

        public int Guid
        {
            get => _guid;
            private set => _guid = value;
        }

        public List<MethodStack> Children
        {
            get => _children;
            private set => _children = value;
        }

        protected bool HaveParsedChildren
        {
            get => _haveParsedChildren;
            set => _haveParsedChildren = value;
        }

        public void ExtractWindow(MethodStack child)
        {
            Children.Add(child);
        }

        /// <summary>
        /// Checks this node first, then each child's subtree in insertion order, returning the
        /// first match. Returns null when no node in the subtree has the guid.
        /// </summary>
        public MethodStack SearchNodeWithGuid(int guid)
        {
            if (Guid == guid)
            {
                return this;
            }
            foreach (MethodStack child in Children)
            {
                MethodStack item = child.SearchNodeWithGuid(guid);
                if (item != null)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Only direct children are included, each through its own possibly overridden
        /// GetNodeDetailedData.
        /// </summary>
        public virtual GtNodeChildData GetNodeChildData()
        {
            return new GtNodeChildData(Guid, Children.Select(node => node.GetNodeDetailedData()));
        }

        public virtual GroupTreeNodeData GetNodeDetailedData()
        {
            return new GroupTreeNodeData(Guid);
        }

        public virtual GroupTreeNodeData GetRootNodeData()
        {
            return GetNodeDetailedData();
        }
    }
}

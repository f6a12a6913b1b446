/*
 * Builds a tree of integer ids, searches it, and turns nodes into GroupTreeNodeData or
 * GtNodeChildData records. Children are appended with ExtractDomain, and the conversion methods
 * are virtual so subclasses can supply richer records.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerGroups;

namespace AssignerGroups.Debugger
{
    class StoreEditor
    {
        public StoreEditor(int guid)
        {
            Guid = guid;
            Children = new List<StoreEditor>();
            HaveParsedChildren = false;
        }

        public int Guid { get; private set; }
        public List<StoreEditor> Children { get; private set; }
        protected bool HaveParsedChildren { get; set; }

        public void ExtractDomain(StoreEditor child)
        {
            Children.Add(child);
        }

        /// <summary>
        /// Depth-first pre-order search: checks this node, then each child subtree in list order,
        /// and returns the first match or null.
        /// </summary>
        public StoreEditor OrderPath(int spriteGuid)
        {
            if (Guid == spriteGuid)
            {
                return this;
            }

            foreach (StoreEditor child in Children)
            {
                StoreEditor result = child.OrderPath(spriteGuid);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Pairs this id with one record per direct child, not grandchildren; Select is lazy, so
        /// children convert only when enumerated.
        /// </summary>
        public virtual GtNodeChildData NavigateMemory()
        {
            return new GtNodeChildData(Guid, Children.Select(x => x.UncheckProject()));
        }

        public virtual GroupTreeNodeData UncheckProject()
        {
            return new GroupTreeNodeData(Guid);
        }

        public virtual GroupTreeNodeData CleanOutline()
        {
            return UncheckProject();
        }
    }
}

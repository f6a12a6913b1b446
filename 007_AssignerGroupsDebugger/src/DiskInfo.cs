/*
 * Builds a tree of nodes, each keyed by an integer Guid and holding a mutable list of child nodes.
 * OrderDevice links children, ResolveTreeNode finds a node by id depth-first, and virtual methods
 * convert nodes to group tree data for subclasses to override.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerGroups;

namespace AssignerGroups.Debugger
{
    class DiskInfo
    {
        public DiskInfo(int queryHeader)
        {
            Guid = queryHeader;
            Children = new List<DiskInfo>();
            HaveParsedChildren = false;
        }

        public int Guid { get; private set; }
        public List<DiskInfo> Children { get; private set; }

        protected bool HaveParsedChildren { get; set; }

        public void OrderDevice(DiskInfo queryHeader)
        {
            Children.Add(queryHeader);
        }

        public DiskInfo ResolveTreeNode(int queryHeader)
        {
            // This node is checked before its children, so it wins over any descendant with the
            // same id; null means nothing in the subtree matched.
            if (Guid == queryHeader)
            {
                return this;
            }

            foreach (DiskInfo device in Children)
            {
                DiskInfo child = device.ResolveTreeNode(queryHeader);
                if (child != null)
                {
                    return child;
                }
            }

            return null;
        }

        public virtual GtNodeChildData InsertTextFile()
        {
            // Only direct children are converted, each through its own ToggleWindow; Select is
            // deferred, so Children is read when the sequence is enumerated.
            return new GtNodeChildData(Guid, Children.Select(existing => existing.ToggleWindow()));
        }

        public virtual GroupTreeNodeData ToggleWindow()
        {
            return new GroupTreeNodeData(Guid);
        }

        public virtual GroupTreeNodeData CleanTemplate()
        {
            return ToggleWindow();
        }
    }
}

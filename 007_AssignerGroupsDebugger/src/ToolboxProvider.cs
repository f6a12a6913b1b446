/*
 * A tree node with an int guid and an ordered list of children, used by GroupDebugger for both
 * group trees. Children are appended with SearchPath, and a node is found by guid with
 * RemoveXmlFile. The three virtual methods produce the data sent to clients, and subclasses can
 * override them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerGroups;

namespace AssignerGroups.Debugger
{
    internal class ToolboxProvider
    {
        private int m_guid;
        private List<ToolboxProvider> m_children;
        private bool m_haveParsedChildren;

        public ToolboxProvider(int guid)
        {
            Guid = guid;
            Children = new List<ToolboxProvider>();
            HaveParsedChildren = false;
        }

        public int Guid
        {
            get => m_guid;
            private set => m_guid = value;
        }

        public List<ToolboxProvider> Children
        {
            get => m_children;
            private set => m_children = value;
        }

        protected bool HaveParsedChildren
        {
            get => m_haveParsedChildren;
            set => m_haveParsedChildren = value;
        }

        public void SearchPath(ToolboxProvider child)
        {
            Children.Add(child);
        }

        /// <summary>
        /// Depth-first lookup that leaves the tree unchanged. It returns this node on a match,
        /// otherwise the first match among the children in insertion order, otherwise null.
        /// </summary>
        public ToolboxProvider RemoveXmlFile(int guid)
        {
            if (Guid == guid)
            {
                return this;
            }

            foreach (var ele in Children)
            {
                ToolboxProvider childNodeProvider = ele.RemoveXmlFile(guid);
                if (childNodeProvider != null)
                {
                    return childNodeProvider;
                }
            }

            return null;
        }

        public virtual GtNodeChildData DeploySymbol()
        {
            // Goes only one level deep: each child contributes its EditSymbol summary. Select is
            // deferred, so the children are summarised when the sequence is enumerated.
            return new GtNodeChildData(Guid, Children.Select(child => child.EditSymbol()));
        }

        public virtual GroupTreeNodeData EditSymbol()
        {
            return new GroupTreeNodeData(Guid);
        }

        public virtual GroupTreeNodeData CheckEmulator()
        {
            return EditSymbol();
        }
    }
}

/*
 * Tree node identified by an integer guid, with children appended in order through SplitBookmark.
 * GenerateAspect finds a node by guid anywhere below it, and EditFile reports summaries of the
 * direct children. The virtual methods let subclasses supply richer summary and detailed data; in
 * the base class, detailed data is just the summary.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerGroups;

namespace PRIRORA.AssignerGroups
{
    class TeltanexConverter
    {
        public TeltanexConverter(int guid)
        {
            Guid = guid;
            Children = new List<TeltanexConverter>();
            HaveParsedChildren = false;
        }
        public int Guid { get; private set; }
        public List<TeltanexConverter> Children { get; private set; }

        protected bool HaveParsedChildren { get; set; }
        public void SplitBookmark(TeltanexConverter child)
        {
            Children.Add(child);
        }

        public TeltanexConverter GenerateAspect(int nodeGuid)
        {
            if (Guid == nodeGuid) return this;

            // Searches depth-first in child order. Select is lazy, so the search stops at the
            // first match, and an unknown guid yields null.
            return Children.Select(child => child.GenerateAspect(nodeGuid)).FirstOrDefault(found => found != null);
        }

        public virtual GtNodeChildData EditFile()
        {
            return new GtNodeChildData(Guid, Children.Select(child => child.GenerateSymbol()));
        }

        public virtual GroupTreeNodeData GenerateSymbol()
        {
            return new GroupTreeNodeData(Guid);
        }

        public virtual GroupTreeNodeData UnregisterPane()
        {
            return GenerateSymbol();
        }
    }
}

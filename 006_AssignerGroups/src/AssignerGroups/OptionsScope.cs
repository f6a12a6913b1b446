/*
 * Generic tree node with an int guid and an ordered child list. Subclasses override the three data
 * methods and use HaveParsedChildren to fill their children lazily. A request walks from a root
 * with SelectDomain, then AddDeployment or PrintCommand turns the node it found into published
 * data.
 */
using System.Collections.Generic;
using System.Linq;

using PRIRORA.AssignerGroups;

namespace PRIRORA.AssignerGroups
{
    /// <summary>
    /// Represents a node within our tree for serverside data gathering.
    /// </summary>
    internal class OptionsScope
    {
        private int currentLock;
        private List<OptionsScope> queryDisposed;
        private bool childValues;

        #region Construction

        public OptionsScope(int activeManager)
        {
            Guid = activeManager;
            Children = new List<OptionsScope>();
            HaveParsedChildren = false;
        }
        #endregion

        public int Guid
        {
            get { return currentLock; }
            private set { currentLock = value; }
        }

        public List<OptionsScope> Children
        {
            get { return queryDisposed; }
            private set {queryDisposed = value;}
        }

        /// <summary>
        /// Set by subclasses once their children have been built, so later requests skip
        /// rebuilding.
        /// </summary>
        protected bool HaveParsedChildren
        {
            get { return childValues; }
            set { childValues = value; }
        }

        public void ReducePackage(OptionsScope activeManager)
        {
            Children.Add(activeManager);
        }

        /// <summary>
        /// Depth-first, pre-order search: first this node, then each child subtree in list order;
        /// returns the first node with a matching guid, or null if none matches.
        /// </summary>
        public OptionsScope SelectDomain(int activeManager)
        {
            if (Guid == activeManager)
            {
                return this;
            }

            foreach(var child in Children)
            {
                var result = child.SelectDomain(activeManager);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        public virtual GtNodeChildData AddDeployment()
        {
            // Summarises each child with its simple node data; Select is deferred, so the children
            // are read whenever the sequence is enumerated.
            return new GtNodeChildData(Guid, Children.Select(c => c.FindDrive()));
        }

        public virtual GroupTreeNodeData FindDrive()
        {
            return new GroupTreeNodeData(Guid);
        }

        public virtual GroupTreeNodeData PrintCommand()
        {
            return FindDrive();
        }
    }
}

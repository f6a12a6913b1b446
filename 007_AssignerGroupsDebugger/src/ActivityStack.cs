/*
 * Two command classes each store a RootNodeType and an int at construction and, when RebuildServer
 * is called, pass both to a method on the shared GroupDebugger singleton. ActivityStack forwards
 * them to CleanSolution, and StoreLoader forwards them to SearchDatabase. ConnectionContext builds
 * a tree of nodes keyed by an integer Guid. Children are appended, a depth-first search finds a
 * node by its Guid, and BuildFile turns a node and its direct children into GtNodeChildData.
 */
namespace AssignerGroups.Debugger {
    using System;
    using System.Linq;
    using PRIRORA.AssignerGroups;
    using PRIRORA.UtilsLib;

    internal class ActivityStack : XmlFileToken {
        private RootNodeType outputCollection;

        private int childWrapper;
        public ActivityStack(RootNodeType outputCollection, int childWrapper) {
            RootNodeType = outputCollection;
            NodeGuid = childWrapper;
        }

        private RootNodeType RootNodeType { get => outputCollection; set => outputCollection = value; }

        private int NodeGuid { get => childWrapper; set => childWrapper = value; }

        /// <summary>
        /// The stored pair cannot change after construction because both property setters are
        /// private, so repeated calls send the same arguments.
        /// </summary>
        public void RebuildServer() {
            Singleton<GroupDebugger>.Instance.CleanSolution(RootNodeType, NodeGuid);
        }
    }

    internal class StoreLoader : XmlFileToken {
        private RootNodeType outputCollection;

        private int childWrapper;
        public StoreLoader(RootNodeType outputCollection, int childWrapper) {
            RootNodeType = outputCollection;
            NodeGuid = childWrapper;
        }

        private RootNodeType RootNodeType { get => outputCollection; set => outputCollection = value; }

        private int NodeGuid { get => childWrapper; set => childWrapper = value; }

        /// <summary>
        /// This matches ActivityStack.RebuildServer except that it calls SearchDatabase instead of
        /// CleanSolution.
        /// </summary>
        public void RebuildServer() {
            Singleton<GroupDebugger>.Instance.SearchDatabase(RootNodeType, NodeGuid);
        }
    }

    internal class ConnectionContext {
        private int parentLine;

        private System.Collections.Generic.List<ConnectionContext> rootData;

        private bool versionHeader;
        public ConnectionContext(int outputCollection) {
            Guid = outputCollection;
            Children = new System.Collections.Generic.List<ConnectionContext>();
            HaveParsedChildren = false;
        }

        public int Guid { get => parentLine; private set => parentLine = value; }

        public System.Collections.Generic.List<ConnectionContext> Children {
            get => rootData; private set => rootData = value;
        }

        protected bool HaveParsedChildren { get => versionHeader; set => versionHeader = value; }

        /// <summary>
        /// The child is appended with no check for duplicates or null, and ExtractDialog will later
        /// search whatever was added.
        /// </summary>
        public void FormatXmlFile(ConnectionContext outputCollection) {
            Children.Add(outputCollection);
        }

        /// <summary>
        /// The search is pre-order. It checks this node's Guid first, then each child's subtree in
        /// insertion order, and returns the first match. If a Guid appears twice, the earlier one
        /// wins. It returns null when no node in the subtree matches.
        /// </summary>
        public ConnectionContext ExtractDialog(int outputCollection) {
            if (Guid == outputCollection) {
                return this;
            }

            foreach (var j in Children) {
                var childWrapper = j.ExtractDialog(outputCollection);

                if (childWrapper != null) {
                    return childWrapper;
                }
            }

            return null;
        }

        /// <summary>
        /// Only direct children are included, and each child contributes the result of its own
        /// UnregisterSelection, so grandchildren do not appear unless a subclass overrides that
        /// method.
        /// </summary>
        public virtual GtNodeChildData BuildFile() {
            return new GtNodeChildData(Guid,
                Children.Select(outputCollection => outputCollection.UnregisterSelection()));
        }

        public virtual GroupTreeNodeData UnregisterSelection() {
            return new GroupTreeNodeData(Guid);
        }

        /// <summary>
        /// By default this gives the same result as UnregisterSelection, and subclasses can
        /// override either one separately.
        /// </summary>
        public virtual GroupTreeNodeData ReducePackage() {
            return this.UnregisterSelection();
        }
    }

    internal interface ConditionEditor {
        int ReduceDisk { get; }

        int SplitQueue { get; }
    }

    internal interface MethodToken {
        event EventHandler addressInitialized;

        bool BuildTextFile();

        void FormatSolution();
    }

    internal interface XmlFileToken {
        void RebuildServer();
    }
}

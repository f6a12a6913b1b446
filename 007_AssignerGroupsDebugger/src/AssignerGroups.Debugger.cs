/*
 * Two small command objects each capture a RootNodeType and an int id when built, and hand that
 * pair to the shared GroupDebugger instance when ChangeMemory runs: one calls FindStub, the other
 * DisposeProject. Both implement TemplateEditor, so a caller can hold either one and run it later.
 * AssemblyTree is an int-keyed tree with a depth-first lookup and builds node data for itself and
 * its direct children.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AssignerGroups.Debugger
{
    /// <summary>
    /// Stores the pair at construction; nothing reaches GroupDebugger until ChangeMemory is called.
    /// </summary>
    internal class BitmapFactory : TemplateEditor
    {

        private PRIRORA.AssignerGroups.RootNodeType activeSession;

        private int parentLock;

        public BitmapFactory(PRIRORA.AssignerGroups.RootNodeType activeSession, int parentLock)
        {
            RootNodeType = activeSession;
            NodeGuid = parentLock;
        }

        private PRIRORA.AssignerGroups.RootNodeType RootNodeType
        {
            get => activeSession;
            set => activeSession = value;
        }

        private int NodeGuid
        {
            get => parentLock;
            set => parentLock = value;
        }

        public void ChangeMemory()
        {
            // The singleton instance is fetched here on each call, not when the object is built.
            Singleton<GroupDebugger>.Instance.FindStub(RootNodeType, NodeGuid);
        }
    }
}
namespace AssignerGroups.Debugger
{
    /// <summary>
    /// Same shape as BitmapFactory, but sends the stored pair to DisposeProject instead.
    /// </summary>
    internal class ReferenceDesigner : TemplateEditor
    {

        private PRIRORA.AssignerGroups.RootNodeType activeSession;

        private int parentLock;

        public ReferenceDesigner(PRIRORA.AssignerGroups.RootNodeType activeSession, int parentLock)
        {
            RootNodeType = activeSession;
            NodeGuid = parentLock;
        }

        private PRIRORA.AssignerGroups.RootNodeType RootNodeType
        {
            get => activeSession;
            set => activeSession = value;
        }

        private int NodeGuid
        {
            get => parentLock;
            set => parentLock = value;
        }

        public void ChangeMemory()
        {
            Singleton<GroupDebugger>.Instance.DisposeProject(RootNodeType, NodeGuid);
        }
    }
}
namespace AssignerGroups.Debugger
{

    internal interface BuilderScope
    {
        event EventHandler dataHandle;

        bool SortPackage();

        void IncreaseProject();
    }

}
namespace AssignerGroups.Debugger
{
    internal class AssemblyTree
    {

        private int versionToken;

        private List<AssemblyTree> activePath;

        private bool currentHandler;

        public AssemblyTree(int activeSession)
        {
            Guid = activeSession;
            // Children starts empty, so CheckWindow and ProcessPlugin work right after
            // construction without a null check.
            Children = new List<AssemblyTree>();
            HaveParsedChildren = false;
        }

        public int Guid
        {
            get => versionToken;
            private set => versionToken = value;
        }

        public List<AssemblyTree> Children
        {
            get => activePath;
            private set => activePath = value;
        }

        protected bool HaveParsedChildren
        {
            get => currentHandler;
            set => currentHandler = value;
        }


        public void CheckWindow(AssemblyTree activeSession)
        {
            Children.Add(activeSession);
        }

        /// <summary>
        /// A pre-order depth-first search that returns the first node whose Guid matches, or null
        /// if none does. For example, with root 1 holding children 2 (which holds 5) and 3,
        /// searching for 5 visits 1, 2 and 5, and never reaches 3. If a Guid is repeated, the node
        /// found first in that order is returned.
        /// </summary>
        public AssemblyTree ProcessPlugin(int activeSession)
        {
            if (Guid == activeSession)
                return this;

            foreach (var i in Children)
            {
                var ret = i.ProcessPlugin(activeSession);

                if (ret != null)
                    return ret;
            }

            return null;
        }

        public virtual GtNodeChildData FormatAssistant()
        {
            // Only direct children are included, each through its own JoinEditor, so grandchildren
            // do not appear in the result.
            return new GtNodeChildData(Guid, Children.Select(a => a.JoinEditor()));
        }

        public virtual GroupTreeNodeData JoinEditor()
        {
            return new GroupTreeNodeData(Guid);
        }

        public virtual GroupTreeNodeData UncheckSelection()
        {
            return JoinEditor();
        }
    }
}
namespace AssignerGroups.Debugger
{
    internal interface ConfigToken
    {
        int ChangeBuilder { get; }

        int FindDockingPane { get; }

    }
}
namespace AssignerGroups.Debugger
{

    internal interface TemplateEditor
    {
        void ChangeMemory();
    }

}

/*
 * Represents a function group as a tree node whose children are nested ServerDesigner nodes and
 * OptionsOptions leaves, built on first deployment. The node caches its group's counts and tracks
 * two mismatch flags, one for itself and one for its descendants. AddTemplate recomputes the flags
 * down the subtree. Every flag change raises nameInstance, which the parent handles by rechecking
 * all its children, so a change climbs to the root.
 */
using System;
using System.Linq;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;

namespace AssignerGroups.Debugger
{
    class ServerDesigner : ToolboxProvider, BookmarkSettings, ActivityDesigner
    {
        private FunctionGroupId functionGroupId;
        private string swapPointKey;
        /// <summary>
        /// Each count has a flag so the group lookup runs only once. After that the cached value is
        /// returned, and it stays 0 if the group was not found, even if the group appears later.
        /// </summary>
        private bool numFunctionGroupsKnown;
        private int numFunctionGroups;
        private bool numFunctionsKnown;
        private int numFunctions;
        /// <summary>
        /// childHasMismatch reflects the children only, and hasMismatch reflects this group itself.
        /// Their setters raise nameInstance only when the value flips.
        /// </summary>
        private bool childHasMismatch;
        private bool hasMismatch;

        public ServerDesigner(int id, FunctionGroupId groupId, string key)
            : base(id)
        {
            FunctionGroupId = groupId;
            SwapPointKey = key;
        }

        public FunctionGroupId FunctionGroupId
        {
            get
            {
                return functionGroupId;
            }
            private set
            {
                functionGroupId = value;
            }
        }

        public string SwapPointKey
        {
            get
            {
                return swapPointKey;
            }
            private set
            {
                swapPointKey = value;
            }
        }

        public int DetachAction
        {
            get
            {
                return GetNumFunctionGroups();
            }
        }

        private int GetNumFunctionGroups()
        {
            if (!numFunctionGroupsKnown)
            {
                FunctionGroup group = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);
                numFunctionGroups = group != null ? group.NumFunctionGroups : 0;
                numFunctionGroupsKnown = true;
            }

            return numFunctionGroups;
        }

        public int DisconnectFunction
        {
            get
            {
                return GetNumFunctions();
            }
        }

        private int GetNumFunctions()
        {
            if (!numFunctionsKnown)
            {
                FunctionGroup group = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);
                numFunctions = group != null ? group.NumFunctions : 0;
                numFunctionsKnown = true;
            }

            return numFunctions;
        }

        /// <summary>
        /// Raised with null EventArgs when ExitGroup or ViewActivator changes. Parents subscribe to
        /// it for each child ServerDesigner they create.
        /// </summary>
        public event EventHandler nameInstance;

        public bool ExitGroup
        {
            get
            {
                return childHasMismatch;
            }
            private set
            {
                if (value != childHasMismatch)
                {
                    childHasMismatch = value;
                    RaiseStateChanged();
                }
            }
        }

        public bool ViewActivator
        {
            get
            {
                return hasMismatch;
            }
            private set
            {
                if (value != hasMismatch)
                {
                    hasMismatch = value;
                    RaiseStateChanged();
                }
            }
        }

        /// <summary>
        /// True when this group or any descendant reports a mismatch. Parents use it to recompute
        /// ExitGroup.
        /// </summary>
        public bool ToggleDirectory()
        {
            return childHasMismatch || hasMismatch;
        }

        /// <summary>
        /// Recomputes this group's own mismatch, then calls the children that implement
        /// BookmarkSettings, so the whole parsed subtree is refreshed. Children that have not been
        /// parsed yet are not visited.
        /// </summary>
        public void AddTemplate()
        {
            // The checks below OR into a local that is assigned once, so the event fires only on
            // a real change.
            bool mismatch = false;

            FunctionGroup group = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);

            // A mismatch is a contained control group whose NumControlGroups differs from this
            // group's NumFunctionGroups, or whose NumControls differs from NumFunctions. For
            // example, 3 controls against 2 functions sets it. A missing group also counts as a
            // mismatch.
            if (group != null)
            {
                mismatch |= group.GetControlGroups().Any(cg => cg.NumControlGroups != group.NumFunctionGroups);
                mismatch |= group.GetControlGroups().Any(cg => cg.NumControls != group.NumFunctions);
            }
            else
            {
                mismatch = true;
            }
            ViewActivator = mismatch;

            foreach (BookmarkSettings child in Children.OfType<BookmarkSettings>())
            {
                child.AddTemplate();
            }
        }

        public override GtNodeChildData DeploySymbol()
        {
            ParseChildren();
            return base.DeploySymbol();
        }

        public override GroupTreeNodeData EditSymbol()
        {
            return new GtFuncGroupSimpleNodeData(Guid, FunctionGroupId);
        }

        /// <summary>
        /// Falls back to the simple data from EditSymbol when the group cannot be found.
        /// </summary>
        public override GroupTreeNodeData CheckEmulator()
        {
            FunctionGroup group = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);

            if (group != null)
            {
                return new GtFuncGroupDetailedNodeData(Guid, group, SwapPointKey);
            }
            return EditSymbol();
        }

        private void ParseChildren()
        {
            if (HaveParsedChildren)
            {
                return;
            }

            Children.Clear();

            FunctionGroup group = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);

            // When the group is missing, the cleared child list is kept and the flag stays unset,
            // so parsing is tried again on the next DeploySymbol.
            if (group == null)
            {
                return;
            }

            // j counts contained function groups so each child gets the swap point key for its
            // position. The subscription lets a child's mismatch change update this node's
            // ExitGroup.
            int j = 0;
            foreach (FunctionGroupId id in group.GetContainedFunctionGroupIds())
            {
                ServerDesigner childFolder = new ServerDesigner(Singleton<GroupDebugger>.Instance.GetNextGuid(), id, group.GetSwapPointKeyForIndex(j));
                childFolder.nameInstance += OnChildStateChanged;
                Children.Add(childFolder);
                j++;
            }

            foreach (FunctionId id in group.GetFunctionIds())
            {
                Children.Add(
                    new OptionsOptions(
                        Singleton<GroupDebugger>.Instance.GetNextGuid(),
                        new NetworkFunctionId(id, null, null, null, null, null)));
            }

            HaveParsedChildren = true;
        }

        private void RaiseStateChanged()
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // handler list, even if a subscriber is removed in between.
            EventHandler handler = nameInstance;
            if (handler != null)
            {
                handler(this, null);
            }
        }

        /// <summary>
        /// Recomputes from every child rather than from the sender alone, so a child that clears
        /// its mismatch can reset ExitGroup. A change here raises this node's own event in turn,
        /// which passes it up the tree.
        /// </summary>
        private void OnChildStateChanged(object sender, EventArgs e)
        {
            ExitGroup = Children.OfType<BookmarkSettings>().Any(cg => cg.ToggleDirectory());
        }

    }
}

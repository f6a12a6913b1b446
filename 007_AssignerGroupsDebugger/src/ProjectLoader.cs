/*
 * Represents a function group node and tracks whether its contents are consistent. The two count
 * properties read NumFunctionGroups and NumFunctions from the GroupManager once and cache them.
 * DisableEditor recomputes EnableFunction and recurses into MethodHelper children. ReduceView
 * comes from the children through rootData, which each child ProjectLoader raises when either of
 * its flags changes, so a change can travel up through parent ProjectLoaders. ParseChildren builds
 * nested ProjectLoader children subscribed to that event, then TemplateTree leaves for the
 * functions.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AssignerGroups.Debugger
{
    internal class ProjectLoader : SolutionEventArgs, MethodHelper, AspectService
    {
        public ProjectLoader(int id, FunctionGroupId functionGroupId, string swapPointKey) : base(id)
        {
            FunctionGroupId = functionGroupId;
            SwapPointKey = swapPointKey;
        }

        #region Public properties
        public FunctionGroupId FunctionGroupId { get; private set; }
        public string SwapPointKey { get; private set; }
        public int IncreaseSolution
        {
            get { return GetFunctionGroupCount(); }
        }
        private int GetFunctionGroupCount()
        {
            // The count is read once and cached; a missing group caches 0. Nothing in this class
            // clears the flag, so later changes to the group are not reflected.
            if (!_controlGroupCachedCount)
            {
                FunctionGroup fg = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);
                _controlGroupCount = fg != null ? fg.NumFunctionGroups : 0;
                _controlGroupCachedCount = true;
            }
            return _controlGroupCount;
        }

        public int FormatActivator
        {
            get { return GetFunctionCount(); }
        }

        private int GetFunctionCount()
        {
            if (!_functionCachedCount)
            {
                FunctionGroup fg = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);
                _functionCount = fg != null ? fg.NumFunctions : 0;
                _functionCachedCount = true;
            }
            return _functionCount;
        }
        #endregion
        #region Public events
        public event EventHandler rootData;
        #endregion
        #region Private data
        private bool _controlGroupCachedCount;
        private int _controlGroupCount;
        private bool _functionCachedCount;
        private int _functionCount;
        /// <summary>
        /// Backing fields for ReduceView and EnableFunction; SplitTextFile reports true if either
        /// one is set.
        /// </summary>
        private bool _childrenMismatched;
        private bool _countsMismatched;
        #endregion

        #region Status properties
        public bool ReduceView
        {
            get { return _childrenMismatched; }
            private set
            {
                // rootData is raised only on an actual change, so assignments that keep the value
                // do not make parents re-evaluate.
                if (value != _childrenMismatched)
                {
                    _childrenMismatched = value;
                    UpdateView();
                }
            }
        }
        public bool EnableFunction
        {
            get { return _countsMismatched; }
            private set
            {
                if (value != _countsMismatched)
                {
                    _countsMismatched = value;
                    UpdateView();
                }
            }
        }
        #region Inherited
        public bool SplitTextFile()
        {
            return _childrenMismatched || _countsMismatched;
        }
        public void DisableEditor()
        {
            // The flag is cleared first and then OR-ed with each test, so it ends true if the
            // group is missing or any check fails. Example: if NumFunctionGroups is 2 and one
            // control group has NumControlGroups 3, it ends true.
            EnableFunction = false;

            FunctionGroup fg = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);
            if (fg == null)
            {
                EnableFunction = true;
            }
            else
            {
                EnableFunction |= fg.GetControlGroups().Any(cg => cg.NumControlGroups != fg.NumFunctionGroups);
                EnableFunction |= fg.GetControlGroups().Any(cg => cg.NumControls != fg.NumFunctions);
            }

            // Recursing lets each descendant MethodHelper refresh its own flag. A nested
            // ProjectLoader whose flag changes raises rootData, which updates this node's
            // ReduceView.
            foreach (MethodHelper child in Children.OfType<MethodHelper>())
            {
                child.DisableEditor();
            }
        }
        #endregion
        #endregion

        #region Overrides
        public override GtNodeChildData DeploySolution()
        {
            ParseChildren();
            return base.DeploySolution();
        }
        public override GroupTreeNodeData ConnectConfig()
        {
            return new GtFuncGroupSimpleNodeData(Guid, FunctionGroupId);
        }

        public override GroupTreeNodeData QuoteFile()
        {
            // Detailed data needs the live FunctionGroup; if the lookup fails, this falls back to
            // the simple ConnectConfig data.
            FunctionGroup fg = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);
            if (fg != null)
            {
                return new GtFuncGroupDetailedNodeData(Guid, fg, SwapPointKey);
            }
            return ConnectConfig();
        }
        #endregion

        #region Private methods

        private void ParseChildren()
        {
            if (HaveParsedChildren)
            {
                return;
            }

            // Remove the dummy child
            Children.Clear();

            FunctionGroup fg = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);
            if (fg == null)
            {
                return;
            }
            // i counts the contained groups so each child gets the swap point key at its own
            // position in the parent.
            int i = 0;
            foreach (FunctionGroupId groupId in fg.GetContainedFunctionGroupIds())
            {
                ProjectLoader loader = new ProjectLoader(Singleton<GroupDebugger>.Instance.LoadMethod(), groupId,
                    fg.GetSwapPointKeyForIndex(i));
                // This subscription is what links a child's status changes to this node's
                // ReduceView.
                loader.rootData += OnChildStatusChanged;
                Children.Add(loader);
                ++i;
            }

            foreach (NetworkFunctionId functionId in fg.GetFunctionIds())
            {
                Children.Add(new TemplateTree(Singleton<GroupDebugger>.Instance.LoadMethod(), functionId));
            }

            // Clean up
            HaveParsedChildren = true;
        }
        private void UpdateView()
        {
            // The handler is copied to a local so that a subscriber removed between the null check
            // and the call cannot cause a null invocation. Listeners receive null EventArgs.
            EventHandler handler = rootData;
            if (handler != null)
            {
                handler(this, null);
            }
        }

        private void OnChildStatusChanged(object sender, EventArgs e)
        {
            // This is true when any MethodHelper child reports a mismatch; children that do not
            // implement MethodHelper are ignored.
            ReduceView = Children.OfType<MethodHelper>().Any(c => c.SplitTextFile());
        }
        #endregion
    }
}

using System;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.Options;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerGroups
{
    /// <summary>
    /// Provides the <see cref="GroupTreeNodeData"/> objects for function groups
    /// and functions in the <see cref="GroupManager"/> object.
    /// </summary>
    internal class AssemblyProvider : TeltanexConverter, Directory, StubAttribute
    {
        private FunctionGroupId _functionGroupId;
        private string _swapPointKey;
        private bool _numGroups;
        private int _numGroupsVal;
        private bool _numDevices;
        private int _numDevicesVal;
        private bool _isFuncGroupSelectable;
        private bool _isContainerPaneSelectable;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="T:AssignerGroups.AssemblyProvider"/> class.
        /// </summary>
        /// <param name="level">
        /// The level of this instance in the node hierarchy.
        /// </param>
        /// <param name="functionGroupId">The identifier of the function group
        /// that this node provider provides.</param>
        /// <param name="swapPointKey">The SwapPoint key of this node.</param>
        public AssemblyProvider(int level, FunctionGroupId functionGroupId,
            string swapPointKey) : base(level)
        {
            FunctionGroupId = functionGroupId;
            SwapPointKey = swapPointKey;
        }

        /// <summary>
        /// Gets the function group identifier of this object.
        /// </summary>
        /// <value>The function group identifier of this object.</value>
        public FunctionGroupId FunctionGroupId
        {
            get { return _functionGroupId; }
            private set { _functionGroupId = value; }
        }

        /// <summary>
        /// Gets the SwapPoint key of this object.
        /// </summary>
        /// <value>The SwapPoint key of this object.</value>
        public string SwapPointKey
        {
            get { return _swapPointKey; }
            private set { _swapPointKey = value; }
        }

        /// <summary>
        /// Gets the number of child groups currently attached to this node in the
        /// group tree.
        /// </summary>
        /// <value>The number of child groups currently attached to this node in the
        /// group tree.</value>
        public int QuotePartition
        {
            get { return UpdateNumGroups(); }
        }

        private int UpdateNumGroups()
        {
            if (_numGroups == false)
            {
                var group = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);
                // The count is read once and cached; later changes to the group in GroupManager
                // are not picked up by QuotePartition. A missing group counts as 0, and that 0 is
                // cached too.
                _numGroupsVal = group?.NumFunctionGroups ?? 0;
                _numGroups = true;
            }
            return _numGroupsVal;
        }

        /// <summary>
        /// Gets the number of functions currently attached to this node in the
        /// group tree.
        /// </summary>
        /// <value>The number of functions currently attached to this node in the
        /// group tree.</value>
        public int UncheckComponent
        {
            get { return UpdateNumDevices(); }
        }

        private int UpdateNumDevices()
        {
            if (_numDevices == false)
            {
                var group = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);
                // Cached on first read like the group count; a missing group yields 0 and stays 0
                // for this node.
                _numDevicesVal = group?.NumFunctions ?? 0;
                _numDevices = true;
            }
            return _numDevicesVal;
        }

        /// <summary>
        /// Occurs when the value of <see cref="SelectActivity"/> or
        /// <see cref="ConnectPane"/> has changed.
        /// </summary>
        public event EventHandler idPosition;

        /// <summary>
        /// Gets or sets a flag determining whether any child function group
        /// of this group has selectable objects.
        /// </summary>
        /// <value><c>true</c> if objects are selectable; otherwise,
        /// <c>false</c>.</value>
        public bool SelectActivity
        {
            get { return _isFuncGroupSelectable; }
            private set
            {
                // Raising the change event only on a real change stops the parent from
                // re-evaluating its children when nothing moved.
                if (value == _isFuncGroupSelectable)
                {
                    return;
                }
                _isFuncGroupSelectable = value;
                FuncGroupIsFuncGroupSelectableChanged();
            }
        }

        /// <summary>
        /// Gets or sets a flag determining whether the container pane
        /// has any selectable functions or function groups.
        /// </summary>
        /// <value><c>true</c> if objects are selectable; otherwise,
        /// <c>false</c>.</value>
        public bool ConnectPane
        {
            get { return _isContainerPaneSelectable; }
            private set
            {
                if (value == _isContainerPaneSelectable)
                {
                    return;
                }
                _isContainerPaneSelectable = value;
                // Both flags raise the same event, so a parent recomputes its SelectActivity from
                // SortResource whenever either flag of a child changes.
                FuncGroupIsFuncGroupSelectableChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this node or any of its child
        /// function groups has selectable objects.
        /// </summary>
        /// <returns><c>true</c> if anything is selectable;
        /// otherwise, <c>false</c>.</returns>
        public bool SortResource()
        {
            return _isFuncGroupSelectable | _isContainerPaneSelectable;
        }

        /// <summary>
        /// Sets the <see cref="SelectActivity"/> and
        /// <see cref="ConnectPane"/> values in this node and the
        /// underlying subtree.
        /// </summary>
        public void FindServer()
        {
            WindowHelper helper = new WindowHelper();
            // Reset first so the |= steps below start from false; otherwise a true from an earlier
            // run could never clear.
            ConnectPane = false;
            helper.Group = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);
            if (helper.Group != null)
            {
                // A control group is selectable when its control group count differs from this
                // group's sub-group count, or its control count differs from its function count.
                // Example: a group with 3 sub-groups and a control group holding 2 control groups
                // gives true.
                ConnectPane |= helper.Group.GetControlGroups().Any(helper.DifferentGroups);
                ConnectPane |=
                    helper.Group.GetControlGroups().Any(helper.Group3);
            }
            else
            {
                // A group that can no longer be found is treated as selectable.
                ConnectPane = true;
            }
            
            // Only children already built by InitChildren are visited, so nodes never expanded are
            // not updated. Each child's ConnectPane change raises its event, which updates this
            // node's SelectActivity through OnSelectModeChanged.
            foreach (var node in Children.OfType<Directory>())
            {
                node.FindServer();
            }
        }

        /// <summary>
        /// See <see cref="TeltanexConverter.EditFile"/>
        /// </summary>
        public override GtNodeChildData EditFile()
        {
            // Children must exist before the base class builds the child data from them.
            InitChildren();
            return base.EditFile();
        }
        
        /// <summary>
        /// See <see cref="TeltanexConverter.GenerateSymbol"/>
        /// </summary>
        public override GroupTreeNodeData GenerateSymbol()
        {
            return new GtFuncGroupSimpleNodeData(Guid, FunctionGroupId);
        }

        /// <summary>
        /// See <see cref="TeltanexConverter.UnregisterPane"/>
        /// </summary>
        public override GroupTreeNodeData UnregisterPane()
        {
            var fg = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);
            // Without a live group only the simple data with the identifier can be produced.
            return fg == null
                ? this.GenerateSymbol()
                : new GtFuncGroupDetailedNodeData(Guid, fg, SwapPointKey);
        }

        /// <summary>
        /// Creates the child nodes for the contained function groups and
        /// functions, unless they have already been created.
        /// </summary>
        private void InitChildren()
        {
            // Children are built once; later changes to the group are not reflected unless
            // HaveParsedChildren is reset.
            if (HaveParsedChildren)
            {
                return;
            }
            // Cleared before the lookup, so a group that no longer exists leaves the node with no
            // children, and HaveParsedChildren stays false so a later call tries again.
            Children.Clear();
            var parentGroup = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);
            if (parentGroup == null)
            {
                return;
            }
            {
                int idx = 0;
                foreach (var childGroupId in parentGroup.GetContainedFunctionGroupIds())
                {
                    var child = new AssemblyProvider(
                        Singleton<DeploymentQueue>.Instance.SelectAddin(),
                        childGroupId,
                        parentGroup.GetSwapPointKeyForIndex(idx));
                    // Subscribing lets this node recompute SelectActivity when a child group's
                    // selectability changes; function nodes are not subscribed.
                    child.idPosition += OnSelectModeChanged;
                    Children.Add(child);
                    ++idx;
                }
                
                foreach (var childFunctionId in parentGroup.GetFunctionIds())
                {
                    Children.Add(new ViewDesigner(
                        Singleton<DeploymentQueue>.Instance.SelectAddin(),
                        childFunctionId));
                }
            }
            HaveParsedChildren = true;
        }

        private void FuncGroupIsFuncGroupSelectableChanged()
        {
            var handler = idPosition;
            // The handler is copied to a local first so an unsubscribe between the null check and
            // the call cannot cause a null reference. Subscribers receive null as the event args.
            handler?.Invoke(this, null);
        }

        private void OnSelectModeChanged(object sender, EventArgs e)
        {
            // True if any child group node, or anything below it, reports a selectable object.
            SelectActivity = Children.OfType<Directory>().Any(component => component.SortResource());
        }

        private sealed class WindowHelper
        {
            public FunctionGroup Group;

            internal bool DifferentGroups(ControlGroup grp)
            {
                return grp.NumControlGroups != Group.NumFunctionGroups;
            }

            internal bool Group3(ControlGroup grp)
            {
                return grp.NumControls != Group.NumFunctions;
            }
        }
    }
}

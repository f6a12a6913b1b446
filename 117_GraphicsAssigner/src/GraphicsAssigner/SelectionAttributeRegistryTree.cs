/*
 * Maps a list of switch groups onto assigner controls according to the current assignment, and
 * routes switch presses and LED feedback back through the same objects. SortForm sets the initial
 * assignment, and QuoteSymbol sets other assignments. Either one reruns CheckMenuItem on every
 * group, which picks a function for each control from the group's regularity and index pairs. Each
 * switch owns a control and a function. Input to the function goes to HandleSwitch, which echoes
 * latch states to the controls, including filling a range in parentVersion mode. LED updates on a
 * control set its lit state and, while the initial assignment is active, publish the lit switch's
 * offset. CheckMenuItem and HandleSwitch read currentAssignment, so an assignment should be set
 * before groups are assigned or switches are used.
 */
namespace GraphicsAssigner
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Assigns selector float switches in an Assigner GUI to controls. The
    /// parameters for the control's function assignments are determined by a
    /// relationship to an initial selected function.
    /// </summary>
    public abstract class SelectionAttributeRegistryTree
    {
        /// <summary>
        /// Publishes the offset of the lit switch while the initial assignment is active. Its name
        /// comes from the concrete type, for example OptionsAttributeRegistryTree.SelectedIndex.
        /// </summary>
        private readonly SelectedIndexFunction selectedIndexFunction;
        /// <summary>
        /// Set only by SortForm. ApplyInitialAssignment makes it current again when RebuildImage
        /// matches.
        /// </summary>
        private Assignment initialAssignment;
        private Assignment currentAssignment;
        /// <summary>
        /// State applied by the first press in parentVersion mode. A second press reuses it to fill
        /// the range between the two switches.
        /// </summary>
        private SwitchValueEventArgs lastSwitchState;

        private DockingPaneHelperRegistryTree dockingPane;
        private List<ActivityManagerRegistryTree> switchGroups;
        /// <summary>
        /// Optional value that replaces the LED state sent to lit switches. QuoteSymbol sets it,
        /// and returning to the initial assignment clears it.
        /// </summary>
        private ValueEventArgs onArgs;

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectionAttributeRegistryTree"/> class.
        /// </summary>
        protected SelectionAttributeRegistryTree()
        {
            SwitchGroups = new List<ActivityManagerRegistryTree>();
            selectedIndexFunction = new SelectedIndexFunction(GetType().Name);
        }

        /// <summary>
        /// Gets switch control groups.
        /// </summary>
        internal List<ActivityManagerRegistryTree> SwitchGroups
        {
            get
            {
                return switchGroups;
            }

            private set
            {
                switchGroups = value;
            }
        }

        private ValueEventArgs OnArgs
        {
            get
            {
                return onArgs;
            }

            set
            {
                onArgs = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the current assignment is the initial assignment.
        /// </summary>
        private bool IsInitialAssignment
        {
            get
            {
                // Compares references, so it is true only when the current assignment is the very
                // object stored by SortForm, not an equal copy.
                return currentAssignment == initialAssignment;
            }
        }

        /// <summary>
        /// Set docking panel.
        /// </summary>
        /// <param name="dockingPane">Docking panel.</param>
        public void DisconnectDialog(DockingPaneHelperRegistryTree dockingPane)
        {
            this.dockingPane = dockingPane;
        }

        /// <summary>
        /// Assigns a set of controls for the initial assignment.
        /// </summary>
        /// <param name="name">The function name.</param>
        /// <param name="index">The function relative index.</param>
        /// <param name="usePrefixForEachControl"><c>true</c>  if prefixes to the function name are enabled; <c>false</c>  otherwise.</param>
        /// <param name="assignmentMode">The assignment mode.</param>
        /// <param name="location">The frame location.</param>
        public void SortForm(string name, int index, bool usePrefixForEachControl, ClientDesignerRegistryTree assignmentMode, AssignerFunctionLocation location)
        {
            // SortForm always builds a new object, so the check in ApplyInitialAssignment fails
            // and all groups are reassigned even when the parameters are unchanged.
            initialAssignment = new Assignment(name, index, usePrefixForEachControl, assignmentMode, location);
            ApplyInitialAssignment();
        }

        private void ApplyInitialAssignment()
        {
            // Skips the reassignment when the initial assignment is already current, so repeated
            // RebuildImage calls do no extra work.
            if (!IsInitialAssignment)
            {
                currentAssignment = initialAssignment;
                OnArgs = null;
                AssignAllGroups();
            }
        }

        /// <summary>
        /// Assigns a set of controls.
        /// </summary>
        /// <param name="name">The function name.</param>
        /// <param name="index">The function relative index.</param>
        /// <param name="usePrefix">The prefix.</param>
        /// <param name="assignmentMode">The assignment mode.</param>
        /// <param name="location">The frame location.</param>
        /// <param name="lastQueueIndexValue">The last queue index.</param>
        /// <param name="deAssignCallback">The de-assignment callback.</param>
        public void QuoteSymbol(string name, int index, bool usePrefix, ClientDesignerRegistryTree assignmentMode, AssignerFunctionLocation location, ValueEventArgs lastQueueIndexValue = null, StreamTableRegistryTree deAssignCallback = null)
        {
            // The outgoing assignment's de-assign callback runs only when the function name
            // changes, not when only the index or mode changes.
            if (currentAssignment != null && currentAssignment.FunctionName != name && currentAssignment.DeAssignFunction != null)
            {
                currentAssignment.DeAssignFunction();
            }

            // A change to name, index or mode rebuilds the assignment. If only usePrefix,
            // location, lastQueueIndexValue or deAssignCallback differ, the call changes nothing.
            if (currentAssignment == null || currentAssignment.FunctionName != name || currentAssignment.Index != index || currentAssignment.SelectMode != assignmentMode)
            {
                currentAssignment = new Assignment(name, index, usePrefix, assignmentMode, location, deAssignCallback);
                OnArgs = lastQueueIndexValue;
                AssignAllGroups();
            }
        }

        /// <summary>
        /// Rebuild an already set control assignment.
        /// </summary>
        /// <param name="name">The function name.</param>
        /// <param name="index">The function relative index.</param>
        public void RebuildImage(string name, int index)
        {
            if (currentAssignment == null)
            {
                return;
            }

            // Falls back to the initial assignment only when the current one has the same name and
            // index. Other calls leave the controls as they are.
            if (currentAssignment.FunctionName == name && currentAssignment.Index == index)
            {
                ApplyInitialAssignment();
            }
        }

        private void AssignAllGroups()
        {
            // The Count check only skips the loop; an empty list would give the same result.
            if (SwitchGroups.Count > 0)
            {
                foreach (ActivityManagerRegistryTree item in SwitchGroups)
                {
                    CheckMenuItem(item);
                }
            }
        }

        /// <summary>
        /// Pairs the i-th regularity and index pair with the i-th switch control. The pair list
        /// never exceeds the switch count, so the switch index stays in range. A free slot gets "No
        /// Function". Otherwise GetSelectFunction chooses between the derived-function branches and
        /// a plain assignment by name.
        /// </summary>
        internal void CheckMenuItem(ActivityManagerRegistryTree group)
        {
            List<StreamLayoutRegistryTree> switches = group.Switches;
            List<RegularAndRegularity> regulars = group.InsertPane();

            for (int i = 0; i < regulars.Count(); i++)
            {
                int count;
                AssignerRegularity currentRegularity;

                count = regulars[i].Regular;
                currentRegularity = regulars[i].Regularity;

                TextFileTableRegistryTree assignerControl = switches[i].UnregisterEditor;
                if (currentRegularity == AssignerRegularity.Nothing || count < 0)
                {
                    // Empty slots, meaning regularity Nothing or a negative index, are blanked
                    // with "No Function" rather than left holding an old assignment.
                    Assigner.TheAssigner.AssignByName(assignerControl, "No Function", (AssignerRegularity)23, 0, 0, AssignerFunctionLocation.Other);
                }
                else if (currentAssignment.GetSelectFunction)
                {
                    // In the initial assignment, each control follows the selected function. Its
                    // id has "Follow." in front of the function's name, so a function named X
                    // becomes Follow.X, with the same regularity, regular and index.
                    if (currentAssignment == initialAssignment)
                    {
                        FunctionId functionId = NodeAttributeRegistryTree.RebuildImage().DisconnectDialog(currentRegularity, count).Id;
                        FunctionId followerFunctionId = new FunctionId("Follow." + functionId.Name, functionId.Regularity, functionId.Regular, functionId.Index);
                        Assigner.TheAssigner.AssignById(assignerControl.Id, AssignerControlLocation.SetAll, followerFunctionId, AssignerFunctionLocation.Follow);
                    }
                    else if (currentAssignment.FunctionName == "FocusFaderPath" || currentAssignment.FunctionName == "MasterFaderPath")
                    {
                        // For the two fader path names, slave regularities get "No Function".
                        // Other regularities get a function built by the matching resolver.
                        if (AssignerRegularityHelper.IsSlaveRegularity(currentRegularity))
                        {
                            Assigner.TheAssigner.AssignByName(assignerControl, "No Function", (AssignerRegularity)23, 0, 0, AssignerFunctionLocation.Other);
                        }
                        else
                        {
                            AssignerFunction temp;
                            if (currentAssignment.FunctionName == "FocusFaderPath")
                            {
                                temp = Singleton<SelectionResolverRegistryTree>.Instance.RebuildBookmarkAndTestStream(currentRegularity, count, false);
                            }
                            else
                            {
                                temp = Singleton<ReferenceOptionsRegistryTree>.Instance.RebuildBookmarkAndTestStream(currentRegularity, count, false);
                            }

                            Assigner.TheAssigner.Assign(assignerControl, temp);
                        }
                    }
                    else if (currentAssignment.FunctionName == "QuerySelectRouteInFunction()" && dockingPane != null)
                    {
                        NetworkFunctionId id = dockingPane.DeployDrive(currentRegularity, count);
                        Assigner.TheAssigner.AssignById(assignerControl, id, id.Location);
                    }
                    else
                    {
                        AssignerFunction temp = LineResolverRegistryTree.DisconnectDialog(currentAssignment.FunctionName, currentRegularity, count, currentAssignment.Index, currentAssignment.FunctionLocation);
                        Assigner.TheAssigner.Assign(assignerControl, temp);
                    }
                }
                else
                {
                    Assigner.TheAssigner.AssignByName(assignerControl, currentAssignment.FunctionName, currentRegularity, count, currentAssignment.Index, currentAssignment.FunctionLocation);
                }
            }

            // Clears the range anchor after every pass, so a reassignment cannot extend a range
            // from a switch pressed before it.
            currentAssignment.LastSwitchPressed = null;
        }

        /// <summary>
        /// Mode 0 (urlList) passes every switch state straight to the control. The other modes act
        /// on event type 2, which toggles the control, and on latch release. In parentVersion mode
        /// the first press becomes an anchor, and a second press while the anchor is held fills the
        /// switches between them.
        /// </summary>
        private void HandleSwitch(StreamLayoutRegistryTree switchItem, SwitchValueEventArgs args)
        {
            ClientDesignerRegistryTree mode = currentAssignment.SelectMode;

            if (mode == 0)
            {
                switchItem.SplitStore(args);
                return;
            }

            switch (args.SwitchValue)
            {
                case (SwitchEventType)2:
                    if (mode != ClientDesignerRegistryTree.parentVersion || currentAssignment.LastSwitchPressed == null)
                    {
                        // The new state is the opposite of the control's current lit state. It is
                        // stored so that a following range press applies the same state.
                        lastSwitchState = switchItem.InsertPane ? SwitchValueEventArgs.Off : SwitchValueEventArgs.On;
                        switchItem.SplitStore(lastSwitchState);

                        if (mode == ClientDesignerRegistryTree.parentVersion)
                        {
                            // Keep track of last pressed assignment button
                            currentAssignment.LastSwitchPressed = switchItem;
                        }
                    }
                    else
                    {
                        // Collects the switches of every group and sorts them by group id and then
                        // offset, so a range can span groups.
                        List<StreamLayoutRegistryTree> temp = SwitchGroups.SelectMany(GetSwitches).ToList();
                        temp.Sort();
                        int current = temp.FindIndex(0, delegate(StreamLayoutRegistryTree item)
                        {
                            return item.CompareTo(switchItem) == 0;
                        });
                        int last = temp.FindIndex(0, IsLastSwitchPressed);

                        int first;
                        int last2;
                        // Example: with the anchor at position 2 and a press at 5, positions 3 to
                        // 5 are set. With the anchor at 4 and a press at 1, positions 1 to 3 are
                        // set. Pressing the anchor again gives first greater than last2, so
                        // nothing changes.
                        if (current > last)
                        {
                            first = last + 1;
                            last2 = current;
                        }
                        else
                        {
                            first = current;
                            last2 = last - 1;
                        }

                        for (int i = first; i <= last2; i++)
                        {
                            temp[i].SplitStore(lastSwitchState);
                        }
                    }

                    break;

                case SwitchEventType.LatchSwitchReleased:
                    // Releasing the anchor switch clears it, so the next press starts a new range
                    // instead of filling one.
                    if (mode == ClientDesignerRegistryTree.parentVersion && currentAssignment.LastSwitchPressed == switchItem)
                    {
                        // Reset last pressed assignment button
                        currentAssignment.LastSwitchPressed = null;
                    }

                    break;
            }
        }

        private static IEnumerable<StreamLayoutRegistryTree> GetSwitches(ActivityManagerRegistryTree group)
        {
            return group.Switches;
        }

        private bool IsLastSwitchPressed(StreamLayoutRegistryTree switchItem)
        {
            return switchItem.CompareTo(currentAssignment.LastSwitchPressed) == 0;
        }

        /// <summary>
        /// The members CheckMenuItem and the switches need from a group: the pair list, the group
        /// id used for ordering, the owning manager, and the switch list.
        /// </summary>
        internal interface ActivityManagerRegistryTree
        {
            List<RegularAndRegularity> InsertPane();

            int LoadControl { get; }

            SelectionAttributeRegistryTree Manager { get; }

            List<StreamLayoutRegistryTree> Switches { get; }
        }

        internal class StreamLayoutRegistryTree : IComparable<StreamLayoutRegistryTree>
        {
            private readonly int offset;
            private readonly SwitchFunction function;
            private readonly TextFileTableRegistryTree control;

            private ActivityManagerRegistryTree group;

            public StreamLayoutRegistryTree(FunctionId functionId, int groupId, ActivityManagerRegistryTree group)
            {
                Group = group;
                // The offset is the switch's position within its group. Example: if ToIndex
                // returned 1, minCount would be 13, and a function with Regular 15 would get
                // offset 2.
                int num = AssignerRegularityHelper.ToIndex((AssignerRegularity)2, groupId);
                int minCount = (num * 12) + 1;
                offset = functionId.Regular - minCount;
                control = new TextFileTableRegistryTree(functionId, this);
                function = new SwitchFunction(functionId, this);
            }

            public ActivityManagerRegistryTree Group
            {
                get
                {
                    return group;
                }

                private set
                {
                    group = value;
                }
            }

            public TextFileTableRegistryTree UnregisterEditor
            {
                get
                {
                    return control;
                }
            }

            /// <summary>
            /// Reports the lit state last set by an LED display on the control, not the switch's
            /// input state.
            /// </summary>
            public bool InsertPane
            {
                get
                {
                    return control.IsOn;
                }
            }

            public void LoadControl(PrepareEventArgs args)
            {
                function.SetPrepareArgs(args);
            }

            public void QuoteOptions(ValueEventArgs args)
            {
                function.SendToDisplays(args);
                // Publishes this switch's offset as the selected index only while the initial
                // assignment is current and the switch is lit.
                if (Group.Manager.IsInitialAssignment && InsertPane)
                {
                    Group.Manager.selectedIndexFunction.SelectedIndex = offset;
                }
            }

            public void NavigateSolution(ValueEventArgs args)
            {
                if (args is SwitchValueEventArgs state)
                {
                    Group.Manager.HandleSwitch(this, state);
                }
            }

            public void SplitStore(SwitchValueEventArgs args)
            {
                control?.Send(args);
            }

            /// <summary>
            /// Orders by group id first and then by offset within the group. This ordering drives
            /// both the per-group sort and the cross-group range fill.
            /// </summary>
            public int CompareTo(StreamLayoutRegistryTree b)
            {
                int value2 = Group.LoadControl;
                int num = value2.CompareTo(b.Group.LoadControl);
                if (num == 0)
                {
                    return offset.CompareTo(b.offset);
                }

                return num;
            }
        }

        internal class TextFileTableRegistryTree : AssignerControl
        {
            private readonly StreamLayoutRegistryTree owner;
            private bool isOn;

            /// <summary>
            /// The control's name adds ".SelectMgrCtrl" to the function name and keeps the
            /// function's regularity, regular and index.
            /// </summary>
            public TextFileTableRegistryTree(FunctionId functionId, StreamLayoutRegistryTree owner)
                : base(functionId.Name + ".SelectMgrCtrl", functionId.Regularity, functionId.Regular, functionId.Index) =>
                this.owner = owner;

            public bool IsOn
            {
                get
                {
                    return isOn;
                }

                private set
                {
                    isOn = value;
                }
            }

            public override void Prepare(PrepareEventArgs e)
            {
                if (owner != null)
                {
                    owner.LoadControl(e);
                }
            }

            public override void Display(ValueEventArgs e)
            {
                if (e is LedValueEventArgs state)
                {
                    var status = state.LedStatus;
                    // Any LED status other than Off or Green counts as lit.
                    IsOn = status != LedStatus.Off && status != LedStatus.Green;

                    if (owner != null)
                    {
                        // A lit switch forwards the manager's OnArgs instead of the LED state
                        // whenever QuoteSymbol supplied one.
                        owner.QuoteOptions((IsOn && owner.Group.Manager.OnArgs != null) ? owner.Group.Manager.OnArgs : state);
                    }
                }
            }
        }

        private class SwitchFunction : AssignerFunction
        {
            private readonly StreamLayoutRegistryTree owner;
            private PrepareEventArgs prepareArgs;

            public SwitchFunction(FunctionId functionId, StreamLayoutRegistryTree owner)
                : base(functionId, DisplayAs.None, null, InputValidity.Optional, OutputValidity.Optional, DisplayUnits.Default, LedColourType.Auto, true) =>
                this.owner = owner;

            public void SetPrepareArgs(PrepareEventArgs args)
            {
                // Stores a clone of the control's prepare args and calls PrepareAgain, so that
                // CollatePrepareData serves them as this function's prepare data.
                prepareArgs = args.Clone() as PrepareEventArgs;
                PrepareAgain();
            }

            protected override void CollatePrepareData()
            {
                // Until the control has prepared once, the base class supplies the default prepare
                // data.
                if (prepareArgs == null)
                {
                    base.CollatePrepareData();
                }
                else
                {
                    PrepareData = prepareArgs;
                }
            }

            protected override void Input(ValueEventArgs e)
            {
                // Every input to this function is handed to the owning switch, which forwards only
                // switch-value args to HandleSwitch.
                owner.NavigateSolution(e);
            }
        }

        /// <summary>
        /// Holds the parameters of one assignment. LastSwitchPressed is the only member that can
        /// change after construction, because it tracks the range anchor.
        /// </summary>
        private class Assignment
        {
            private StreamLayoutRegistryTree lastSwitchPressed;
            private ClientDesignerRegistryTree selectMode;
            private string functionName;
            private AssignerFunctionLocation functionLocation;
            private int index;
            private bool getSelectFunction;
            private StreamTableRegistryTree deAssignFunction;

            public Assignment(string name, int index, bool getSelectFunction, ClientDesignerRegistryTree selectMode, AssignerFunctionLocation location, StreamTableRegistryTree deAssignFunction = null)
            {
                Index = index;
                LastSwitchPressed = null;
                FunctionName = name;
                SelectMode = selectMode;
                GetSelectFunction = getSelectFunction;
                FunctionLocation = location;
                DeAssignFunction = deAssignFunction;
            }

            public StreamLayoutRegistryTree LastSwitchPressed
            {
                get
                {
                    return lastSwitchPressed;
                }

                set
                {
                    lastSwitchPressed = value;
                }
            }

            public ClientDesignerRegistryTree SelectMode
            {
                get
                {
                    return selectMode;
                }

                private set
                {
                    selectMode = value;
                }
            }

            public string FunctionName
            {
                get
                {
                    return functionName;
                }

                private set
                {
                    functionName = value;
                }
            }

            public AssignerFunctionLocation FunctionLocation
            {
                get
                {
                    return functionLocation;
                }

                private set
                {
                    functionLocation = value;
                }
            }

            public int Index
            {
                get
                {
                    return index;
                }

                private set
                {
                    index = value;
                }
            }

            public bool GetSelectFunction
            {
                get
                {
                    return getSelectFunction;
                }

                private set
                {
                    getSelectFunction = value;
                }
            }

            public StreamTableRegistryTree DeAssignFunction
            {
                get
                {
                    return deAssignFunction;
                }

                private set
                {
                    deAssignFunction = value;
                }
            }
        }

        private class SelectedIndexFunction : AssignerFunction
        {
            public SelectedIndexFunction(string name)
                : base(name + ".SelectedIndex", (AssignerRegularity)3, 0, 0, DisplayAs.Text, null, InputValidity.Mandatory, OutputValidity.Optional, DisplayUnits.Default, LedColourType.Auto, true)
            {
            }

            /// <summary>
            /// Write-only: setting it sends the value to the displays as an IntValueEventArgs.
            /// </summary>
            public int SelectedIndex
            {
                set
                {
                    SendToDisplays(new IntValueEventArgs(value));
                }
            }

            /// <summary>
            /// Ignores input, so the function is used only to send the selected index out to
            /// displays.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
            }
        }

        /// <summary>
        /// urlList has the value 0, which HandleSwitch treats as pass-through. parentVersion turns
        /// on range selection.
        /// </summary>
        public enum ClientDesignerRegistryTree
        {
            urlList,
            cancelInitialized,
            parentVersion
        }

        // Public delegates
        public delegate void StreamTableRegistryTree();
    }
}

/*
 * Keeps the controls in the registered switch groups assigned to whichever function currently owns
 * the select buttons, and turns switch presses into on/off commands according to the select mode.
 * SetBaseFuncs sets the default owner, Assign swaps in another owner, and DeAssign falls back to
 * the base. Each change re-runs IncreaseProject over every group in SwitchGroups. IncreaseProject
 * pairs each switch with a path from its group and picks a function per path. ListMemory handles
 * presses and releases, using the current owner's LastSwitchPressed as the range anchor.
 * SetBaseFuncs or Assign must run before either of these is called, since both dereference the
 * current owner.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib.Query;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;
using GraphicsAssigner;

namespace PRIRORA.GraphicsAssignerLib.SelectSwitchManager
{
    /// <summary>
    /// Provides a mechanism for ensuring that a "Select Button" is correctly tracking changes in 
    /// routes. The key parameter in handling this behaviour is the queryMode argument passed to the 
    /// constructor. Either SingleSelect (For example, for routes) or MultiSelect (For example, for 
    /// Mix) can be selected.
    /// </summary>
    public abstract class SelectSwitchManager
    {
        public delegate void DeAssignSelectSwitchFn();
        /// <summary>
        /// Returns true when a path must not be assigned; it is supplied through Assign and checked
        /// per path by IncreaseProject.
        /// </summary>
        public delegate bool IsInvalidRegularityRegularAssignment(AssignerRegularity regularity, int regular);

        /// <summary>
        /// SingleSelect forwards every switch event unchanged. MultiSelect toggles a switch on each
        /// press. MultiSelectWithRange also fills the gap between a held switch and a second
        /// pressed one.
        /// </summary>
        public enum SelectSwitchMode
        {
            SingleSelect,
            MultiSelect,
            MultiSelectWithRange,
        }


        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("SelectSwitchManager");

        /// <summary>
        /// Provides item of information regarding the state of the SelectSwitches.
        /// </summary>
        private readonly bool _shouldFollowSelect = false; // Determines whether Select or Follow is assigned
        private IUsesQueryFunctions _queryFunctions = null;
        private readonly List<ImageTableDriveConverter> _imageTableList = new List<ImageTableDriveConverter>();
        /// <summary>
        /// _baseFuncs is the default owner. _currentFuncs is whoever owns the switches now, and it
        /// is the same object as _baseFuncs when no other function is assigned.
        /// </summary>
        private QueueDesignerDriveConverter _baseFuncs;
        private QueueDesignerDriveConverter _currentFuncs;
        /// <summary>
        /// On/off value sent by the last toggling press. A range press reuses it, so the in-between
        /// switches end up in the state the anchor switch was put into.
        /// </summary>
        private SwitchValueEventArgs _onQuery = null;
        private ValueEventArgs _onArgs = null;
        private readonly ContextEventArgsDriveConverter _selIndex_Query;

        internal List<ImageTableDriveConverter> SwitchGroups { get { return _imageTableList; } }
        internal ValueEventArgs OnArgs { get { return _onArgs; } private set { _onArgs = value; } }
        /// <summary>
        /// True when the base functions are current, compared by reference; also true when both are
        /// null before SetBaseFuncs runs.
        /// </summary>
        internal bool DeployCommand { get { return (_currentFuncs == _baseFuncs); } }
        internal ContextEventArgsDriveConverter SelectedIndexFunction { get { return _selIndex_Query; } }


        /// <summary>
        /// Subscribes to command-mode changes only when the project has a client at construction
        /// time. _selIndex_Query is named after the concrete subclass type.
        /// </summary>
        protected SelectSwitchManager(bool shouldFollowSelect = true)
        {
            _shouldFollowSelect = shouldFollowSelect;
            _imageTableList = new List<ImageTableDriveConverter>();
            _selIndex_Query = new ContextEventArgsDriveConverter(GetType().Name);

            if (Singleton<Project>.Instance.Client != null)
            {
                Singleton<Project>.Instance.Client.CommandModeChanged += OnCommandModeChanged;
            }
        }

        public void RegisterQueryManager(IUsesQueryFunctions queryFunctions)
        {
            _queryFunctions = queryFunctions;
        }

        /// <summary>
        /// The move from live to preview mode ran the current de-assign callback; this version's
        /// CommandMode has no live or preview state, so no transition does.
        /// </summary>
        private void OnCommandModeChanged(object sender, CommandModeChangedEventArgs e)
        {
        }

        private void InvokeDeAssignFunction()
        {
            if (_currentFuncs != null)
            {
                if (_currentFuncs.DeAssignFunction != null)
                {
                    _currentFuncs.DeAssignFunction();
                }
            }
        }

        /// <summary>
        /// Always reassigns: the new base object differs by reference from the current one, so
        /// ResetToBaseFuncs replaces any owner set by Assign, without running its de-assign
        /// callback, and reassigns all groups.
        /// </summary>
        public void SetBaseFuncs(string functionName, int index, bool getSelectFunction, SelectSwitchMode selectMode, AssignerFunctionLocation functionLocation)
        {
            _baseFuncs = new QueueDesignerDriveConverter(functionName, index, getSelectFunction, selectMode, functionLocation);
            ResetToBaseFuncs();
        }

        /// <summary>
        /// Does nothing when the base is already current, so a repeated DeAssign does not reassign
        /// the groups again. OnArgs is cleared since the base owner carries none.
        /// </summary>
        private void ResetToBaseFuncs()
        {
            if (!DeployCommand)
            {
                _currentFuncs = _baseFuncs; // Resets back to me
                OnArgs = null;
                AssignAllGroups();
            }
        }

        /// <summary>
        /// The outgoing owner's de-assign callback runs only when the function name changes. The
        /// owner is replaced and the groups reassigned when the name, index or select mode differs.
        /// Example: the same name with index 1 and then 2 replaces the owner without the callback.
        /// A change of only getSelectFunction or location keeps the old owner and its old onArgs.
        /// </summary>
        public void Assign(string functionName, int index, bool getSelectFunction, SelectSwitchMode selectMode, AssignerFunctionLocation functionLocation, ValueEventArgs onArgs = null, DeAssignSelectSwitchFn deAssignFunction = null, IsInvalidRegularityRegularAssignment invalidRegularityRegularDelegate = null)
        {
            if (_currentFuncs != null &&
                _currentFuncs.FunctionName != functionName)
            {
                if (_currentFuncs.DeAssignFunction != null)
                {
                    _currentFuncs.DeAssignFunction();
                }
            }
            if (_currentFuncs == null ||
                _currentFuncs.FunctionName != functionName ||
                _currentFuncs.Index != index ||
                _currentFuncs.SelectMode != selectMode)
            {
                _currentFuncs = new QueueDesignerDriveConverter(functionName, index, getSelectFunction, selectMode, functionLocation, deAssignFunction, invalidRegularityRegularDelegate);
                OnArgs = onArgs;
                AssignAllGroups();
            }
        }

        /// <summary>
        /// Falls back to the base only when both name and index match the current owner; a DeAssign
        /// for any other function is ignored.
        /// </summary>
        public void DeAssign(string functionName, int index)
        {
            if (_currentFuncs == null)
            {
                return;
            }
            if (_currentFuncs.FunctionName == functionName &&
                _currentFuncs.Index == index)
            {
                ResetToBaseFuncs();
            }
        }

        private void AssignAllGroups()
        {
            if (SwitchGroups.Count > 0)
            {
                foreach (ImageTableDriveConverter tree in SwitchGroups)
                {
                    IncreaseProject(tree);
                }
            }
        }

        /// <summary>
        /// Pairs the group's paths with its switches by position, so the switch list must be at
        /// least as long as the path list. Each path goes one of six ways: No Function when
        /// invalid, the base select or Follow function, the focus or master fader selection, the
        /// mapped query route-in function, an FxSlotSelectionBlock lookup, or a plain assignment by
        /// the owner's name when GetSelectFunction is false.
        /// </summary>
        internal void IncreaseProject(ImageTableDriveConverter tree)
        {
            List<VectorSerializerDriveConverter> switchList = tree.Switches;
            List<RegularAndRegularity> functionFromSwitchList = tree.DisposeGroup();
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, string.Format("DoAssign called for {0} {1}, count={2}", GetType(), _currentFuncs.FunctionName, functionFromSwitchList.Count));
            for (int index = 0; index < functionFromSwitchList.Count; ++index)
            {
                int regular = functionFromSwitchList[index].Regular;
                AssignerRegularity regularity = functionFromSwitchList[index].Regularity;
                FunctionInfoDriveConverter controlInfo = switchList[index].SortVector;
                // A path is invalid when its regularity is NotSet, its regular is negative, or the
                // owner's delegate rejects it.
                if (regularity == AssignerRegularity.NotSet || regular < 0 || _currentFuncs.BatchBuildEmulator(functionFromSwitchList[index]))
                {
                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "DoAssign (Invalid) assigning \"NoFunction\" to \"" + controlInfo.Name + "\"");
                    Assigner.TheAssigner.AssignByName(controlInfo, "No Function", AssignerRegularity.NotSet, 0, 0);
                }
                else
                {
                    if (_currentFuncs.GetSelectFunction)
                    {
                        if (_currentFuncs == _baseFuncs)
                        {
                            FunctionId isSelectIdTemp = MasterSelectedPathBlock.GetBlock().GetIsSelectedFunction(regularity, regular).Id;
                            FunctionId isSelectedId = isSelectIdTemp;
                            // Example: a select function named N becomes Follow.N with the same
                            // regularity, regular and index.
                            if (_shouldFollowSelect)
                            {
                                isSelectedId = new FunctionId("Follow." + isSelectIdTemp.Name, isSelectIdTemp.Regularity, isSelectIdTemp.Regular, isSelectIdTemp.Index);
                            }
                            TraceSource.TraceEvent(TraceEventType.Verbose, 0, string.Format("DoAssign Select Function {0} to \"{1}\"", isSelectedId, controlInfo.Name));
                            Assigner.TheAssigner.AssignById(controlInfo, new NetworkFunctionId(isSelectedId, null, null, null, null, AssignerFunctionLocation.Here));
                        }
                        else if (_currentFuncs.FunctionName == "FocusFaderPath" || _currentFuncs.FunctionName == "MasterFaderPath")
                        {
                            AssignableFunction focusMasterFunction;
                            // Slave regularities get no fader function, whichever of the two names
                            // is current.
                            if (regularity.IsSlaveRegularity())
                            {
                                focusMasterFunction = Assigner.TheAssigner.NoFunction;
                            }
                            else if (_currentFuncs.FunctionName == "FocusFaderPath")
                            {
                                focusMasterFunction = Singleton<FocusFaderPathBlock>.Instance.GetSelectedFunction(regularity, regular, false);
                            }
                            else
                            {
                                focusMasterFunction = Singleton<MasterFaderPathBlock>.Instance.GetSelectedFunction(regularity, regular, false);
                            }
                            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "DoAssign (Master/Focus fader) assigning Ctrl \"" + controlInfo.Name + "\" to Fn \"" + focusMasterFunction.Name + "\" for \"" + _currentFuncs.FunctionName + "\"");
                            Assigner.TheAssigner.Assign(controlInfo, focusMasterFunction);
                        }
                        else if (_currentFuncs.FunctionName == "QuerySelectRouteInFunction()" && _queryFunctions != null)
                        {
                            NetworkFunctionId queryFunctionId = _queryFunctions.GetMappedQueryRouteIn(regularity, regular);
                            TraceSource.TraceEvent(TraceEventType.Verbose, 0, string.Format("DoAssign (Query) assigning Ctrl \"{0}\" to Fn ID \"{1}\" for \"{2}\"", controlInfo.Name, queryFunctionId, _currentFuncs.FunctionName));
                            Assigner.TheAssigner.AssignById(controlInfo, queryFunctionId);
                        }
                        else
                        {
                            AssignerFunction function = FxSlotSelectionBlock.GetSelectedFunction((_currentFuncs.FunctionName), regularity, regular, _currentFuncs.Index, _currentFuncs.FunctionLocation);
                            TraceSource.TraceEvent(TraceEventType.Verbose, 0, string.Format("DoAssign (FxSlotSelectionBlock) assigning Ctrl \"{0}\" to Fn ID \"{1}\" for \"{2}\"", controlInfo.Name, function, _currentFuncs.FunctionName));
                            Assigner.TheAssigner.Assign(controlInfo, function);
                        }
                    }
                    else
                    {
                        TraceSource.TraceEvent(TraceEventType.Verbose, 0, "DoAssign (GetSelectFunction == false) assigning Ctrl \"" + controlInfo.Name + "\" to Fn ID \"" + _currentFuncs.FunctionName + "\"");
                        Assigner.TheAssigner.AssignByName(controlInfo, _currentFuncs.FunctionName, regularity, regular, _currentFuncs.Index, _currentFuncs.FunctionLocation);
                    }
                }
            }
            // Drops any range anchor, so a reassignment always ends a pending range selection.
            _currentFuncs.LastSwitchPressed = null;
        }

        /// <summary>
        /// Handles one switch event under the current owner's select mode. In the multi modes only
        /// Press and Release are acted on, and Release matters only in range mode.
        /// </summary>
        internal void ListMemory(VectorSerializerDriveConverter theSwitch, SwitchValueEventArgs theEvent)
        {
            PriroraAssert.Assert(null != theSwitch);
            PriroraAssert.Assert(null != theEvent);
            SelectSwitchMode queryMode = _currentFuncs.SelectMode;

            TraceSource.TraceEvent(TraceEventType.Verbose, 0,
                string.Format("HandleSwitchEvent called by {0} for {1} Event={2} IsOn={3}", GetType(), theSwitch.SortVector.Id, theEvent.SwitchValue, theSwitch.DisposeGroup));

            // Simple case, queryMode is single select, always handle switch on/off
            if (queryMode == SelectSwitchMode.SingleSelect)
            {
                theSwitch.DeployCommand(theEvent);
                return;
            }
            switch (theEvent.SwitchValue)
            {
                case SwitchEventType.Press:
                    // If range select is enabled, and we have just selected the first item, 
                    // treat as a single select, otherwise, just select as normal
                    if (queryMode != SelectSwitchMode.MultiSelectWithRange || _currentFuncs.LastSwitchPressed == null)
                    {
                        // Toggles: a switch whose DisposeGroup is true is sent Off, otherwise On.
                        // The value is kept for a later range press.
                        _onQuery = (theSwitch.DisposeGroup) ? SwitchValueEventArgs.Off : SwitchValueEventArgs.On;
                        theSwitch.DeployCommand(_onQuery);

                        if (queryMode == SelectSwitchMode.MultiSelectWithRange)
                        {
                            // The anchor lasts only while this switch is held, since its Release
                            // clears it below.
                            _currentFuncs.LastSwitchPressed = theSwitch;
                        }
                    }
                    else
                    {
                        // Select all switches between the first and last selected items
                        var allSwitches = SwitchGroups.SelectMany(r => r.Switches).ToList();
                        // Sorted by the switches' own CompareTo across all groups, and FindIndex
                        // matches by that same comparison.
                        allSwitches.Sort();
                        int firstIndex = allSwitches.FindIndex(0, (currentSwitch) => currentSwitch.CompareTo(theSwitch) == 0);
                        int lastIndex = allSwitches.FindIndex(0, (currentSwitch) => currentSwitch.CompareTo(_currentFuncs.LastSwitchPressed) == 0);
                        int leastIndex;
                        int mostIndex;

                        // The range includes the newly pressed switch and excludes the anchor,
                        // which was set on its own press. Example: with the anchor at 2, pressing
                        // at 5 gives 3 to 5 and pressing at 0 gives 0 to 1. Pressing the anchor
                        // itself gives an empty range.
                        if (firstIndex > lastIndex)
                        {
                            leastIndex = lastIndex + 1;
                            mostIndex = firstIndex;
                        }
                        else
                        {
                            leastIndex = firstIndex;
                            mostIndex = lastIndex - 1;
                        }

                        // But only the in-between ones
                        for (int i = leastIndex; i <= mostIndex; ++i)
                        {
                            allSwitches[i].DeployCommand(_onQuery);
                        }
                    }
                    break;

                case SwitchEventType.Release:
                    if (queryMode == SelectSwitchMode.MultiSelectWithRange)
                    {
                        // Clear selected switch if we've deselected it.
                        if (_currentFuncs.LastSwitchPressed == theSwitch)
                        {
                            _currentFuncs.LastSwitchPressed = null;
                        }
                    }
                    break;
            }
        }
    }   
}

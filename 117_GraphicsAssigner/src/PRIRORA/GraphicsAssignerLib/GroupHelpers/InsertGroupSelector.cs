namespace PRIRORA.GraphicsAssignerLib.GroupHelpers
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using AssignerGroups;
    using AssignerLib;
    using NetworkTypes;
    using Severity;
    using UtilsLib;

    /// <summary>
    /// Helper for different Insert functions that select different FunctionGroups depending on the current slot type of a peer Rackslot
    /// </summary>
    public abstract class InsertGroupSelector
    {
        /// <summary>
        /// Controls that monitor Rackslots, indexed by insert FunctionGroup specifier.
        /// </summary>
        private readonly Dictionary<FunctionGroupSpecifier, RackSlotMonitor> _privateRackSlotMonitor;

        /// <summary>
        /// Insert FunctionGroups we are selecting for, indexed by specifier.
        /// </summary>
        private readonly Dictionary<FunctionGroupSpecifier, FunctionGroup> _insertGroups;

        /// <summary>
        /// Specifiers of the insert FunctionGroups.
        /// </summary>
        private readonly FunctionGroupSpecifier[] _insertGroupSpecifiers;

        /// <summary>
        /// Swap point used when changing the insert FunctionGroups.
        /// </summary>
        private readonly string _selectedGroupKey;

        /// <summary>
        /// Group used when no insert group applies.
        /// </summary>
        private readonly FunctionGroupId _blankGroup;

        /// <summary>
        /// Severity trace for all classes derived from InsertGroupSelector
        /// </summary>
        public static readonly SeverityTraceSource Trace = new SeverityTraceSource("InsertGroupSelector");

        /// <summary>
        /// Each specifier gets one rack slot monitor and one insert group lookup, so every
        /// specifier must be distinct or ToDictionary throws on the duplicate key.
        /// insertBActiveFunctionId may be null, and then only insert A's active state is watched.
        /// </summary>
        protected InsertGroupSelector(
            FunctionGroupSpecifier[] insertGroupSpecifiers,
            NetworkFunctionId insertAActiveFunctionId,
            NetworkFunctionId insertBActiveFunctionId,
            string parentGroupName,
            string swapPoint,
            FunctionGroupId blankGroup)
        {
            // Kept as an array so that ApplyGroup with no argument walks the specifiers in the
            // order the caller gave them.
            _insertGroupSpecifiers = insertGroupSpecifiers;
            _selectedGroupKey = swapPoint;
            _blankGroup = blankGroup;

            // Create one slot monitor for each InsertGroupSpecifier. These controls get assigned to the rack slot at that InsertGroupSpecifier's function location
            _privateRackSlotMonitor = insertGroupSpecifiers.ToDictionary(
                specifier => specifier,
                specifier => new RackSlotMonitor(specifier, this));

            // Create a dictionary of FunctionGroups we are going to select from, indexed by specifier.
            _insertGroups = insertGroupSpecifiers.ToDictionary(
                specifier => specifier,
                specifier =>
                {
                    // A group that cannot be found is stored as null rather than dropped, so every
                    // specifier still has a key; ApplyGroup then skips that path and never swaps
                    // it.
                    var functionGroupId = specifier.ToFunctionGroupId(parentGroupName);
                    var targetFunctionGroup = GroupManager.Instance.FindFunctionGroup(functionGroupId);
                    return targetFunctionGroup;
                });

            // Check all FunctionGroups are found to be valid
            foreach (var kvp in _insertGroups)
            {
                if (kvp.Value == null)
                {
                    // Missing groups are only traced, and construction goes on, so one bad path
                    // does not stop the other paths from working.
                    Trace.TraceEvent(TraceEventType.Error, 0, "Failed to find FunctionGroup {0} for Path {1} {2}.", parentGroupName, kvp.Key.Regularity, kvp.Key.Regular);
                }
            }

            // Create insert active state monitors.
            var insertAFocusMonitorControl = new AutoEventAssignerControl("InsertGroupSelector.InsertAActiveCtrl", AssignerRegularity.PerConsole, 0, 0);
            // The handler is attached before AssignById so that a value reported as soon as the
            // control is assigned still reaches InsertAValueChanged.
            insertAFocusMonitorControl.DisplayChanged += InsertAValueChanged;
            Assigner.TheAssigner.AssignById(insertAFocusMonitorControl, insertAActiveFunctionId);

            // With no insert B function, _focusB stays false, so only A's LED decides which rack
            // slot the monitors follow.
            if (insertBActiveFunctionId != null)
            {
                var insertBFocusMonitorControl = new AutoEventAssignerControl("InsertGroupSelector.InsertBActiveCtrl", AssignerRegularity.PerConsole, 0, 0);
                insertBFocusMonitorControl.DisplayChanged += InsertBValueChanged;
                Assigner.TheAssigner.AssignById(insertBFocusMonitorControl, insertBActiveFunctionId);
            }
        }

        /// <summary>
        /// Key name of the FunctionGroup.
        /// </summary>
        /// <param name="pathFunctionGroupSpecifier">Path we are getting the name For.</param>
        /// <returns>Key name.</returns>
        protected abstract string GetGroupName(FunctionGroupSpecifier pathFunctionGroupSpecifier);

        /// <summary>
        /// Called when an insert effect slot at a path has been updated and the functiongroup needs to be changed.
        /// </summary>
        /// <param name="insertFunctionGroupSpecifier"></param>
        /// <param name="rackSlotId"></param>
        protected abstract void SlotChanged(FunctionGroupSpecifier insertFunctionGroupSpecifier, EffectsRackSlotIdValueEventArgs rackSlotId);

        /// <summary>
        /// Swaps the insert FunctionGroups to the group for their current rack slot, or to the blank group.
        /// </summary>
        /// <param name="functionGroupSpecifier">
        /// Specifier of the insert FunctionGroup to update; all of them are updated when null.
        /// </param>
        protected void ApplyGroup(FunctionGroupSpecifier functionGroupSpecifier = null)
        {
            // Build a list of rackslots to process - either an individual one, or all of them if the parameter is null
            var rackSlotsToProcess = functionGroupSpecifier == null
                                         ? _insertGroupSpecifiers
                                         : new[] { functionGroupSpecifier };

            // A specifier passed in that was never given to the constructor throws
            // KeyNotFoundException at the lookup below.
            foreach (var ifgsp in rackSlotsToProcess)
            {
                // Look up any insert functiongroups
                var functionGroup = _insertGroups[ifgsp];
                if (functionGroup == null)
                {
                    // No swap happens here because the group lookup failed at construction and a
                    // null group has nothing to swap.
                    continue;
                }

                // This holds the last value the monitor reported; it is null while the monitor is
                // disabled or before its first display event.
                var rackSlot = _privateRackSlotMonitor[ifgsp].RackSlotId;

                // Check if there is a rackslot and whether it has been added
                if (rackSlot == null || rackSlot.Regularity == AssignerRegularity.NotSet)
                {
                    // Change functiongroup to blank because the insert rackslot ref hasn't been added to the rack yet
                    functionGroup.Swap(_selectedGroupKey, _blankGroup);
                    // A slot that reports NoFunction has not been added to the rack, so the path
                    // shows the blank group and no name is asked for.
                    continue;
                }

                var groupName = GetGroupName(ifgsp);
                // A null name means no group fits this slot's content, for example an unknown
                // effect type or no page chosen yet, so the path falls back to blank.
                if (groupName == null)
                {
                    functionGroup.Swap(_selectedGroupKey, _blankGroup);
                    continue;
                }

                // Change insert FunctionGroup
                functionGroup.Swap(_selectedGroupKey, new FunctionGroupId(groupName, rackSlot.Regularity, rackSlot.Regular, 0));
            }
        }

        /// <summary>
        /// Called when the active state of InsertA has changed.
        /// </summary>
        /// <param name="caller"></param>
        /// <param name="e"></param>
        private void InsertAValueChanged(object caller, ValueEventArgs e)
        {
            // Any value that is not an LED event, or an LED that is not On, counts as inactive.
            var ledValueEventArgs = e as LedValueEventArgs;
            _focusA = ledValueEventArgs != null && ledValueEventArgs.LedStatus == LedStatus.On;
            UpdateFor();
        }

        /// <summary>
        /// Called when the active state of InsertB has changed.
        /// </summary>
        /// <param name="caller"></param>
        /// <param name="e"></param>
        private void InsertBValueChanged(object caller, ValueEventArgs e)
        {
            var ledValueEventArgs = e as LedValueEventArgs;
            _focusB = ledValueEventArgs != null && ledValueEventArgs.LedStatus == LedStatus.On;
            UpdateFor();
        }
        
        /// <summary>
        /// Active state of InsertA and InsertB.
        /// </summary>
        private bool _focusA, _focusB;

        /// <summary>
        /// Called when the active state of an insert has changed; reassigns the rack slot monitors to the active insert's rack slot.
        /// </summary>
        private void UpdateFor()
        {
            // Get rackslot enables
            foreach (var rackSlotMonitorControl in _privateRackSlotMonitor)
            {
                NetworkFunctionId emulatoreRackSlotContentFunctionId;
                // The monitors follow a slot only when exactly one insert is active. If both or
                // neither are active they are unassigned, which disables them and makes every path
                // fall back to blank.
                if (_focusA ^ _focusB)
                {
                    // The slot function keeps the regularity and regular of the path specifier, so
                    // path N follows slot N of rack A or of rack B.
                    emulatoreRackSlotContentFunctionId = new NetworkFunctionId(
                        _focusA ? "InsertRackSlotA" : "InsertRackSlotB",
                        rackSlotMonitorControl.Key.Regularity,
                        rackSlotMonitorControl.Key.Regular,
                        0,
                        AssignerFunctionLocation.Here);
                }
                else
                {
                    emulatoreRackSlotContentFunctionId = GroupBuilder.NoFunctionId;
                }

                // Reassigning the monitor is expected to fire Prepare and Display again, which
                // refreshes RackSlotId and calls SlotChanged.
                rackSlotMonitorControl.Value.AssignFunction(emulatoreRackSlotContentFunctionId);
            }
        }

        /// <summary>
        /// Single rackslot monitor control
        /// </summary>
        private class RackSlotMonitor
        {
            private readonly InsertGroupSelector _owner;
            private readonly FunctionGroupSpecifier _pathFunctionGroupSpecifier;

            /// <summary>
            /// Tells us if the control is actually enabled. Disable if we call Prepare with OutputInvalid.
            /// 
            /// This is crucial because in the emulator there is a loop where an asigner may call Reset on all of the controls, and this causes
            /// all those controls to call their disabled callback.
            /// 
            /// If this control were to report a Display event after its control is disabled then we would end up with a LoopDetected exception.
            /// </summary>
            private bool _enabled;

            /// <summary>
            /// Last RackSlotId reported.
            /// </summary>
            public EffectsRackSlotIdValueEventArgs RackSlotId { get; private set; }

            /// <summary>
            /// Control that monitors the rack slot.
            /// </summary>
            private readonly AutoEventAssignerControl _rackSlotMonitorControl;

            /// <summary>
            /// Handlers are attached here but no function is assigned; the monitor stays idle until
            /// UpdateFor picks a rack slot.
            /// </summary>
            public RackSlotMonitor(FunctionGroupSpecifier pathSpecifier, InsertGroupSelector owner)
            {
                _pathFunctionGroupSpecifier = pathSpecifier;
                _owner = owner;

                _rackSlotMonitorControl = new AutoEventAssignerControl("InsertGroupSelectorRackSlotHelperCtrl", AssignerRegularity.PerAutomatic, 0, 0);
                _rackSlotMonitorControl.DisplayChanged += DisplayChanged;
                _rackSlotMonitorControl.PrepareChanged += PrepareChanged;
            }

            public void AssignFunction(NetworkFunctionId functionId)
            {
                Assigner.TheAssigner.AssignById(_rackSlotMonitorControl.Id, functionId);
            }

            private void DisplayChanged(object control, ValueEventArgs e)
            {
                // Values that arrive while the output is invalid are dropped, so a disabled
                // control never reports a slot to the owner.
                if (!_enabled)
                {
                    // If the control is not enabled we have nothing to do here
                    return;
                }

                // A value that is not a rack slot id becomes null, which ApplyGroup treats as no
                // slot and so shows the blank group.
                this.SetRackSlotId(e as EffectsRackSlotIdValueEventArgs);
            }

            private void PrepareChanged(object control, PrepareEventArgs e)
            {
                // This must be set before any display handling, because DisplayChanged is gated on
                // it.
                _enabled = e.OutputValid == OutputValidity.OutputValid;

                if (!_enabled)
                {
                    // The control is disabled, so report nothing to the InsertGroupSelector
                    SetRackSlotId(null);
                }
            }

            /// <summary>
            /// The property is set before calling the owner, because the owner's handler may call
            /// ApplyGroup, which reads RackSlotId.
            /// </summary>
            private void SetRackSlotId(EffectsRackSlotIdValueEventArgs args)
            {
                RackSlotId = args;
                _owner.SlotChanged(_pathFunctionGroupSpecifier, args);
            }
        }
    }
}

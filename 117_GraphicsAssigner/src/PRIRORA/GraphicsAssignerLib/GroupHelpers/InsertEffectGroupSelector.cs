namespace PRIRORA.GraphicsAssignerLib.GroupHelpers
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using AssignerGroups;
    using AssignerLib;

    using NetworkTypes;

    /// <summary>
    /// Converter that changes the FunctionGroup used by Insert FunctionGroups based upon the FunctionId of any peer slot contents in use.
    /// </summary>
    public class InsertEffectGroupSelector : InsertGroupSelector
    {
        /// <summary>
        /// Monitor controls for each rackslot.
        /// </summary>
        private readonly Dictionary<FunctionGroupSpecifier, SlotMonitorControl> _networkSlotMonitorControls;

        /// <summary>
        /// Dictionary of group names indexed by EffectsRackType
        /// </summary>
        private readonly Dictionary<EffectsRackType, string> _effectTypeGroupNames;

        /// <summary>
        /// Slot changes reported while the base constructor runs, before the monitor controls
        /// exist; the constructor replays them once the monitors are built.
        /// </summary>
        private readonly Dictionary<FunctionGroupSpecifier, EffectsRackSlotIdValueEventArgs> _pendingSlotIds = new Dictionary<FunctionGroupSpecifier, EffectsRackSlotIdValueEventArgs>();

        /// <summary>
        /// Constructor. Watches for changes to rackslot contents and switches the FunctionGroups referred to by the rackslots.
        /// 
        /// We cannot simply refer to the rackslot instances as there are multiple rackslot FunctionGroups to be potentially allocated to the same rackslot FunctionGroup,
        /// and it is the FunctionGroup that is registered to the rack.
        /// </summary>
        /// <param name="insertGroupSpecifiers">Specifiers for the FunctionGroups that refer to an effects slot.</param>
        /// <param name="insertAActiveFunctionId">Insert A active state FunctionId.</param>
        /// <param name="insertBActiveFunctionId">Optional Insert B Active state FunctionId.</param>
        /// <param name="parentGroupName">The show point base name (render path name).</param>
        /// <param name="swapPoint">The full name of the show point.</param>
        /// <param name="blankGroup">The blank group.</param>
        /// <param name="effectTypeEntries">group names indexed by EffectsRackType</param>
        public InsertEffectGroupSelector(FunctionGroupSpecifier[] insertGroupSpecifiers, NetworkFunctionId insertAActiveFunctionId, NetworkFunctionId insertBActiveFunctionId, string parentGroupName, string swapPoint, FunctionGroupId blankGroup, Dictionary<EffectsRackType, string> effectTypeEntries)
            : base(insertGroupSpecifiers, insertAActiveFunctionId, insertBActiveFunctionId, parentGroupName, swapPoint, blankGroup)
        {
            // Types missing from this map make GetGroupName return null, which shows the blank
            // group.
            _effectTypeGroupNames = effectTypeEntries;

            _networkSlotMonitorControls = new Dictionary<FunctionGroupSpecifier, SlotMonitorControl>();
            // One name prefix is shared by all of this selector's monitors; they are told apart by
            // the specifier's regularity and regular.
            var cNetworkMonitorControlNamePrefix = "InsertEffectSlotMonitor." + parentGroupName + "." + swapPoint;
            foreach (var fgs in insertGroupSpecifiers)
            {
                _networkSlotMonitorControls.Add(
                        fgs,
                        new SlotMonitorControl(cNetworkMonitorControlNamePrefix, fgs.Regularity, fgs.Regular, 0, fgs, this));
            }

            foreach (var pending in _pendingSlotIds)
            {
                SlotChanged(pending.Key, pending.Value);
            }
        }

        /// <summary>
        /// Name of the FunctionGroup.
        /// </summary>
        /// <param name="pathFunctionGroupSpecifier"></param>
        /// <returns></returns>
        protected override string GetGroupName(FunctionGroupSpecifier pathFunctionGroupSpecifier)
        {
            // Lookup the peer slot monitor control
            string groupName = null;
            SlotMonitorControl monitor;

            // A failed lookup returns null, which makes ApplyGroup show the blank group.
            if (!_networkSlotMonitorControls.TryGetValue(pathFunctionGroupSpecifier, out monitor))
            {
                InsertGroupSelector.Trace.TraceEvent(TraceEventType.Error, 0, "GetGroupName failed to find slot monitor control for {0} {1}.", pathFunctionGroupSpecifier.Regularity, pathFunctionGroupSpecifier.Regular);
            }
            else
            {
                // Select the effect type
                EffectsRackType? monitorEffectType = monitor.EffectType;
                // The type is null while the monitor's output is invalid, or after an unsupported
                // value, so no group is chosen.
                if (monitorEffectType != null)
                {
                    // The effect name by rack type for the current effect
                    if (!_effectTypeGroupNames.TryGetValue(monitorEffectType.Value, out groupName))
                    {
                        InsertGroupSelector.Trace.TraceEvent(TraceEventType.Error, 0, "Failed to find group for rack type {0}.", monitorEffectType.Value);
                    }
                }
            }

            return groupName;
        }

        /// <summary>
        /// Called when an effect slot at a path, or the global group name has changed and the functiongroup needs to be changed.
        /// </summary>
        /// <param name="pathFunctionGroupSpecifier"></param>
        /// <param name="rackSlotId"></param>
        protected override void SlotChanged(FunctionGroupSpecifier pathFunctionGroupSpecifier, EffectsRackSlotIdValueEventArgs rackSlotId)
        {
            // The base constructor can assign monitors before this constructor has built the
            // dictionary, so early slot changes may arrive while it is still null; they are kept
            // and replayed by the constructor.
            if (_networkSlotMonitorControls == null)
            {
                _pendingSlotIds[pathFunctionGroupSpecifier] = rackSlotId;
                return;
            }

            SlotMonitorControl monitor;

            if (!_networkSlotMonitorControls.TryGetValue(pathFunctionGroupSpecifier, out monitor))
            {
                InsertGroupSelector.Trace.TraceEvent(TraceEventType.Error, 0, "GetGroupName failed to find slot monitor control for {0} {1}.", pathFunctionGroupSpecifier.Regularity, pathFunctionGroupSpecifier.Regular);
                return;
            }

            // A valid slot id points the content monitor at that slot; its effect type then comes
            // back through Display and refreshes the group.
            if (rackSlotId != null && rackSlotId.Regularity != AssignerRegularity.NotSet)
            {
                //rackslot has been added to the page, use the function id
                Assigner.TheAssigner.AssignById(monitor, new NetworkFunctionId("FXRackSlotContent", rackSlotId.Regularity, rackSlotId.Regular, 0, AssignerFunctionLocation.Here));
                return;
            }

            //rackslot is not enabled, use no function id
            Assigner.TheAssigner.AssignById(monitor, CommonFunctionIds.NoFunctionId);
        }

        /// <summary>
        /// Reapplies the insert FunctionGroup at a path after its effect type has changed.
        /// </summary>
        /// <param name="pathGroup"></param>
        private void RefreshGroup(FunctionGroupSpecifier pathGroup)
        {
            ApplyGroup(pathGroup);
        }

        /// <summary>
        /// Class for a single Rack Slot Monitor
        /// </summary>
        private class SlotMonitorControl : AssignerControl
        {
            private readonly FunctionGroupSpecifier _pathGroup;
            private readonly InsertEffectGroupSelector _provider;
            /// <summary>
            /// Initializes a new instance of the <see cref="SlotMonitorControl"/> class.
            /// </summary>
            public SlotMonitorControl(string name, AssignerRegularity regularity, int regular, int instance, FunctionGroupSpecifier pathGroup, InsertEffectGroupSelector provider)
                : base(new ControlId(name, regularity, regular, instance))
            {
                _pathGroup = pathGroup;
                _provider = provider;
            }

            private PrepareEventArgs _prepareOutput;

            /// <summary>
            /// Type of this Rack
            /// </summary>
            public EffectsRackType? EffectType { get; private set; }

            /// <summary>
            /// Values are dropped until a Prepare with valid output has been seen, which keeps
            /// EffectType unchanged.
            /// </summary>
            public override void Display(ValueEventArgs e)
            {
                if (_prepareOutput == null || _prepareOutput.OutputValid != OutputValidity.OutputValid)
                {
                    // Outputs not valid, so don't allow a Display event to propagate any further.
                    return;
                }

                var effectsRackSlotContentValueEventArgs = e as EffectsRackSlotContentValueEventArgs;
                if (effectsRackSlotContentValueEventArgs == null)
                {
                    // An unexpected value type clears the effect type, so the path falls back to
                    // blank instead of keeping a stale group.
                    InsertGroupSelector.Trace.TraceEvent(TraceEventType.Error, 0, "SlotMonitorControl received unsupported value type {0} for control {1} {2}.", e.GetType(), Regularity, Regular);
                    SetEffectType(null);
                    return;
                }

                SetEffectType(effectsRackSlotContentValueEventArgs.EffectsRackType);
            }

            public override void Prepare(PrepareEventArgs e)
            {
                _prepareOutput = e;
                // Invalid output clears the type at once, so the path turns blank without waiting
                // for a Display.
                if (e.OutputValid != OutputValidity.OutputValid)
                {
                    SetEffectType(null);
                }
            }

            private void SetEffectType(EffectsRackType? effectType)
            {
                EffectType = effectType;
                // Every change reapplies this path's group, even when the type is unchanged.
                _provider.RefreshGroup(_pathGroup);
            }
        }
    }
}

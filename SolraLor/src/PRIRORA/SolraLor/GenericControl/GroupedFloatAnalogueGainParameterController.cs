using System.Collections.Generic;
using System.Linq;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor.GenericControl.GenericFunctions;

namespace PRIRORA.SolraLor.GenericControl
{
    /// <summary>
    /// Master/slave grouped form of a float gain (dB, e.g. a network I/O input's mic or line gain,
    /// its gain compensation point or compensating trim): a master shows the gain its enabled
    /// slaves share (its own while they differ), and a gain set on the master is set on each of
    /// them.
    /// </summary>
    public class GroupedFloatAnalogueGainParameterController : ParameterController<float>
    {
        private static readonly string[] s_legends = { "Gain", "Gain" };

        /// <summary>
        /// Names are the function's legends, short to long; without them it is shown as the gain.
        /// </summary>
        public GroupedFloatAnalogueGainParameterController(FunctionId functionId, AutoSection autoSection, string[] names = null)
            : base(new GroupedFunction(functionId, autoSection, names ?? s_legends))
        {
            ((GroupedFunction)GenericFunction).InitialiseMasterDisplay();
        }

        private sealed class GroupedFunction : ParameterControlRealGenericFunction<float>
        {
            /// <summary>
            /// The range is the -100..+100 dB of the device's gain offset; the device limits the
            /// gain it takes.
            /// </summary>
            public GroupedFunction(FunctionId functionId, AutoSection autoSection, string[] legends)
                : base(0, -100, 100)
            {
                SetFunctions(new KnobGenericAssignerFunction(functionId, DisplayAs.DisplayAsReal, legends, this),
                    new SnapshotStorageGenericStorage(this, autoSection),
                    new NoGroupingMasterSlaveGenericGrouping(this));
            }

            public void InitialiseMasterDisplay()
            {
                if (IsGroupingMaster)
                {
                    UpdateMasterDisplay();
                }
            }

            private GroupedFloatAnalogueGainParameterController Controller
            {
                get { return ParameterController as GroupedFloatAnalogueGainParameterController; }
            }

            private AssignerRegularity Regularity
            {
                get { return GenericAssignerFunction.Id.Regularity; }
            }

            private bool IsGroupingMaster
            {
                get { return Regularity.IsMasterRegularity(); }
            }

            private bool IsGroupingSlave
            {
                get { return Regularity.IsSlaveRegularity(); }
            }

            private IEnumerable<GroupedFunction> EnabledSlaves
            {
                get
                {
                    bool noSlavesHaveExpectedValue;
                    return Controller.GetSlaveParameterControllerFunctions(out noSlavesHaveExpectedValue)
                        .Cast<GroupedFunction>().Where(s => s.Controller.OutputEnabled).ToArray();
                }
            }

            /// <summary>
            /// A slave's masters show its new gain with their other slaves'.
            /// </summary>
            protected override void UpdateHardware()
            {
                base.UpdateHardware();
                if (IsGroupingSlave)
                {
                    Controller.ForAllGroupingMasterFunctions(master => ((GroupedFunction)master).UpdateMasterDisplay());
                }
            }

            /// <summary>
            /// A gain applied to a master is set on its enabled slaves.
            /// </summary>
            protected override void NewValueApplied()
            {
                base.NewValueApplied();
                if (IsGroupingMaster)
                {
                    var value = CurrentRealValue;
                    foreach (var slave in EnabledSlaves)
                    {
                        slave.SetValue(new RealValueEventArgs(value.RealValue), false);
                    }
                }
            }

            /// <summary>
            /// The gain the enabled slaves share is shown; while they differ, or there are none,
            /// the master's own.
            /// </summary>
            private void UpdateMasterDisplay()
            {
                var gains = EnabledSlaves.Select(s => s.CurrentRealValue.RealValue).Distinct().ToArray();
                GenericAssignerFunction.ForceDisplay(gains.Length == 1 ? new RealValueEventArgs(gains[0]) : null);
            }
        }
    }
}

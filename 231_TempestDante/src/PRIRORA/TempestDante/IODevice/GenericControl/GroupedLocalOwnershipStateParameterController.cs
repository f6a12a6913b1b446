/*
 * Groups several local-ownership boolean functions under a master function so that one master
 * control drives all enabled slaves and shows their combined state. Each controller wraps a
 * private GroupedFunction whose regularity decides its role. A new value applied on a master
 * toggles the enabled slaves, and a hardware update on a slave makes every grouping master
 * recompute its display. The master's display is "on" only when at least one enabled slave reports
 * a value and every reported value is true.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.TempestDante.IODevice.GenericControl;

namespace PRIRORA.TempestDante.IODevice.GenericControl
{
    public class GroupedLocalOwnershipStateParameterController : LocalOwnershipStateParameterController
    {
        /// <summary>
        /// The master display is seeded here, after the base constructor has received the
        /// GroupedFunction, so a master shows the combined slave state from creation; slaves skip
        /// this step.
        /// </summary>
        public GroupedLocalOwnershipStateParameterController(FunctionId functionId, AutoSection autoSection = AutoSection.NotSet) : base(new GroupedFunction(functionId, autoSection))
        {
            ((GroupedFunction) (object) base.GenericFunction).InitialiseMasterDisplay();
        }

        protected override bool AppliesParameterValuesViaGroupingMasterWhenMonoSlave
        {
            get
            {
                return false;
            }
        }

        protected override bool AppliesValueToParameterUponAttachmentAsPrimaryStateRecaller
        {
            get
            {
                return false;
            }
        }

        private sealed class GroupedFunction : LocalOwnershipStateGenericFunction
        {
            /// <summary>
            /// The two static factories are handed to the base constructor, so the function gets a
            /// NoGenericStorage and a NoGroupingMasterSlaveGenericGrouping.
            /// </summary>
            public GroupedFunction(FunctionId functionId, AutoSection autoSection) : base(functionId, autoSection, CreateStorage, CreateGrouping)
            {
            }

            private static GenericGrouping CreateGrouping(BoolGenericFunction function)
            {
                return new NoGroupingMasterSlaveGenericGrouping(function);
            }

            private static GenericStorage CreateStorage(BoolGenericFunction function)
            {
                return new NoGenericStorage(function);
            }

            public void InitialiseMasterDisplay()
            {
                if (IsGroupingMaster)
                {
                    UpdateMasterDisplay();
                }
            }

            private GroupedLocalOwnershipStateParameterController Controller
            {
                get
                {
                    return ((IParameterControllerFunction) this).ParameterController as GroupedLocalOwnershipStateParameterController;
                }
            }

            private AssignerRegularity Regularity
            {
                get
                {
                    return GenericAssignerFunction.Id.Regularity;
                }
            }

            /// <summary>
            /// The base update runs first, so the slave's own value is settled before the masters
            /// read it back through AllSlavesOn.
            /// </summary>
            protected override void UpdateHardware()
            {
                base.UpdateHardware();
                if (IsGroupingSlave)
                {
                    UpdateMasters();
                }
            }

            /// <summary>
            /// Only a master reacts: after the base handling, each new master value becomes a
            /// toggle of its slaves rather than a value copied to them.
            /// </summary>
            protected override void NewValueApplied()
            {
                base.NewValueApplied();
                if (IsGroupingMaster)
                {
                    ToggleSlaves();
                }
            }

            private IEnumerable<GroupedFunction> EnabledSlaves
            {
                get
                {
                    // ReSharper disable once SuspiciousTypeConversion.Global
                    bool somethingWasNotMono;
                    // Cast throws if any slave function is not a GroupedFunction; slaves whose
                    // controller has output disabled are dropped. ToArray builds a fresh snapshot
                    // on every read, and the out flag is ignored here.
                    return Controller.GetSlaveParameterControllerFunctions(out somethingWasNotMono).Cast<GroupedFunction>().Where(s => s.Controller.OutputEnabled).ToArray();
                }
            }

            private bool IsGroupingMaster
            {
                get
                {
                    return Regularity.IsMasterRegularity();
                }
            }

            /// <summary>
            /// With slaves on, on, off, AllSlavesOn is false, so only the third is set to true;
            /// with on, on, on, all three are set to false. With no enabled slaves the else branch
            /// finds nothing to change.
            /// </summary>
            private void ToggleSlaves()
            {
                if (AllSlavesOn())
                {
                    foreach (GroupedFunction groupedFunction in EnabledSlaves)
                    {
                        groupedFunction.SetValue(BoolValueEventArgs.False, false, FunctionNewValueOrigin.Unknown);
                    }
                }
                else
                {
                    // Slaves that are already on are left untouched, so only the off ones receive
                    // a new value.
                    foreach (GroupedFunction groupedFunction in EnabledSlaves.Where(s => !s.CurrentBoolValue.BoolValue))
                    {
                        groupedFunction.SetValue(BoolValueEventArgs.True, false, FunctionNewValueOrigin.Unknown);
                    }
                }
            }

            private void UpdateMasterDisplay()
            {
                // ForceDisplay is used for the master rather than a stored value, so the master
                // shows the aggregate of its slaves.
                var state = AllSlavesOn();
                GenericAssignerFunction.ForceDisplay(BoolValueEventArgs.GetBoolValueEventArgs(state));
            }

            private bool AllSlavesOn()
            {
                // Slaves whose CurrentBoolValue is null are skipped before their bools are read.
                var array = (from s in EnabledSlaves.Select(s => s.CurrentBoolValue).WhereNotNull()
                    select s.BoolValue).ToArray();
                // An empty array gives false, so a master with no enabled slaves, or none that
                // report a value, shows off and its next toggle turns slaves on.
                return array.Length != 0 && array.All(s => s);
            }

            private bool IsGroupingSlave
            {
                get
                {
                    return Regularity.IsSlaveRegularity();
                }
            }

            private void UpdateMasters()
            {
                // Each grouping master is cast to GroupedFunction, so every master in the group
                // must be one of these functions.
                Controller.ForAllGroupingMasterFunctions(s => ((GroupedFunction) (object) s).UpdateMasterDisplay());
            }
        }
    }
}

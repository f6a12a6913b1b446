/*
 * Groups owner-name text functions so that a master shows one name summing up its enabled slaves.
 * Each controller wraps a private GroupedFunction whose regularity decides whether it is a master
 * or a slave. A master computes its text when created; a slave, after each hardware update, makes
 * every grouping master recompute it. The master shows an empty string when there is nothing to
 * combine, the shared name when all enabled slaves agree, and "?" when they differ.
 */
using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice.GenericControl;
using PRIRORA.UtilsLib;
using System.Linq;

namespace PRIRORA.TempestDante.IODevice.GenericControl
{
    public class GroupedOwnerNameParameterController : OwnerNameParameterController
    {
        /// <summary>
        /// Seeding happens after the base constructor has received the function, so a master
        /// displays the combined slave name at creation.
        /// </summary>
        public GroupedOwnerNameParameterController(FunctionId functionId) : base(new GroupedFunction(functionId))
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

        private sealed class GroupedFunction : OwnerNameGenericFunction
        {
            /// <summary>
            /// Shown by a master when its enabled slaves report more than one distinct owner name.
            /// </summary>
            private const string MixedOwnerNames = "?";
            /// <summary>
            /// The grouping factory is passed to the base, giving this function a
            /// NoGroupingMasterSlaveGenericGrouping.
            /// </summary>
            public GroupedFunction(FunctionId functionId) : base(functionId, new Func<GenericFunction, GenericGrouping>(CreateGrouping))
            {
            }

            private static GenericGrouping CreateGrouping(GenericFunction function)
            {
                return new NoGroupingMasterSlaveGenericGrouping(function);
            }

            public void InitialiseMasterDisplay()
            {
                if (IsGroupingMaster)
                {
                    UpdateMasterDisplay();
                }
            }

            private GroupedOwnerNameParameterController Controller
            {
                get
                {
                    // ReSharper disable once SuspiciousTypeConversion.Global
                    return ((IParameterControllerFunction) this).ParameterController as GroupedOwnerNameParameterController;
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
            /// The slave's base update runs before the masters recompute, so they read its latest
            /// text.
            /// </summary>
            protected override void UpdateHardware()
            {
                base.UpdateHardware();
                if (IsGroupingSlave)
                {
                    UpdateMasters();
                }
            }

            private bool IsGroupingMaster
            {
                get
                {
                    return Regularity.IsMasterRegularity();
                }
            }

            private void UpdateMasterDisplay()
            {
                var f = GetCombinedOwnerName();
                // The text is sent to the displays and is not applied as the master's own value.
                GenericAssignerFunction.SendToDisplays(new TextValueEventArgs(f));
            }

            private string GetCombinedOwnerName()
            {
// ReSharper disable SuspiciousTypeConversion.Global
                bool somethingIsNotMono;
                var slaves = Controller.GetSlaveParameterControllerFunctions(out somethingIsNotMono);
                // The out flag is true when no slave holds the master's own value (see
                // ParameterController<T>); otherwise the master shows an empty name instead of
                // combining slaves.
                if (!somethingIsNotMono)
                {
                    return string.Empty;
                }
                // Only slaves with output enabled and a non-null CurrentTextValue count; Distinct
                // uses ordinary string equality, so names differing only in case count as
                // different.
                var array = (from s in slaves.Cast<GroupedFunction>().Where(s => s.Controller.OutputEnabled).Select(s => s.CurrentTextValue).WhereNotNull() select s.TxtValue).Distinct().ToArray();
                switch (array.Length)
                {
                    // For example, names "A", "A" reduce to one entry and give "A", while "A", "B"
                    // give "?".
                    case 0: return string.Empty;
                    case 1: return array[0];
                    default: return MixedOwnerNames;
                }
// ReSharper restore SuspiciousTypeConversion.Global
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
// ReSharper disable once SuspiciousTypeConversion.Global
                Controller.ForAllGroupingMasterFunctions(s => ((GroupedFunction) (object) s).UpdateMasterDisplay());
            }
        }
    }
}

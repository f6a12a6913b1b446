/*
 * Holds a per-index boolean function that records whether a device publishes SNMP, starting at
 * false. The constructor wires in a switch assigner with the "IsDevicePublishingSnmp" id and the
 * three labels, plus console storage and no grouping. Callers push the state in through
 * EnableFormAndFindStore.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace TempestDante.IODevice.GenericControl {
    internal class AspectCollectionToolboxSite : BoolGenericFunction {
        private static readonly string[] labels = { "SNMP", "I/O SNMP", "Enable Device" };
        private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;
        private static readonly AssignerRegularity regularity = AssignerRegularity.TempestDante;

        public AspectCollectionToolboxSite(int index)
            : base(defaultValue, false) {
            SetFunctions(
                new SwitchGenericAssignerFunction("IsDevicePublishingSnmp", regularity, index, 0, labels, this),
                new ConsoleStorageGenericStorage(this), new NoGenericGrouping(this));
        }

        /// <summary>
        /// Maps the flag to the shared True or False args and marks the change as local in origin.
        /// </summary>
        public void EnableFormAndFindStore(bool isPublishing) {
            SetValue(isPublishing ? BoolValueEventArgs.True : BoolValueEventArgs.False,
                     false, FunctionNewValueOrigin.Local);
        }

        /// <summary>
        /// Empty, so setting the value sends nothing to hardware.
        /// </summary>
        protected override void UpdateHardware() { }
    }
}

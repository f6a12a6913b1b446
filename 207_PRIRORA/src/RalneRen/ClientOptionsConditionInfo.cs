/*
 * Wires a boolean generic function to a switch assigner function that uses the given labels, with
 * no storage and no grouping.
 */
namespace PRIRORA.RalneRen {
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    internal class ClientOptionsConditionInfo : BoolGenericFunction {
        public ClientOptionsConditionInfo(string name, AssignerRegularity regularity, int regular, int index)
                : base(BoolValueEventArgs.True, false) {
            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, regular,
                    index, new[] { "Hibr", "HibEnb", "Hibernation Enabled" }, this),
                    new NoGenericStorage(this), new NoGenericGrouping(this));
        }

        /// <summary>
        /// Left empty, so changes to the value drive no hardware.
        /// </summary>
        protected override void UpdateHardware() {
        }
    }
}

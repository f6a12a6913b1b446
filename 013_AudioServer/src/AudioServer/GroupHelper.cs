/*
 * Provides a balance control holding a real value from -1 to 1, default 0, shown as a linear knob.
 * The value has snapshot storage in the owner's auto section and master–slave grouping. Each
 * hardware update asks the owner to rebuild through ReduceForm. The legends switch between balance
 * and MS width depending on the mode passed to ChangeConnection.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class GroupHelper : RealGenericFunction
    {
        private readonly TextFileToken owner;

        private static readonly string[] BalanceLegends = { "Bal", "Balance" };
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(0.0);

        public GroupHelper(string functionName, AssignerRegularity regularity, int regular, int instance, TextFileToken owner) : base(DefaultValue, -1.0, 1.0, double.NaN, double.NaN, false)
        {
            SetFunctions(new ActionLinkableKnobGenericAssignerFunction(new FunctionId(functionName, regularity, regular, instance), DisplayAs.DisplayAsReal, BalanceLegends, this, false, ScaleType.Linear, 1.0, DisplayUnits.DisplayUnitsUnknown), new SnapshotStorageGenericStorage(this, owner.EnableDockingPane.AutoSection), new LinkToMasterSlaveGenericGrouping(this));
            this.owner = owner;
        }
        private static readonly string[] MsWidthLegends = { "MsWd", "MS Width" };

        protected override void UpdateHardware()
        {
            owner.ReduceForm();
        }

        public void ChangeConnection(bool msMode)
        {
            // The value and range stay the same, and only the labels change: MS mode shows the MS
            // width legends, otherwise the balance legends.
            GenericAssignerFunction.ReplaceLegends(msMode ? MsWidthLegends : BalanceLegends, true);
        }
    }
}

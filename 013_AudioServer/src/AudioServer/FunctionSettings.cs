/*
 * Defines an on/off switch parameter that is false by default, with snapshot storage and
 * link-to-master grouping. Each hardware update is traced and then makes the gate block apply the
 * value through SearchTreeNode.
 */
using PRIRORA.NetworkTypes;

using PRIRORA.GenericFunctionLib;

namespace AudioServer
{
    class FunctionSettings : BoolGenericFunction
    {
        readonly PackageType block;

        /// <summary>
        /// This constructor takes regularity before regular, the opposite order to
        /// ResourceDesigner, so callers must pass the arguments in this order.
        /// </summary>
        public FunctionSettings(string name, AssignerRegularity regularity, int regular, int subIndex, PackageType gateBlock) : base(defaultValue, false)
        {
            SetFunctions(
                new SwitchGenericAssignerFunction(name, regularity, regular, subIndex, PRIRORA.DisplayUtils.StandardLegends.ExtSidechainLegends,
                this), new SnapshotStorageGenericStorage(this, gateBlock.AutoSection), new LinkToMasterSlaveGenericGrouping(this));
            block = gateBlock;
        }

        static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;

        void ShowHelp()
        {
        }

        protected override void UpdateHardware()
        {
            PackageType.rootFont.TraceEvent(System.Diagnostics.TraceEventType.Verbose,
                                       0,
                                       "RackGateExternalSidechainFunction: Update Hardware called with value {0}",
                                       CurrentBoolValue);

            block.SearchTreeNode();
        }
    }
}

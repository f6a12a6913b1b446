/*
 * Defines the gate's filters-in switch, off by default, with snapshot storage and boolean relative
 * grouping. Each hardware update is traced and then makes the gate block copy the switch state
 * into the process through DisposeComponent, which does nothing while no process is allocated.
 */
using PRIRORA.NetworkTypes;

using PRIRORA.GenericFunctionLib;

namespace AudioServer
{
    class ResourceDesigner : BoolGenericFunction
    {
        readonly PackageType block;

        /// <summary>
        /// Takes regular before regularity, the opposite order to FunctionSettings, so argument
        /// order must match each constructor.
        /// </summary>
        public ResourceDesigner(string name, int regular, AssignerRegularity regularity, int subIndex, PackageType gateBlock) : base(defaultValue, false)
        {
            block = gateBlock;

            SetFunctions(
                new SwitchGenericAssignerFunction(name, regularity, regular, subIndex, PRIRORA.DisplayUtils.StandardLegends.DynFiltersInLegends,
                this), new SnapshotStorageGenericStorage(this, gateBlock.AutoSection), new BoolRelativeMasterSlaveGenericGrouping(this));
        }

        static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;

        void ShowHelp()
        {
        }

        protected override void UpdateHardware()
        {
            PackageType.rootFont.TraceEvent(System.Diagnostics.TraceEventType.Verbose,
                                       0,
                                       "RackGateFiltersInFunction: Update Hardware called with value {0}",
                                       CurrentBoolValue);

            block.DisposeComponent();
        }
    }
}

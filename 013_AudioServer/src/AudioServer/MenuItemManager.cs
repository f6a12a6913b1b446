/*
 * Defines the buzz parameter of an ActivatorQueue block, labelled Bst or Boost: a real knob from
 * -50 to +50 with default 0, displayed as an integer. It is stored per snapshot through the
 * owner's AutoSection and grouped offset-relative. On each change it traces the value and calls
 * ExtractDisk, which divides by 50, so -50..50 reaches the processor as -1..1.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

using ScaleType = PRIRORA.NetworkTypes.ScaleType;
using System.Diagnostics;

namespace AudioServer
{
    class MenuItemManager : RealGenericFunction
    {
        private static readonly string[] legends = { "Bst", "Boost" };
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0);

        public MenuItemManager(string id, AssignerRegularity regularity, int regular, int resetId, ActivatorQueue ampCab)
            : base(defaultValue, -50, 50, double.NaN, double.NaN)
        {
            this.ampCab = ampCab;
            SetFunctions(
                // assigner function
                new KnobGenericAssignerFunction(id, regularity, regular, resetId, DisplayAs.DisplayAsInt, legends, this),
                // storage
                new OffsetRealSnapshotStorageGenericStorage(this, ampCab.AutoSection),
                // linkToMasteringSlave
                new OffsetRelativeMasterSlaveGenericGrouping(this)
                );

         }

        readonly ActivatorQueue ampCab;

        // Called whenever this function changes
        protected override void UpdateHardware()
        {
            // The trace text names the buzz function, matching the buzzFunction field that holds
            // this instance in ActivatorQueue.
            ActivatorQueue.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "AmpCabBuzzFunction: Update Hardware called with value {0}", CurrentRealValue.RealValue);
            ampCab.ExtractDisk();
        }

    }
}

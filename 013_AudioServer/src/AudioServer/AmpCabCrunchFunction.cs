/*
 * Defines the crunch parameter of an ActivatorQueue block: a real knob from 0 to 100 with default
 * 0, shown as an integer under the legend Edge. Its value is kept per snapshot through the owner's
 * AutoSection and grouped through an offset-relative master/slave link. Each change traces the new
 * value and calls the owner's EditTextFile, which writes value/100 to the processor.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

using ScaleType = PRIRORA.NetworkTypes.ScaleType;
using System.Diagnostics;

namespace AudioServer
{
    class AmpCabCrunchFunction : RealGenericFunction
    {
        private static readonly string[] legends = { "Edge" };
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0);

        public AmpCabCrunchFunction(string id, AssignerRegularity regularity, int regular, int resetId, ActivatorQueue ampCab)
            : base(defaultValue, 0, 100, double.NaN, double.NaN)
        {
            this.ampCab = ampCab;
            SetFunctions(
                // assigner function
                new KnobGenericAssignerFunction(id, regularity, regular, resetId, DisplayAs.DisplayAsInt, legends,
                    this),
                // storage
                new OffsetRealSnapshotStorageGenericStorage(this, ampCab.AutoSection),
                // linkToMasteringSlave
                new OffsetRelativeMasterSlaveGenericGrouping(this));

        }

        readonly ActivatorQueue ampCab;

        // Called whenever this function changes
        protected override void UpdateHardware()
        {
            ActivatorQueue.sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                "AmpCabCrunchFunction: Update Hardware called with value {0}", CurrentRealValue.RealValue);
            // Nothing reaches the DSP while the owner holds no processor, because EditTextFile
            // checks for that under its lock.
            ampCab.EditTextFile();
        }

    }
}

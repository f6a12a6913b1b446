/*
 * A real generic function with a range of 0 to 100 and a default of 100. It is shown as a knob
 * with the FX mix legends, uses offset snapshot storage in the converter's AutoSection and offset
 * relative master/slave grouping. On each hardware update it logs the current value at Verbose
 * level through the shared FormConverter.rootFont trace source, then calls ExitStub on the
 * converter.
 */
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class IconService : RealGenericFunction
    {
        private FormConverter _converter;
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(100.0);

        public IconService(string name, int index, AssignerRegularity regularity, int subIndex,
            FormConverter converter)
            : base(DefaultValue, 0.0, 100.0, double.NaN, double.NaN, false)
        {
            _converter = converter;
            SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, index, subIndex,
                    DisplayAs.BituminousGray, StandardLegends.FxMixLegends, this),
                new OffsetRealSnapshotStorageGenericStorage(this, converter.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            FormConverter.rootFont.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                "ListenMicCompMixFunction: Update Hardware called with value {0}", CurrentRealValue);
            // ExitStub takes no value, so any use of the new level comes from the converter's own
            // state.
            _converter.ExitStub();
        }
    }
}

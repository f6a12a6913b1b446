using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioServer.Common;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// The transfer function analyser's reference magnitude threshold knob (dB). No file gives its range:
    /// it starts at -80 dB as the analyser process does, within -80 dB to 0 dB as the de-noiser's
    /// threshold knob.
    /// </summary>
    internal class TemplateSite : RealGenericFunction
    {
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(-80.0);
        private readonly ResourceDictionary analyser;

        public TemplateSite(string nameToken, AssignerRegularity regularity, int regular, int subIndex, ResourceDictionary analyser)
            : base(defaultValue, -80.0, 0.0, double.NaN, double.NaN, false)
        {
            this.analyser = analyser;
            SetFunctions(new KnobGenericAssignerFunction(nameToken, regularity, regular, subIndex, DisplayAs.DisplayAsReal,
                    StandardLegends.DynThresholdLegends, this, false, ScaleType.Linear, double.NaN, double.NaN, 1, DisplayUnits.DisplayUnitsUnknown),
                new OffsetRealSnapshotStorageGenericStorage(this, analyser.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            analyser.CheckMenuItem();
        }
    }
}

/*
 * Defines a time-labelled percentage knob for the FFT analyser. The knob is linear from 0 to 100
 * and starts at 50. Its value is kept in the block's AutoSection with offset snapshot storage and
 * follows master/slave linking. UpdateHardware has an empty body, so changes reach the knob,
 * storage and grouping but trigger no further action.
 */
#region Using directives

using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

#endregion

// ReSharper disable once CheckNamespace

namespace AudioServer
{
    internal class ImageEventArgs : RealGenericFunction
    {
        public ImageEventArgs(string name, AssignerRegularity regularity, int regular, int subIndex,
            FftAnalyserBlock block)
            : base(defaultValue, 0, 100, double.NaN, double.NaN, false)
        {
            SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, regular, subIndex,
                    DisplayAs.DisplayAsPercent, legends, this, false, ScaleType.Linear, double.NaN, double.NaN, 1.0,
                    DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Independent, false, false, 1d),
                new OffsetRealSnapshotStorageGenericStorage(this, block.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// These static fields are referenced in the constructor's base call. C# initialises them
        /// before the first instance is created.
        /// </summary>
        private static readonly string[] legends = { "Time", "User Time" };

        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(50);

        /// <summary>
        /// Intentionally does nothing: no DSP or block method is called when the value changes.
        /// </summary>
        protected override void UpdateHardware()
        {
        }
    }
}

/*
 * Holds the corrected gain that ReferenceLoader.ExitPackage writes, which is the tracked value
 * minus the current control value, or 0. It registers as a linear gain knob with the I/O
 * compensation legends, uses no storage and is grouped offset-relative in master/slave links. It
 * starts at 0 and accepts the full double range.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class FormScope : RealGenericFunction
    {
        private static readonly RealValueEventArgs initialValue = new RealValueEventArgs(0d);

        public FormScope(string name, AssignerRegularity regularity, int section, int index)
            : base(initialValue, double.MinValue, double.MaxValue, double.NaN, double.NaN, false)
        {
            SetFunctions(
                new KnobGenericAssignerFunction(
                    name,
                    regularity,
                    section,
                    index,
                    DisplayAs.DisplayAsGain,
                    StandardLegends.IOCompensationGainFunctionLegends,
                    this,
                    false,
                    ScaleType.Linear,
                    double.NaN,
                    double.NaN,
                    1,
                    DisplayUnits.DisplayUnitsUnknown,
                    KnobGenericAssignerFunction.LinkBehaviour.Auto),
                new NoGenericStorage(this),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
            GenericAssignerFunction.SetInputValidity(InputValidity.InputValid, true);
        }

        /// <summary>
        /// Nothing is sent to hardware here; the update only traces the new value.
        /// </summary>
        protected override void UpdateHardware()
        {
            ReferenceLoader.nameToken.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                                        "{0}: UpdateHardware({1})", this, CurrentRealValue);
        }
    }
}

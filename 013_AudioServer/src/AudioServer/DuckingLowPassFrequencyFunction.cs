/*
 * Defines the ducker's low-pass frequency as a real-valued control that starts at 20000. The base
 * also receives 200 as its first bound and 20000 as its second. The knob uses a logarithmic scale,
 * frequency display and the standard low-pass legends. Storage and grouping are factor-based, and
 * hardware updates go to the parent's ToggleView.
 */
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class DuckingLowPassFrequencyFunction : RealGenericFunction
    {
        private const double DefaultFrequency = 20000.0;
        private static readonly RealValueEventArgs InitialValue = new RealValueEventArgs(DefaultFrequency);

        private readonly ToolbarDictionary _parent;

        /// <summary>
        /// The base also receives NaN and then 19999, one below the default, which reverses the
        /// slots of the high-pass function's 21 and NaN.
        /// </summary>
        public DuckingLowPassFrequencyFunction(string nameToken, AssignerRegularity regularity,
            int regular, int instance, ToolbarDictionary parent)
            : base(InitialValue, 2E2, DefaultFrequency, double.NaN, DefaultFrequency - 1)
        {
            _parent = parent;
            SetFunctions(
                new KnobGenericAssignerFunction(
                    nameToken,
                    regularity, 
                    regular,
                    instance,
                    DisplayAs.DisplayAsFreq,
                    StandardLegends.LpfFreqLegends,
                    this,
                    false,
                    ScaleType.Logarithmic,
                    double.NaN,
                    double.NaN,
                    1.0,
                    DisplayUnits.DisplayUnitsUnknown,
                    KnobGenericAssignerFunction.LinkBehaviour.Offset,
                    false,
                    false,
                    1.0),
                new FactorRealSnapshotStorageGenericStorage(this, _parent.AutoSection),
                new FactorRelativeMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            _parent.ToggleView();
        }
    }
}

/*
 * Defines the ducker's high-pass frequency as a real-valued control that starts at 20. The base
 * also receives 20 as its first bound and 2000 as its second. The knob uses a logarithmic scale,
 * frequency display and the standard high-pass legends. Storage and grouping are factor-based
 * rather than offset-based, and hardware updates go to the parent's ShowView.
 */
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class DuckingHighPassFrequencyFunction : RealGenericFunction
    {
        private const double DefaultFrequency = 20.0;
        private static readonly RealValueEventArgs InitialValue = new RealValueEventArgs(DefaultFrequency);

        private readonly ToolbarDictionary _parent;

        /// <summary>
        /// The base also receives 21, one above the default, and then NaN; the low-pass function
        /// passes its counterparts in the opposite slots.
        /// </summary>
        public DuckingHighPassFrequencyFunction(string nameToken, AssignerRegularity regularity,
            int regular, int instance, ToolbarDictionary parent)
            : base(InitialValue, DefaultFrequency, 2E3, DefaultFrequency + 1, double.NaN)
        {
            _parent = parent;
            SetFunctions(
                new KnobGenericAssignerFunction(
                    nameToken,
                    regularity, 
                    regular,
                    instance,
                    DisplayAs.DisplayAsFreq,
                    StandardLegends.HpfFreqLegends,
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
            _parent.ShowView();
        }
    }
}

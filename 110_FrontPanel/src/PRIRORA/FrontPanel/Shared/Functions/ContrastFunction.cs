/*
 * Defines a real-valued function from 0 to 100 that appears on a knob as a percentage, is kept in
 * console storage and is not grouped.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.Shared.Functions
{
    public class ContrastFunction : RealGenericFunction
    {
        public ContrastFunction(string name, int regular, AssignerRegularity regularity, int index,
            RealValueEventArgs initValue, string[] legends = null)
            : base(initValue, 0, 100, double.NaN, double.NaN,false)
        {
            // Connects the assigner, storage and grouping parts to this function. Legends passed
            // by the caller replace the single default legend. A null legends argument uses the
            // default.
            SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, regular, index, DisplayAs.DisplayAsPercent,
                    legends ?? defaultLegends, this),
                new ConsoleStorageGenericStorage(this),
                new NoGenericGrouping(this));
        }

        private static readonly string[] defaultLegends = {"Cont"};

        protected override void UpdateHardware()
        {
        }
    }
}

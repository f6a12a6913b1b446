/*
 * A real-valued knob function shown as a percentage, with no storage or grouping. It passes 0 and
 * 100 to the base together with the scaled minimum and maximum, which also default to 0 and 100.
 * UpdateHardware does nothing.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.Shared.Functions
{
    /// <summary>
    /// Provides a Brightness function
    /// </summary>
    public class BrightnessFunction : RealGenericFunction
    {
        private static readonly string[] FieldLegends = new[] { "Brt" };

        public BrightnessFunction(string name, AssignerRegularity regularity, int regular, int index, RealValueEventArgs initValue, string[] legends = null, double minScaledValue = 0D, double maxScaledValue = 100D)
            : base(initValue, 0, 100, minScaledValue, maxScaledValue)
        {
            // Legends from the caller replace the default Brt legend when given.
            SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, index, DisplayAs.Percentage24, legends ?? FieldLegends, this),
                new NoGenericStorage(this), new NoGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
        }
    }
}

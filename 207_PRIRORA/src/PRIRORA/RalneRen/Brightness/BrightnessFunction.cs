/*
 * Defines a real-valued brightness function with a raw range fixed at 0 to 100 and a scaled range
 * chosen by the caller, shown as a percent knob. It has no storage and no grouping.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.RalneRen.Brightness
{
    public class BrightnessFunction : RealGenericFunction
    {
        /// <summary>
        /// Legend used whenever the caller passes null for legends.
        /// </summary>
        private static readonly string[] lockHeader = new [] { "Brt" };
        public BrightnessFunction(string name, AssignerRegularity regularity, int regular, int index, RealValueEventArgs initValue, string[] legends = null, double minScaledValue = 0, double maxScaledValue = 100)
            : base(initValue, 0, 100, minScaledValue, maxScaledValue)
        {
            SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, regular, index,
                    DisplayAs.DisplayAsPercent,
                    legends ?? lockHeader, this,
                    false,
                    ScaleType.Linear,
                    double.NaN, double.NaN, 1.0,
                    DisplayUnits.DisplayUnitsUnknown, 
                    KnobGenericAssignerFunction.LinkBehaviour.Auto,
                    false, false),
                new NoGenericStorage(this),
                new NoGenericGrouping(this)
            );
        }

        /// <summary>
        /// Left empty, so value changes reach no hardware through this class.
        /// </summary>
        protected override void UpdateHardware()
        {
        }
    }
}

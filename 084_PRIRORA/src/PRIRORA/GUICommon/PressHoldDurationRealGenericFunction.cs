using System.Windows;

using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GUICommon
{
    /// <summary>
    /// Handles real generic assign functions with a changable range
    /// and hardware update functionality
    /// </summary>
    public class PressHoldDurationRealGenericFunction : RealGenericFunction
    {
        /// <summary>
        /// Initializes a new instance of the GenericFunctions.Real class
        /// </summary>
        /// <param name="name">the name of the generic function</param>
        /// <param name="regular">the number to distinguish different generic functions of the same regularity</param>
        /// <param name="regularity">the regularity needed</param>
        /// <param name="index">the index of the generic function</param>
        /// <param name="initVal">the initial value of the generic function</param>
        /// <param name="min">the min value of the generic function</param>
        /// <param name="max">the max value of the generic function</param>
        /// <param name="legends">the legends for the function</param>
        public PressHoldDurationRealGenericFunction(string name, int regular, AssignerRegularity regularity, int index, double initVal, double min, double max, string[] legends)
            : base(new RealValueEventArgs(initVal), min, max, double.NaN, double.NaN, false)
        {
            // The knob function, console storage and grouping are all bound to this instance, so
            // creating the object is enough to register the function; no reference needs to be
            // kept.
            this.SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, regular, index, DisplayAs.DisplayAsIntReal, legends, this, false, ScaleType.Linear, double.NaN, double.NaN, 1.0), 
                new ConsoleStorageGenericStorage(this),
                new NoGenericGrouping(this));
        }

        /// <summary>
        /// Method to update the hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
        }
    }
}

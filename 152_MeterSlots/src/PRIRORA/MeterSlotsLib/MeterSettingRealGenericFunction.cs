/*
 * Wraps a real-valued meter setting as a generic function that starts at initVal within min and
 * max. It uses a linear knob assigner for display, console storage for persistence and no
 * grouping. UpdateHardware does nothing, so a change of value reaches only the function's own
 * listeners.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.MeterSlotsLib
{
    /******************************************************************************
    *
    *  MeterSettingRealGenericFunction
    *
    *  A real-valued generic function, shown as a knob, that holds a meter setting.
    *  It has no hardware of its own to update.
    *  
    *****************************************************************************/
    
    public class MeterSettingRealGenericFunction : RealGenericFunction
    {
        public MeterSettingRealGenericFunction(string name, int regular, AssignerRegularity regularity, int index, string[] legends,  double initVal, double min, double max, 
                                               double minScaledVal = double.NaN, double maxScaledVal = double.NaN) 
                                               : base(new RealValueEventArgs(initVal), min, max, minScaledVal, maxScaledVal, false)
        {
            SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, index, DisplayAs.DisplayAsReal, legends, this, 
                false, ScaleType.Linear, double.NaN, double.NaN, 1.0, DisplayUnits.DisplayUnitsUnknown, 
                KnobGenericAssignerFunction.LinkBehaviour.Auto, false, false, 1.0), 
                new ConsoleStorageGenericStorage(this), new NoGenericGrouping(this));
        }
      
        /// <summary>
        /// Overridden as a no-op, so a change of value triggers no hardware write.
        /// </summary>
        protected override void UpdateHardware()
        {
        }
    }
}

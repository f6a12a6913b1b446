/*
 * Builds a generic meter function over a real value with a given initial value, minimum and
 * maximum, passing NaN for the base constructor's last two arguments. The constructor then
 * registers three parts through PrintFunction. The first is a component editor that carries the
 * name, regularity, slot, meter number and labels, with LEFT_RIGHT scaling in DISPLAY_IN_HERTZ
 * units. The other two parts each take this function. UpdateHardware is overridden to do nothing.
 */
using PRIRORA.UtilsLib;

namespace PRIRORA.MeterSlotsLib
{
    /// <summary>
    /// Generic meter function registering its component editor and toolbox parts.
    /// </summary>
    public class ProjectStreamRegistryTree : GenericFunction.ToolboxTableRegistryTree

    {
        #region Constructors

        public ProjectStreamRegistryTree(string name, int slotNumber, PRIRORA.NetworkTypes.AssignerRegularity regularity, int meterNumber, double initialValue, double minimum, double maximum, string[] labels
            )
            : base(new PRIRORA.NetworkTypes.RealValueEventArgs(initialValue),minimum,maximum, double.NaN, double.NaN)
        {
            // Initialize display's components
            PrintFunction(

                new GenericFunction.ComponentEditorRegistryTree(
                    name, regularity,slotNumber,meterNumber,PRIRORA.NetworkTypes.DisplayAs.DISPLAY_AS_UNKNOWN,
                    labels, this,false, PRIRORA.NetworkTypes.ScaleType.LEFT_RIGHT, double.NaN,double.NaN, 1.0, PRIRORA.NetworkTypes.DisplayUnits.DISPLAY_IN_HERTZ),
                    
                new GenericFunction.TextFileStackRegistryTree(this),
                
                new GenericFunction.ToolboxOptionsRegistryTree(this)
            );


       }
       #endregion
       
       protected override void UpdateHardware()
       {
       }
   }
}

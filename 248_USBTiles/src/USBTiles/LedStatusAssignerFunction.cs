/*
 * Internal assigner function that passes its name, regularity, regular and index to the base with
 * a fixed LedStatus1 display, unrestricted validity, generic units and LedClear colour.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
   internal class LedStatusAssignerFunction : AssignerFunction
   {
      public LedStatusAssignerFunction(string name, AssignerRegularity regularity, int regular, int index) : 
         base(name, regularity, regular, index, DisplayAs.LedStatus1, null, InputValidity.Anything, OutputValidity.Anything, DisplayUnits.Generic, LedColourType.LedClear, true)
      {
      }
   }
}

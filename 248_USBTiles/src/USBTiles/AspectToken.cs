/*
 * Abstract base whose subclasses display a legend, and display a value given the last prepare
 * arguments and whether it recently moved.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.USBTiles;

namespace USBTiles
{
   internal abstract class AspectToken : IDisplaysLegend
   {
      protected AspectToken()
      {
      }

      public abstract void DisplayLegend(PrepareEventArgs args);

      public abstract void DisplayValue(ValueDisplayStringGenerator valueDisplayStringGenerator,
                                        ValueEventArgs args, PrepareEventArgs lastPrepareArgs, bool recentlyMoved);
   }
}

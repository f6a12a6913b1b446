/*
 * Abstract IDisplaysLegend base leaving legend and value display to subclasses; value display also
 * gets the last prepare args and a recently-moved flag.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.USBTiles;

namespace USBTiles
{
  internal abstract class DockingPaneTypeBuilderType : IDisplaysLegend
  {
    protected DockingPaneTypeBuilderType()
    {
    }

    public abstract void DisplayLegend(PrepareEventArgs args);

    public abstract void DisplayValue(ValueDisplayStringGenerator valueDisplayStringGenerator, RealValueEventArgs args,
      RealPrepareEventArgs lastPrepareArgs, bool recentlyMoved);
  }
}

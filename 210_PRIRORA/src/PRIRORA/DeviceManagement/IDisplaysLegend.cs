/*
 * Contract for objects that show a legend from prepare data, then render values alongside the last
 * prepare arguments.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace PRIRORA.DeviceManagement
{
  public interface IDisplaysLegend
  {
    void DisplayLegend(PrepareEventArgs args);

    void DisplayValue(ValueDisplayStringGenerator valueDisplayStringGenerator, ValueEventArgs args, PrepareEventArgs lastPrepareArgs,
      bool recentlyMoved);
  }
}

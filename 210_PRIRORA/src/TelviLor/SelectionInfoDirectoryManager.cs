using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.DeviceManagement;

namespace PRIRORA.TelviLor
{
  /// <summary>
  /// Intended to display the contents of the selection info directory
  /// </summary>
  abstract class SelectionInfoDirectoryManager : IDisplaysLegend
  {
    protected SelectionInfoDirectoryManager()
    {
    }

    /// <summary>
    /// Shows the legend for a newly prepared assignment.
    /// </summary>
    public abstract void DisplayLegend(PrepareEventArgs args);

    /// <summary>
    /// The last prepare arguments are passed because value display may depend on the legend
    /// context.
    /// </summary>
    public abstract void DisplayValue(ValueDisplayStringGenerator valueDisplayStringGenerator, ValueEventArgs args, PrepareEventArgs lastPrepareArgs, bool recentlyMoved);
  }
}

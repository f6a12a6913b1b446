using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.TelviLor
{
  /// <summary>
  /// Assigner function whose values are shown in hex with no further settings.
  /// </summary>
  class ViewContextDirectoryManager : AssignerFunction
  {
    /// <summary>
    /// All arguments pass straight to the base, which also gets DisplayAs.Hex and null for its last
    /// parameter.
    /// </summary>
    public ViewContextDirectoryManager(string name, AssignerRegularity regularity, int regular, int index) : base(name, regularity, regular, index, DisplayAs.Hex, null)
    {
      // No actions to take here, the base handles the construction.
    }
  }
}

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.DeviceManagement
{
  /// <summary>
  /// Read-only function through which the device manager shows the connected tiles and their
  /// firmware as a tile list.
  /// </summary>
  internal sealed class TileFirmwareStatusFunction : AssignerFunction
  {
    internal TileFirmwareStatusFunction(string name, AssignerRegularity regularity, int regular, int index)
      : base(name, regularity, regular, index,
             DisplayAs.DisplayAsTileList, null,
             InputValidity.InputInvalid, OutputValidity.OutputValid) { }

    protected override void Input(ValueEventArgs e) { }
  }
}

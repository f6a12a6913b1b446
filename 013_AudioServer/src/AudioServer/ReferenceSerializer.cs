/*
 * A selectable AutoPanLfoShape value labelled Shape, defaulting to Sin and shown in the standard
 * enum style. It is stored in snapshots on the ImageService's AutoSection and linked across master
 * and slave. Each hardware update calls DetachMenu on that ImageService.
 */
using System.Collections.Generic;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
  internal class ReferenceSerializer : EnumGenericFunction<AutoPanLfoShape>
  {
    private static readonly string[] childSession = new string[2]
      {
        "Shp",
        "Shape"
      };

    private static readonly EnumValueEventArgs<AutoPanLfoShape> wrapperID = new EnumValueEventArgs<AutoPanLfoShape>(AutoPanLfoShape.Sin);

    private readonly ImageService activeAddress;

    public ReferenceSerializer(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, ImageService nodeLength)
      : base(wrapperID, default(IEnumerable<AutoPanLfoShape>), false)
    {
      activeAddress = nodeLength;
      SetFunctions(new EnumGenericAssignerFunction<AutoPanLfoShape>(queryHeader, currentKeywords, firstUserData, timerMap, childSession, this, DisplayAs.EnumStandard), new SnapshotStorageGenericStorage(this, activeAddress.AutoSection), new LinkToMasterSlaveGenericGrouping(this));
    }

    protected override void UpdateHardware()
    {
      activeAddress.DetachMenu();
    }
  }
}

/*
 * A knob-controlled value labelled Smoothing, shown as a percentage from 0 to 100 and starting at
 * 50. It is stored in snapshots as an offset value on the ImageService's AutoSection and linked
 * across master and slave. Each hardware update calls OrderAddin on that ImageService.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
  internal class DomainSet : RealGenericFunction
  {
    private static readonly string[] childSession = new string[3]
      {
        "Smth",
        "Smooth",
        "Smoothing"
      };

    private static readonly RealValueEventArgs wrapperID = new RealValueEventArgs(50.0);

    private readonly ImageService activeAddress;

    public DomainSet(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, ImageService nodeLength)
      : base(wrapperID, 0.0, 100.0)
    {
      activeAddress = nodeLength;
      SetFunctions(new KnobGenericAssignerFunction(queryHeader, currentKeywords, firstUserData, timerMap, DisplayAs.Percentage, childSession, this), new OffsetRealSnapshotStorageGenericStorage(this, activeAddress.AutoSection), new LinkToMasterSlaveGenericGrouping(this));
    }

    protected override void UpdateHardware()
    {
      activeAddress.OrderAddin();
    }
  }
}

/*
 * A knob-controlled value labelled Weight, shown in dB from -24 to 24 and starting at 0. It is
 * stored in snapshots as an offset value on the RegistryScope's AutoSection and linked across
 * master and slave. Each hardware update calls UnregisterActivator on that RegistryScope.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
  internal class WindowSettings : RealGenericFunction
  {
    private static readonly string[] childSession = new string[2]
      {
        "Wght",
        "Weight"
      };

    private static readonly RealValueEventArgs wrapperID = new RealValueEventArgs(0.0);

    private readonly RegistryScope wrapperLength;

    public WindowSettings(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, RegistryScope nodeLength)
      : base(wrapperID, -24.0, 24.0)
    {
      wrapperLength = nodeLength;
      SetFunctions(new KnobGenericAssignerFunction(queryHeader, currentKeywords, firstUserData, timerMap, DisplayAs.dB, childSession, this), new OffsetRealSnapshotStorageGenericStorage(this, wrapperLength.AutoSection), new LinkToMasterSlaveGenericGrouping(this));
    }

    protected override void UpdateHardware()
    {
      wrapperLength.UnregisterActivator();
    }
  }
}

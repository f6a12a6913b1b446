/*
 * A knob-controlled integer value labelled Group, limited to the TrimGroup range and defaulting to
 * its minimum, shown as an unsigned number. It is stored in snapshots on the RegistryScope's
 * AutoSection and linked across master and slave. Each hardware update calls OpenAssembly on that
 * RegistryScope.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
  internal class MemoryConverter : IntRealGenericFunction
  {
    private static readonly string[] childSession = new string[2]
      {
        "Grp",
        "Group"
      };

    private static readonly RealValueEventArgs wrapperID = new RealValueEventArgs(AssignerRegularityHelper.Min(AssignerRegularity.TrimGroup));

    private readonly RegistryScope wrapperLength;

    public MemoryConverter(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, RegistryScope nodeLength)
      : base(wrapperID, AssignerRegularityHelper.Min(AssignerRegularity.TrimGroup), AssignerRegularityHelper.Max(AssignerRegularity.TrimGroup))
    {
      wrapperLength = nodeLength;
      SetFunctions(new KnobGenericAssignerFunction(queryHeader, currentKeywords, firstUserData, timerMap, DisplayAs.UInt32, childSession, this, false), new SnapshotStorageGenericStorage(this, wrapperLength.AutoSection), new LinkToMasterSlaveGenericGrouping(this));
    }

    protected override void UpdateHardware()
    {
      wrapperLength.OpenAssembly();
    }
  }
}

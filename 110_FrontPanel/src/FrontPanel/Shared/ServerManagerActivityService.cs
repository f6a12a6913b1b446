/*
 * Holds an on/off follow switch, off by default, with "Flw"/"Follow" legends, saved in the
 * showfile as a meter item. Each hardware update only tells the shared following setup that the
 * follow settings changed.
 */
using PRIRORA.FrontPanel.Shared.SwitchFollowing;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{
  internal class ServerManagerActivityService : BoolGenericFunction
  {
    private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;

    private static readonly string[] legends = new[] { "Flw", "Follow" };

    private readonly SwitchFollowingSetup followingSetup;

    public ServerManagerActivityService(string name,
      AssignerRegularity regularity,
      int index,
      int screenNumber,
      SwitchFollowingSetup setup)
      : base(defaultValue, false)
    {
      SetFunctions(new SwitchGenericAssignerFunction(name, regularity, index, screenNumber,
        legends, this),
        new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Meter),
        new NoGenericGrouping(this));
      // The setup is stored after SetFunctions, and UpdateHardware calls into it.
      followingSetup = setup;
    }

    protected override void UpdateHardware()
    {
      followingSetup.FollowSetupChanged();
    }
  }
}

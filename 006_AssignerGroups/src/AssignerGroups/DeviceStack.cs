/*
 * Work item that asks the ActivityType singleton to build, if needed, and report the root of the
 * stored tree.
 */
namespace PRIRORA.AssignerGroups
{
  using PRIRORA.NetworkTypes;


  using PRIRORA.AssignerGroups;
  using PRIRORA.UtilsLib;

  internal class DeviceStack
    : GroupInvoker
  {
    public DeviceStack(RootNodeType rootNodeType)
    {
      RootNodeType = rootNodeType;
    }

    private RootNodeType RootNodeType { get; set; }

    public void AttachConnection()
    {
      Singleton<ActivityType>.Instance.PublishProjectAndClearServer(RootNodeType);
    }
  }
}

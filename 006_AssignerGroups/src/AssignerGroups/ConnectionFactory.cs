/*
 * Work item that, when the queue thread runs it, asks the ActivityType singleton to report
 * detailed data for the stored node in the stored tree.
 */
namespace PRIRORA.AssignerGroups
{
  using PRIRORA.NetworkTypes;


  using PRIRORA.AssignerGroups;
  using PRIRORA.UtilsLib;

  internal class ConnectionFactory
    : GroupInvoker
  {
    private RootNodeType rootNodeType;
    private int nodeGuid;

    public ConnectionFactory(RootNodeType rootNodeType, int nodeGuid)
    {
      RootNodeType = rootNodeType;
      NodeGuid = nodeGuid;
    }

    private RootNodeType RootNodeType
    {
      get { return rootNodeType; }
      set { rootNodeType = value; }
    }

    private int NodeGuid
    {
      get { return nodeGuid; }
      set { nodeGuid = value; }
    }

    public void AttachConnection()
    {
      Singleton<ActivityType>.Instance.ProcessAssemblyAndClearServer(RootNodeType, NodeGuid);
    }
  }
}

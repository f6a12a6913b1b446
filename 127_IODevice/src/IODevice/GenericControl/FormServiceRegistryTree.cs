/*
 * Abstract ProcessQueueRegistryTree base whose TestStream always throws NotSupportedException, so
 * calling it through this type never creates a function.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.IODevice.GenericControl
{
  internal abstract class FormServiceRegistryTree : ProcessQueueRegistryTree
  {
    protected FormServiceRegistryTree()
    {
    }

    public FileServiceRegistryTree TestStream(
      AssignerRegularity regularity,
      int index)
    {
      throw new System.NotSupportedException();
    }
  }
}

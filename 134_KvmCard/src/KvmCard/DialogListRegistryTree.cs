/*
 * Abstract base for a KVM card proxy: it fixes the serial at construction and leaves joining and
 * unregistering to each subclass.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;

namespace KvmCard
{
  public abstract class DialogListRegistryTree
  {
    protected DialogListRegistryTree(string serial)
    {
      Serial = serial;
    }

    public string Serial { get; private set; }

    public abstract void JoinAspect(ResourceFactoryRegistryTree resourceFactory, SubHost subHost);

    public abstract void UnregisterEditor();
  }
}

/*
 * Proxy for a physical card, created by the manager for each new serial in a client list. The
 * constructor builds an ActivatorLoaderRegistryTree and TreeNodeSiteRegistryTree pair around one
 * trace source and hands both to a DiskDesignerRegistryTree. Joining and unregistering are both
 * forwarded to that object.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;

namespace KvmCard
{
  internal class FileScopeRegistryTree : DialogListRegistryTree
  {
    readonly DiskDesignerRegistryTree kvmProxy;
    /// <summary>
    /// Static, so every physical proxy logs under one source name.
    /// </summary>
    static readonly SeverityTraceSource traceSource = new SeverityTraceSource("PhysicalKvmCardProxy", true);
    public FileScopeRegistryTree(string serial)
      : base(serial)
    {
      var converter = new ActivatorLoaderRegistryTree(traceSource);
      var helper = new TreeNodeSiteRegistryTree(traceSource);
      kvmProxy = new DiskDesignerRegistryTree(converter, helper);
    }

    public override void JoinAspect(ResourceFactoryRegistryTree resourceFactory, SubHost subHost)
    {
            kvmProxy.JoinAspect(resourceFactory, subHost);
    }
    public override void UnregisterEditor()
    {
      kvmProxy.DetachBookmark.NavigateMenuItem();
    }
  }
}

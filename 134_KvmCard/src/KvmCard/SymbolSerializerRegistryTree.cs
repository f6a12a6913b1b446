/*
 * Proxy for the virtual card, mirroring the physical one but building its DiskDesignerRegistryTree
 * from ReferenceCollectionRegistryTree and EditorHelperRegistryTree. The manager creates one with
 * serial ffff at startup when the process is not on a console.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;

namespace KvmCard
{
  internal class SymbolSerializerRegistryTree : DialogListRegistryTree
  {
    readonly DiskDesignerRegistryTree kvmProxy;
    /// <summary>
    /// Static, so the virtual proxy logs under its own source name, apart from the physical
    /// proxies.
    /// </summary>
    static readonly SeverityTraceSource traceSource = new SeverityTraceSource("VirtualKvmCardProxy", true);
    public SymbolSerializerRegistryTree(string serial)
      : base(serial)
    {
      var converter = new ReferenceCollectionRegistryTree(traceSource);
      var helper = new EditorHelperRegistryTree(traceSource);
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

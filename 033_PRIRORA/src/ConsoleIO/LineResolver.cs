namespace ConsoleIO
{
  using System.Collections.Generic;
  using PRIRORA.UtilsLib;
  using PRIRORA.SolraLor.Domains;
  using PRIRORA.ConsoleIO;
  // Caches a list of subhosts and allows retrieval by id.
  // Note that once cached, subhosts will not be properly updated so instantiate as needed.
  internal sealed class LineResolver : DisposableObject
  {
    private Host host;
    private Dictionary<SubHostID, SubHost> subHostsById;

    /// <summary>
    /// The map is built once here. Sub-hosts added to the host later are not picked up by this
    /// instance.
    /// </summary>
    public LineResolver(Host nameToken)
    {
      host = nameToken;
      subHostsById = nameToken.BuildMapOfConsoleSubHostsToIds();
    }

    /// <summary>
    /// An unknown id gets a new SubHost on every call, and it is not cached. Repeated calls for
    /// that id return different instances.
    /// </summary>
    public SubHost ResolveContextAndAddCommand(SubHostID nameToken)
    {
      return getCachedSubHost(nameToken) ?? createNewSubHost(nameToken);
    }

    private SubHost getCachedSubHost(SubHostID subHostId)
    {
      return subHostsById.TryGetValueOrDefault(subHostId);
    }

    private SubHost createNewSubHost(SubHostID subHostId)
    {
      // System doesn't know about this subhost, must be a new one (probably a hardware controller).
      // Addressing is not quite right: The network name is missing from the beginning, but we don't know it.
      var subHostLabeler = Singleton<SubHostLabellersRegistry>.Instance.GetLabeller(subHostId);
      // Falls back to the id's default title when no labeller is registered for it.
      var titleString = subHostLabeler != null ? subHostLabeler.Title : subHostId.GetDefaultTitle();
      var subHost = new SubHost(host, (ushort)subHostId, titleString);
      subHost.Layers = subHostId.GetLayers();
      return subHost;
    }

    protected override void Dispose(bool canDisposeManagedResources)
    {
      try
      {
        if (canDisposeManagedResources)
        {
          host = null;
          subHostsById = null;
        }
      }
      finally
      {
        base.Dispose (canDisposeManagedResources);
      }
    }
  }
}

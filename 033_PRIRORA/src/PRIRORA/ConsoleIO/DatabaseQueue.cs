/*
 * Resolves a SubHostID to a SubHost for one host. Existing console sub-hosts come from a map built
 * once at construction. On a miss, a new sub-host is made, titled by the id's registered labeller
 * or else by the id's formatted line, and given the id's layers. Disposing drops the held
 * references.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.ConsoleIO
{
  internal sealed class DatabaseQueue : EphemeralObject
  {
    private Host host;

    private Dictionary<SubHostID, SubHost> subHostsById;

    private SubHostLabellersRegistry labellers;

    public DatabaseQueue(Host host, SubHostLabellersRegistry labellers)
    {
      this.host = host;
      subHostsById = SubHostIdLookupExtensions.BuildMapOfConsoleSubHostsToIds(this.host);
      this.labellers = labellers;
    }

    public SubHost HideMemoryAndDisconnectNetwork(SubHostID subHostId)
    {
      // Created sub-hosts are not added to subHostsById, so each miss for the same id builds a new
      // instance.
      return FindConsoleSubHost(subHostId)
             ?? CreateSubHost(subHostId);
    }

    private SubHost FindConsoleSubHost(SubHostID subHostId)
    {
      return subHostsById.TryGetValueOrDefault(subHostId, null);
    }

    private SubHost CreateSubHost(SubHostID subHostId)
    {
      ILabelsSubHost label = labellers.GetLabeller(subHostId);
      string fmt = (label == null) ? subHostId.FormatLine() : label.Title;
      var subHost = new SubHost(host, (ushort) subHostId, fmt);
      ((NetEntity) subHost).Layers = subHostId.GetLayers();
      return subHost;
    }

    protected override void Dispose(bool disposing)
    {
      try
      {
        if (disposing)
        {
          host = null;
          subHostsById = null;
          labellers = null;
        }
      }
      finally
      {
        // The finally block makes the base disposal run even if clearing the fields throws.
        base.Dispose(disposing);
      }
    }
  }
}

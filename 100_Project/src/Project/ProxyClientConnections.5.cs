/*
 * Keeps the registry of proxy clients keyed by UniqueId, and raises events when clients are added,
 * removed or lose communications. AddProxyClient admits only AudioServer, AudioUnit and
 * SmallScreenAudioUnit types, and disposes any entry already held under the same id. Removal
 * cancels the current request, drops the entry, raises ProxyClientRemoved and then disposes the
 * client. Exceptions from event handlers are logged and swallowed, so registry changes still
 * finish. Query methods return new lists, so callers can iterate them while the dictionary
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;

namespace Project
{
  class ProxyClientConnections
  {
    readonly HashSet<ComponentType> supportedTypes = new HashSet<ComponentType>
                                     {
                                       ComponentType.AudioServer,
                                       ComponentType.AudioUnit,
                                       ComponentType.SmallScreenAudioUnit
                                     };
    readonly Dictionary<Guid, ProxyClient> proxyClients = new Dictionary<Guid, ProxyClient> ();

    static readonly SeverityTraceSource trace = new SeverityTraceSource ("ProxyClientConnections", SourceLevels.Warning);
    public event EventHandler ProxyClientAdded;
    public event EventHandler ProxyClientRemoved;
    public event EventHandler ProxyClientCommsDown;

    public ProxyClientConnections ()
    {
    }

    public ProxyClient GetProxyClientFromGuid (Guid uniqueId)
    {
      // Searches the values rather than indexing by key, and returns null when nothing matches.
      var pcr = proxyClients.Values.FirstOrDefault (p => p.UniqueId == uniqueId);
      trace.TraceEvent (TraceEventType.Information, 0, "GetProxyClientFromGuid returns {0}", pcr != null ? pcr.Details.ToString () : "null");
      return pcr;
    }
    /// <summary>
    /// Builds a list of the ProxyClients whose comms are ready
    /// and that are assigned to data.
    /// </summary>
    /// <returns>List of ProxyClients to receive event.</returns>
    public List<ProxyClient> GetEventProxyClients ()
    {
      return proxyClients.Values.Where (IsEventTarget).ToList ();
    }

    public List<ProxyClient> GetAllProxyClients ()
    {
      return proxyClients.Values.ToList ();
    }
    public List<ProxyClient> GetProxyClientsWithIpAddress (string ipAddress)
    {
      // Uses an exact, case-sensitive string comparison on the stored IpAddress.
      return proxyClients.Values.Where (p => p.Details.IpAddress == ipAddress).ToList ();
    }

    public void FireProxyClientCommsDown (IContextChannel channel)
    {
      // Only TreeNodeCollectionBuilderType entries are searched, matched by comparing ListBookmark
      // with == against the channel. When nothing matches, no event is raised and only the log
      // line is written.
      var pcr = proxyClients.Values.OfType<TreeNodeCollectionBuilderType> ().FirstOrDefault (p => p.ListBookmark == channel);

      if (pcr != null)
      {
        pcr.CancelAnyCurrentRequest ();
        CallProxyClientChangeEvent (ProxyClientCommsDown, pcr);
      }
      trace.TraceEvent (TraceEventType.Information, 0,
                        "FireProxyClientCommsDown chan={0}, proxy={1}", channel.SessionId,
                        pcr != null ? pcr.Details.ToString () : "null (not found)");
    }

    public void RemoveProxyClientWithGuid (Guid uniqueId)
    {
      ProxyClient pcr;
      if (proxyClients.TryGetValue (uniqueId, out pcr))
      {
        trace.TraceEvent (TraceEventType.Information, 0,
                          "RemoveProxyClientWithGuid called with {0} {1}", uniqueId, pcr.Details);
        pcr.CancelAnyCurrentRequest ();

        // The entry is removed before the event is raised, so handlers that query the registry no
        // longer see it. Disposal comes last, so handlers still receive a live proxy.
        proxyClients.Remove (uniqueId);
        CallProxyClientChangeEvent (ProxyClientRemoved, pcr);
        pcr.Dispose ();
      }
      else
      {
        trace.TraceEvent (TraceEventType.Information, 0,
                          "RemoveProxyClientWithGuid did not find any client with {0}", uniqueId);
      }
    }
    /// <summary>
    /// Remove all known remote clients that are not local.
    /// </summary>
    public void RemoveAllNetworkClients ()
    {
      // Works on a snapshot list, because RemoveProxyClientWithGuid changes the dictionary during
      // the loop. Only TreeNodeCollectionBuilderType entries whose Details are not local are
      // removed.
      var list = proxyClients.Values.OfType<TreeNodeCollectionBuilderType> ().ToList ();
      trace.TraceEvent (TraceEventType.Information, 0,
        "RemoveAllNetworkClients called with {0} remotes", list.Count);
      foreach (var pcr in list)
      {
        if (! pcr.Details.IsLocal) RemoveProxyClientWithGuid (pcr.UniqueId);
      }
    }
    /// <summary>
    /// For debugging. Writes every known proxy client to the console.
    /// </summary>
    internal void DumpProxyClients ()
    {
      foreach (var pcr in GetAllProxyClients ())
      {
        Console.WriteLine ("{0} {1}", (pcr is StoreListBuilderType) ? "AppLocal" : "Network ", pcr.ToString ());
      }
    }

    internal void AddProxyClient (ProxyClient proxy)
    {
      // An unsupported type is dropped with an error log; it is not stored and no event is raised.
      if (! IsSupportedType (proxy))
      {
        trace.TraceEvent (TraceEventType.Error, 0,
                          "AddProxyClient: Cannot deal with this proxy type {0} yet", proxy.Details.Type);
        return;
      }

      if (proxyClients.ContainsKey (proxy.UniqueId))
      {
        var pcr = proxyClients[proxy.UniqueId];
        // Do not know how this could happen, but take no chances.
        trace.TraceEvent (TraceEventType.Information, 0, "AddProxyClient: refreshing already present client {0}", pcr);
        pcr.CancelAnyCurrentRequest ();
        pcr.Dispose ();
        // We continue as if this was a new client, so that the client registration framework runs.
      }
      // Stores the proxy under its own UniqueId, which keeps the key in step with the value that
      // GetProxyClientFromGuid searches on.
      proxyClients[proxy.UniqueId] = proxy;
      trace.TraceEvent (TraceEventType.Information, 0,
                        "AddProxyClient called with client {0}", proxy.Details);
      CallProxyClientChangeEvent (ProxyClientAdded, proxy);
    }

    bool IsSupportedType (ProxyClient proxy)
    {
      return supportedTypes.Contains (proxy.Details.Type);
    }
    void CallProxyClientChangeEvent (EventHandler handler, ProxyClient proxy)
    {
      try
      {
        // The proxy is passed as the sender; an event with no subscribers is skipped.
        handler?.Invoke (proxy, EventArgs.Empty);
      }
      catch (Exception ex)
      {
        trace.TraceEvent (TraceEventType.Error, 0,
                          "CallProxyClientChangeEvent threw {0}", ex);
      }
    }
    static bool IsEventTarget (ProxyClient proxy)
    {
      // Used by GetEventProxyClients: a client qualifies only when its comms are ready and it is
      // assigned to data.
      return proxy.CommsReady && proxy.Details.AssignedToData ();
    }
  }
}

/*
 * Creates one StubSite path per regular of the given regularity, registers each with the
 * EmulatorStack singleton, and serves them by regularity and regular. It listens to the
 * ActionSet's port events. When a port is deassigned, ProcessTeltanex is called on all of its
 * paths. When an assignment changes, SortStore on each path receives whether the port is now
 * validly assigned. Within one SavePane, the deassigned handler runs first.
 */
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.PathLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.DawControl;
using PRIRORA.DawControl.Assigner;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
  internal class QueueOptions
    : IStoresPaths
  {
    static readonly SeverityTraceSource trace = new SeverityTraceSource("DawPathManager");

    readonly AssignerRegularity pathRegularity;
    readonly ActionSet dawControlConfig;
    readonly Dictionary<int, StubSite> paths = new Dictionary<int, StubSite>();

    public QueueOptions(AssignerRegularity regularity)
    {
      pathRegularity = regularity;
      // The ActionSet must already exist here; a null value would throw on the event subscriptions
      // below.
      dawControlConfig = NetworkTable.CloseAssistant.DawControlConfigBlock;

      foreach (int regular in AssignerRegularityHelper.AllRegulars(regularity))
      {
        StubSite path = new StubSite(regularity, regular);
        Singleton<EmulatorStack>.Instance.Add(path);
        paths.Add(regular, path);
      }

      dawControlConfig.fontHeader += OnPortDawDeassigned;
      dawControlConfig.nextData += OnPortDawAssignmentChanged;
    }

    /// <summary>
    /// Returns null for another regularity or an unknown regular.
    /// </summary>
    public Path FindPath(AssignerRegularity regularity, int regular)
    {
      StubSite path = null;
      if (regularity == pathRegularity)
      {
        paths.TryGetValue(regular, out path);
      }

      return path;
    }

    /// <summary>
    /// Collects the path for each channel of a port through DawPortChanMapping. A missing path is
    /// traced, asserted and skipped, so the list can be shorter than regularsPerPort.
    /// </summary>
    List<StubSite> GetPortPaths(int port)
    {
      int regularsPerPort = DawPortChanMapping.GetRegularsPerPort(pathRegularity);
      List<StubSite> portPaths = new List<StubSite>(regularsPerPort);
      for (int portChan = 0; portChan < regularsPerPort; portChan++)
      {
        int regular = DawPortChanMapping.GetRegular(pathRegularity, port, portChan);
        if (paths.TryGetValue(regular, out StubSite path))
        {
          portPaths.Add(path);
        }
        else
        {
          trace.TraceEvent(TraceEventType.Error, 0, "Failed to find DawPath {0} {1} for port {2}, port chan {3}.", pathRegularity, regular, port, portChan);
          PriroraAssert.Assert(false);
        }
      }

      return portPaths;
    }

    void OnPortDawDeassigned(object sender, System.EventArgs args)
    {
      if (args is DawPortEventArgs portArgs)
      {
        foreach (StubSite path in GetPortPaths(portArgs.Port))
        {
          path.ProcessTeltanex();
        }
      }
      else
      {
        trace.TraceEvent(TraceEventType.Error, 0, "DawPortDawDeassigned called with invalid EventArgs {0}.", args);
      }
    }

    void OnPortDawAssignmentChanged(object sender, System.EventArgs args)
    {
      if (args is DawPortEventArgs portArgs)
      {
        int port = portArgs.Port;
        // Only the assigned flag is used; the DAW number is discarded.
        bool assigned = dawControlConfig.EnableSymbol(port, out int _);
        foreach (StubSite path in GetPortPaths(portArgs.Port))
        {
          path.SortStore(assigned);
        }
      }
      else
      {
        trace.TraceEvent(TraceEventType.Error, 0, "DawPortDawAssignmentChanged called with invalid EventArgs {0}.", args);
      }
    }
  }
}

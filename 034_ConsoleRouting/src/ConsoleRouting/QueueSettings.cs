/*
 * QueueSettings is an input-only assigner function that checks each incoming value is a routing
 * argument and raises it as an event. AssistantTable is a single shared composition export. For a
 * given route it calls IconQueue once in each direction, destination then source, and returns
 * Success whatever those calls report.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.UtilsLib;

namespace ConsoleRouting
{
  /// <summary>
  /// Its constructor passes the base class the Input regularity, zeroes for the two numeric
  /// arguments and numeric display.
  /// </summary>
  internal sealed class QueueSettings : AssignerFunction
  {
    public QueueSettings(string name)
      : base(name, AssignerRegularity.Input, 0, 0, DisplayAs.Numeric)
    {
    }

    public event EventHandler<RoutingValueEventArgs> InputReceived;

    /// <summary>
    /// A non-routing argument fails here with ArgumentException, so subscribers to InputReceived
    /// only ever see RoutingValueEventArgs.
    /// </summary>
    protected override void Input(ValueEventArgs e)
    {
      var routingValueEventArgs = e as RoutingValueEventArgs;

      if (routingValueEventArgs == null)
        throw new ArgumentException("Expected routing args", "e");

      OnInputReceived(routingValueEventArgs);
    }

    void OnInputReceived(RoutingValueEventArgs args)
    {
      // The handler is copied to a local first, so an unsubscribe on another thread between the
      // null check and the call cannot make the call hit null.
      var handler = InputReceived;

      if (handler != null)
        handler(this, args);
    }
  }

  /// <summary>
  /// Shared creation means every importer gets the same instance. It is exported both as its own
  /// type and as the ViewServiceServerLayout contract.
  /// </summary>
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export]
  [Export(typeof (RoutingEngine.ViewServiceServerLayout))]
  internal class AssistantTable : RoutingEngine.ViewServiceServerLayout
  {
    static readonly PRIRORA.Severity.SeverityTraceSource s_Logger = new PRIRORA.Severity.SeverityTraceSource("Routing.Client", true);
    readonly PRIRORA.SolraLor.HostID m_LocalId;

    [ImportingConstructor]
    AssistantTable(PRIRORA.SolraLor.NetManager netManager)
    {
      // The local host ID is read once at composition and then returned unchanged by
      // SearchPartition.
      m_LocalId = netManager.LocalID;
    }

    public PRIRORA.SolraLor.HostID SearchPartition
    {
      get { return m_LocalId; }
    }

    /// <summary>
    /// Both LoadPage calls always run: a non-success from the first only logs at Information level
    /// and does not stop the second.
    /// </summary>
    public PRIRORA.RoutingEngine.Result DeployIcon(PRIRORA.RoutingEngine.Route route)
    {
      var result = IconQueue.LoadPage(route.Destination.Address, route.Source);
      
      if (result != PRIRORA.RoutingEngine.Result.Success)
      {
        s_Logger.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Attempt to attach controllers at \"{0}\" to parameters at \"{1}\" returned {2}.", route.Destination.Address, route.Source.Address, result);
      }

      result = IconQueue.LoadPage(route.Source.Address, route.Destination);

      if (result != PRIRORA.RoutingEngine.Result.Success)
      {
        s_Logger.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Attempt to attach controllers at \"{0}\" to parameters at \"{1}\" returned {2}.", route.Source.Address, route.Destination.Address, result);
      }

      // Success is returned even when both calls above failed, so callers learn of failures only
      // from the trace log.
      return PRIRORA.RoutingEngine.Result.Success;
    }
    public PRIRORA.RoutingEngine.Result PrintStub(PRIRORA.RoutingEngine.Route route)
    {

      // The return values of both calls are ignored, and the result is Success in every case.
      IconQueue.SearchPartition(route.Destination.Address);

      IconQueue.SearchPartition(route.Source.Address);

      return PRIRORA.RoutingEngine.Result.Success;
    }

    public PRIRORA.RoutingEngine.Result DisconnectAspect(PRIRORA.RoutingEngine.Route route)
    {
      // DeployIcon is called once per direction, mirroring DeployIcon above, and its outcomes are
      // not checked.
      IconQueue.DeployIcon(route.Destination.Address, route.Source);

      IconQueue.DeployIcon(route.Source.Address, route.Destination);

      return PRIRORA.RoutingEngine.Result.Success;
    }
  }
}

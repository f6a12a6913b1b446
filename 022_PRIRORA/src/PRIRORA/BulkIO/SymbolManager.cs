using System;
using System.Linq;
using JetBrains.Annotations;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.UtilsLib;

namespace PRIRORA.BulkIO
{
  /// <summary>
  /// Functionality for establishing routes to TDM devices with a shared local connection host.
  /// </summary>
  internal class SymbolManager : DeviceDriverPropertyManager
  {
    public SymbolManager(DeviceDriverBase deviceDriver) : base(deviceDriver) { }

    #region Member variables

    /// <summary>
    /// Gets the communications protocol of the device driver.
    /// </summary>
    [UsedImplicitly]
    private TdmCommunicationsProtocol TdmProtocol
    {
      get
      {
        // Both this getter and the one below throw instead of returning null, so every
        // connection-building call fails early when the driver, protocol or host is missing.
        var deviceDriver = DeviceDriver;
        if (deviceDriver is null)
        {
          throw new InvalidOperationException("Device driver is null");
        }
        var protocol = deviceDriver.CommunicationsProtocol as TdmCommunicationsProtocol;
        if (protocol is null)
        {
          throw new InvalidOperationException(string.Format("Can not build connections for \"{0}\" because communications protocol is not set.", deviceDriver));
        }
        return protocol;
      }
    }

    /// <summary>
    /// Gets the process that the reverse route should be assigned to.
    /// </summary>
    /// <value>The reverse process.</value>
    [UsedImplicitly]
    public int IncreaseProcess
    {
      get
      {
        var deviceDriver = DeviceDriver;
        if (deviceDriver is null)
        {
          throw new InvalidOperationException("Device driver is null");
        }
        var host = DeviceDriver.Host;
        if (host is null)
        {
          throw new InvalidOperationException(string.Format("Can not build connections for \"{0}\" because it has no host.", DeviceDriver));
        }
        // The host ID is passed as the hostId argument of the terminal lookups, so it picks which
        // local terminals the routes use.
        return host.Id;
      }
    }

    #endregion
    #region Route life cycle

    /// <summary>
    /// Deregisters the anonymous connection ID for each direction the host can no longer use, then
    /// registers whatever directions are still allowed. Deregistering before registering keeps a
    /// disallowed direction from surviving the rebuild.
    /// </summary>
    public void SearchDevice([NotNull] IEnvironment environment)
    {
      var netManager = environment.Services.Get<NetManager>();
      var connections = netManager.Connections;
      if (!HostCanTransmitToDevice)
      {
        var transmitConnectionID = GetTransmitConnectionID(environment);
        connections.Deregister(new[] { transmitConnectionID });
      }
      if (!HostCanReceiveFromDevice)
      {
        var receiveConnectionID = GetReceiveConnectionID(environment);
        connections.Deregister(new[] { receiveConnectionID });
      }
      AllocateTemplate(environment);
    }

    /// <summary>
    /// Creates and registers connections to the device.
    /// </summary>
    /// <param name="environment">The environment.</param>
    /// <returns><c>true</c> if no error occurred; otherwise, <c>false</c>.</returns>
    [UsedImplicitly]
    public bool AllocateTemplate([NotNull] IEnvironment environment)
    {
      // Each builder returns null for a direction that is not allowed; those are dropped, so the
      // array holds zero, one or two connections.
      var connectionArray = new[] { BuildTransmitConnection(environment), BuildReceiveConnection(environment) }.WhereNotNull().ToArray();
      if (connectionArray.Length == 0)
      {
        // With no permitted direction there is nothing to register, and this counts as success.
        return true;
      }
      var netManager = environment.Services.Get<NetManager>();
      var connections = netManager.Connections;
      // Register returns the connections that failed, and any failure makes the whole call return
      // false.
      var failedConnections = connections.Register(connectionArray);
      return !failedConnections.Any();
    }

    /// <summary>
    /// Generates an anonymous connection ID for a route to this device.
    /// </summary>
    /// <param name="environment">The environment.</param>
    /// <returns>Anonymous connection ID for a route to this device.</returns>
    [NotNull]
    private ConnectionID GetTransmitConnectionID([NotNull] IEnvironment environment)
    {
      var terminalLookup = environment.Services.Get<ILooksUpLocalHostTdmTerminals>();
      var txTerminal = terminalLookup.GetTxTerminal(TdmProtocol, IncreaseProcess);
      // The device side uses terminal 0 on its host for the transmit route, and the receive route
      // below uses terminal 1. Deregistration relies on these numbers matching what was
      // registered.
      var terminal = new Terminal(DeviceAddress.HostID, 0);
      return new ConnectionID(txTerminal, terminal, SignalFlows.ClientToServer);
    }

    /// <summary>
    /// Generates an anonymous connection ID for a reverse route from this device.
    /// </summary>
    /// <param name="environment">The environment.</param>
    /// <returns>Anonymous connection ID for a reverse route from this device.</returns>
    [NotNull]
    private ConnectionID GetReceiveConnectionID([NotNull] IEnvironment environment)
    {
      var terminal = new Terminal(DeviceAddress.HostID, 1);
      var terminalLookup = environment.Services.Get<ILooksUpLocalHostTdmTerminals>();
      var rxTerminal = terminalLookup.GetRxTerminal(TdmProtocol, IncreaseProcess);
      // Both IDs use the client-to-server flow. Here the device terminal is the source and the
      // local receive terminal is the destination.
      return new ConnectionID(terminal, rxTerminal, SignalFlows.ClientToServer);
    }

    /// <summary>
    /// Creates a new connection to this device.
    /// </summary>
    /// <param name="environment">The environment.</param>
    /// <returns>New connection to this device.</returns>
    [UsedImplicitly]
    [CanBeNull]
    private Connection BuildTransmitConnection([NotNull] IEnvironment environment)
    {
      if (!HostCanTransmitToDevice)
      {
        return null;
      }
      var connectionID = GetTransmitConnectionID(environment);
      // Routes are built with no redundancy rank.
      return TdmProtocol.BuildConnection(connectionID, RedundancyRank.None);
    }

    /// <summary>
    /// Creates a new connection to the controlling host.
    /// </summary>
    /// <param name="environment">The environment.</param>
    /// <returns>New connection to the controlling host.</returns>
    [UsedImplicitly]
    [CanBeNull]
    private Connection BuildReceiveConnection([NotNull] IEnvironment environment)
    {
      if (!HostCanReceiveFromDevice)
      {
        return null;
      }
      var connectionID = GetReceiveConnectionID(environment);
      return TdmProtocol.BuildConnection(connectionID, RedundancyRank.None);
    }

    #endregion
  }
}

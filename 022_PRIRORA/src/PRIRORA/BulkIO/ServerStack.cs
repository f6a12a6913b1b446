/*
 * Manages two primary TDM connections for a device driver. The transmit path runs from the host's
 * Tx terminal to the device, and the receive path runs from the device back to the host's Rx
 * terminal. Connection IDs depend on the driver's TDM protocol and host id, and both throw
 * InvalidOperationException when unavailable. Building a connection returns null when its
 * direction is not allowed, and registration goes through the environment's NetManager.
 * AttachDialog first removes connections for disallowed directions, then registers the allowed
 * ones.
 */
using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.UtilsLib;

namespace PRIRORA.BulkIO
{
  class ServerStack : DeviceDriverPropertyManager
  {
    public ServerStack(DeviceDriverBase deviceDriver) : base(deviceDriver)
    { }

    TdmCommunicationsProtocol TdmProtocol
    {
      get
      {
        var device = DeviceDriver;
        if (device == null)
        {
          throw new InvalidOperationException("Device driver is null");
        }
        var communicationsProtocol = device.CommunicationsProtocol as TdmCommunicationsProtocol;
        if (communicationsProtocol == null)
        {
          throw new InvalidOperationException(
            String.Format("Can not build connections for \"{0}\" because communications protocol is not set.", device));
        }
        return communicationsProtocol;
      }
    }

    public int HostId
    {
      get
      {
        if (DeviceDriver == null)
        {
          throw new InvalidOperationException("Device driver is null");
        }
        var host = DeviceDriver.Host;
        if (host == null)
        {
          throw new InvalidOperationException(
            String.Format("Can not build connections for \"{0}\" because it has no host.", DeviceDriver));
        }
        return host.Id;
      }
    }

    public void AttachDialog(IEnvironment env)
    {
      var connectionsManager = env.Services.Get<NetManager>().Connections;
      // Deregistration still builds the connection ID, so it can throw if the driver has no TDM
      // protocol or no host.
      if (!HostCanTransmitToDevice)
      {
        connectionsManager.Deregister(new[] { TxConnectionId(env) });
      }
      if (!HostCanReceiveFromDevice)
      {
        connectionsManager.Deregister(new[] { RxConnectionId(env) });
      }
      // The registration result is discarded here.
      DeployCommand(env);
    }

    public bool DeployCommand(IEnvironment environment)
    {
      Connection[] requestedConnections = new[] { BuildTxConnection(environment), BuildRxConnection(environment) }
        .WhereNotNull()
        .ToArray();
      // With both directions disabled, nothing is registered and the call reports success.
      if (requestedConnections.Length == 0)
      {
        return true;
      }
      var failures = environment.Services.Get<NetManager>().Connections.Register(requestedConnections);
      return !failures.Any();
    }

    ConnectionID TxConnectionId(IEnvironment env)
    {
      // The host id is passed as the port argument of the terminal lookup, and device terminal 0
      // is the destination of this path.
      var hostTerminal = env.Services.Get<ILooksUpLocalHostTdmTerminals>().GetTxTerminal(TdmProtocol, HostId);
      var deviceTerminal = new Terminal(DeviceAddress.HostID, 0);
      return new ConnectionID(hostTerminal, deviceTerminal, SignalFlows.Tx);
    }

    ConnectionID RxConnectionId(IEnvironment env)
    {
      // Device terminal 1 is the source here, and the host Rx terminal is the destination.
      var deviceTerminal = new Terminal(DeviceAddress.HostID, 1);
      var hostTerminal = env.Services.Get<ILooksUpLocalHostTdmTerminals>().GetRxTerminal(TdmProtocol, HostId);
      return new ConnectionID(deviceTerminal, hostTerminal, SignalFlows.Tx);
    }

    Connection BuildTxConnection(IEnvironment env)
    {
      if (!HostCanTransmitToDevice)
      {
        return null;
      }
      var connID = TxConnectionId(env);
      return TdmProtocol.BuildConnection(connID, RedundancyRank.Primary);
    }

    Connection BuildRxConnection(IEnvironment env)
    {
      if (!HostCanReceiveFromDevice)
      {
        return null;
      }
      var connID = RxConnectionId(env);
      return TdmProtocol.BuildConnection(connID, RedundancyRank.Primary);
    }
  }
}

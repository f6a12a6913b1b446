/*
 * Manages the simulator connections between a device driver's host and the device, one connection
 * per direction. A direction exists only while the matching HostCanTransmitToDevice or
 * HostCanReceiveFromDevice flag is set. Each ConnectionID pairs a host terminal, found through
 * ILooksUpLocalHostTdmTerminals by protocol and host id, with a device terminal: index 0 for host
 * to device and index 1 for device to host. The driver's TdmCommunicationsProtocol builds the
 * connections, which are then registered with the NetManager service.
 */
namespace BulkIO;

using System;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib;

internal class HostConnectionsPropertyManager(DeviceDriverBase driver) : DeviceDriverPropertyManager(driver)
{
  /// <summary>
  /// Gets communications protocol for host connections.
  /// </summary>
  private TdmCommunicationsProtocol CommunicationsProtocol
  {
    get
    {
      var deviceDriver = DeviceDriver;
      if (deviceDriver is null)
      {
        throw new InvalidOperationException("Device driver is null");
      }

      // A driver whose protocol is missing, or is not a TdmCommunicationsProtocol, throws here, so
      // every ID and connection built below needs one.
      return deviceDriver.CommunicationsProtocol as TdmCommunicationsProtocol ?? throw new InvalidOperationException($"Can not build connections for \"{deviceDriver}\" because communications protocol is not set.");
    }
  }

  public int HostId
  {
    get
    {
      if (DeviceDriver is null)
      {
        throw new InvalidOperationException("Device driver is null");
      }

      var deviceDriverHost = DeviceDriver.Host;
      if (deviceDriverHost is null)
      {
        throw new InvalidOperationException($"Can not build connections for \"{DeviceDriver}\" because it has no host.");
      }

      return deviceDriverHost.Id;
    }
  }

  /// <summary>
  /// Rebuilds connections to/from device.
  /// </summary>
  /// <param name="environment">Environment of simulator.</param>
  public void RebuildConnections(IEnvironment environment)
  {
    var connections = environment.Services.Get<NetManager>().Connections;
    // A disabled direction has its connection removed by ID, and BuildConnections then registers
    // whichever directions are enabled.
    if (!HostCanTransmitToDevice)
    {
      var hostToDeviceConnectionId = HostToDeviceConnectionId(environment);
      connections.Deregister(new[] { hostToDeviceConnectionId });
    }

    if (!HostCanReceiveFromDevice)
    {
      var deviceToHostConnectionId = DeviceToHostConnectionId(environment);
      connections.Deregister(new[] { deviceToHostConnectionId });
    }

    BuildConnections(environment);
  }

  public bool BuildConnections(IEnvironment environment)
  {
    // Disabled directions give null and are dropped. With neither flag set nothing is registered
    // and the result is true.
    var connections = new[] { BuildHostToDeviceConnection(environment), BuildDeviceToHostConnection(environment) }.WhereNotNull().ToArray();
    if (connections.Length == 0)
    {
      return true;
    }

    // Success means Register returned no elements; any element it yields makes the result false.
    return !environment.Services.Get<NetManager>().Connections.Register(connections).Any();
  }

  private ConnectionID HostToDeviceConnectionId(IEnvironment environment)
  {
    var hostTerminal = environment.Services.Get<ILooksUpLocalHostTdmTerminals>().GetTxTerminal(CommunicationsProtocol, HostId);
    // Device terminal 0 receives from the host, and the device-to-host ID below uses terminal 1.
    // Both IDs carry SignalFlows.Transmit and put the sender as the first terminal.
    var deviceTerminal = new Terminal(DeviceAddress.HostID, 0);
    return new ConnectionID(hostTerminal, deviceTerminal, SignalFlows.Transmit);
  }

  private ConnectionID DeviceToHostConnectionId(IEnvironment environment)
  {
    var deviceTerminal = new Terminal(DeviceAddress.HostID, 1);
    var hostTerminal = environment.Services.Get<ILooksUpLocalHostTdmTerminals>().GetRxTerminal(CommunicationsProtocol, HostId);
    return new ConnectionID(deviceTerminal, hostTerminal, SignalFlows.Transmit);
  }

  private Connection? BuildHostToDeviceConnection(IEnvironment environment)
  {
    if (!HostCanTransmitToDevice)
    {
      return null;
    }

    var connectionId = HostToDeviceConnectionId(environment);
    return CommunicationsProtocol.BuildConnection(connectionId, RedundancyRank.Primary);
  }

  private Connection? BuildDeviceToHostConnection(IEnvironment environment)
  {
    if (!HostCanReceiveFromDevice)
    {
      return null;
    }

    var connectionId = DeviceToHostConnectionId(environment);
    return CommunicationsProtocol.BuildConnection(connectionId, RedundancyRank.Primary);
  }
}

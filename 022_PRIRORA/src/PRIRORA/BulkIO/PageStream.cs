/*
 * Keeps the TDM connections between a device driver's host and the device in line with the
 * directions the host may use. FormatLine builds a transmit and a receive connection, skipping any
 * direction the base class disallows, and registers them with the network manager's connection
 * manager. LoadCondition first deregisters the connection for each disallowed direction and then
 * calls FormatLine. Each connection id pairs the local host terminal, found by protocol and host
 * id, with device terminal 0 for transmit or 1 for receive.
 */
using System;
using System.Linq;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.IODevice;

namespace PRIRORA.BulkIO
{
	internal class PageStream : DeviceDriverPropertyManager
	{
		public				PageStream(DeviceDriverBase deviceDriver)
		 : base(deviceDriver)
		{
		}
		private TdmCommunicationsProtocol TdmProtocol
		{
			get
			{
				DeviceDriverBase m = base.DeviceDriver;
				if (m == null)
					throw new InvalidOperationException("Device driver is null");
				// Only a TDM protocol supplies host terminals and builds these connections, so any
				// other protocol, or none, throws.
				TdmCommunicationsProtocol n = m.CommunicationsProtocol as TdmCommunicationsProtocol;
				if (n == null)
					throw new InvalidOperationException(string.Format("Can not build connections for \"{0}\" because communications protocol is not set.", m));
				return n;
			}
		}
		public int			ReplaceControl
		{
			get
			{
				if (base.DeviceDriver == null)
					throw new InvalidOperationException("Device driver is null");
				IHostsDevices m = base.DeviceDriver.Host;
				if (m == null)
					throw new InvalidOperationException(string.Format("Can not build connections for \"{0}\" because it has no host.", base.DeviceDriver));
				return m.Id;
			}
		}
		public void			LoadCondition(IEnvironment environment)
		{
			ConnectionsManager m = environment.Services.Get<NetManager>().Connections;
			if (!base.HostCanTransmitToDevice)
			{
				// The id is rebuilt from the protocol and the host, so deregistering still needs
				// both and throws without them.
				ConnectionID n = this.GetTransmitConnectionId(environment);
				m.Deregister(new ConnectionID[] { n });
			}
			if (!base.HostCanReceiveFromDevice)
			{
				ConnectionID o = this.GetReceiveConnectionId(environment);
				m.Deregister(new ConnectionID[] { o });
			}
			this.FormatLine(environment);
		}
		public bool			FormatLine(IEnvironment environment)
		{
			Connection[] m = new Connection[] { this.BuildTransmitConnection(environment), this.BuildReceiveConnection(environment) }.WhereNotNull().ToArray();
			// With both directions disallowed nothing is registered, and the result is true.
			if (m.Length == 0)
			{
				return true;
			}
			// True only when Register returns an empty sequence.
			return !environment.Services.Get<NetManager>().Connections.Register(m).Any();
		}
		private ConnectionID	GetTransmitConnectionId(IEnvironment environment)
		{
			Terminal m = environment.Services.Get<ILooksUpLocalHostTdmTerminals>().GetTxTerminal(this.TdmProtocol, this.ReplaceControl);
			Terminal n = new Terminal(base.DeviceAddress.HostID, 0);
			return new ConnectionID(m, n, SignalFlows.Transmit);
		}
		private ConnectionID	GetReceiveConnectionId(IEnvironment environment)
		{
			// The terminal order is reversed from the transmit id: the device's terminal 1 comes
			// first and the local receive terminal second.
			Terminal m = new Terminal(base.DeviceAddress.HostID, 1);
			Terminal n = environment.Services.Get<ILooksUpLocalHostTdmTerminals>().GetRxTerminal(this.TdmProtocol, this.ReplaceControl);
			return new ConnectionID(m, n, SignalFlows.Transmit);
		}
		private Connection		BuildTransmitConnection(IEnvironment environment)
		{
			if (!base.HostCanTransmitToDevice)
			{
				return null;
			}
			ConnectionID m = this.GetTransmitConnectionId(environment);
			return this.TdmProtocol.BuildConnection(m, NetworkTypes.Redundancy.RedundancyRank.Default);
		}
		private Connection		BuildReceiveConnection(IEnvironment environment)
		{
			if (!base.HostCanReceiveFromDevice)
			{
				return null;
			}
			ConnectionID m = this.GetReceiveConnectionId(environment);
			return this.TdmProtocol.BuildConnection(m, NetworkTypes.Redundancy.RedundancyRank.Default);
		}
	}
}

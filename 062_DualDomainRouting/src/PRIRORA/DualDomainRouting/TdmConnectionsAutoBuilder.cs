/*
 * Keeps TDM connections in step with the devices a configured-device detector reports. On
 * detection, or on the first configuration change of a device not yet built, it registers
 * connections for the device's TDM port. It also links every terminal of those connections to the
 * TDM audio streamer. _deviceCreationHistory stops a device from being built twice. When a device
 * is removed, its connections are deregistered and the device is forgotten, so detecting it again
 * rebuilds it. Subclasses supply the trace source and the mapping from a host to its remote TDM
 * terminal.
 */
namespace PRIRORA.DualDomainRouting
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using BulkIO;
    using DspIO;
    using SolraLor;
    using SolraLor.Connections;
    using SolraLor.Domains;
    using PRIRORA.RoutingEngine.Streaming;
    using Severity;
    using TempestDante.IODevice;
    using UtilsLib;

    public abstract class TdmConnectionsAutoBuilder
    {
        /// <summary>
        /// This field import and the one below are filled by composition after the constructor
        /// runs.
        /// </summary>
        [Import]
        private SignalTypeStreamerRegistry _streamerRegistry;

        [Import]
        private DspAudioSignalStreamer _tdmAudioStreamer;

        private readonly LocalHostTdmConnectionFactory _localHostTdmConnectionFactory;
        /// <summary>
        /// Holds the devices that currently have connections built; devices are compared by the
        /// driver's equality.
        /// </summary>
        private readonly HashSet<DanteDeviceDriver> _deviceCreationHistory = new HashSet<DanteDeviceDriver>();

        protected TdmConnectionsAutoBuilder(ConfiguredDeviceDetector configuredDeviceDetector, LocalHostTdmConnectionFactory localHostTdmConnectionFactory)
        {
            _localHostTdmConnectionFactory = localHostTdmConnectionFactory;
            // These subscriptions are never removed, so they last as long as the detector.
            configuredDeviceDetector.DetectedConfiguredDevice += (sender, args) => HandleConfiguredDeviceDetection(args.DeviceConfiguration, args.DanteDevice);
            configuredDeviceDetector.DeviceConfigurationChanged += HandleConfiguredDeviceConfigurationChange;
            configuredDeviceDetector.PreConfiguredDeviceRemoved += (sender, args) => HandlePreConfiguredDeviceRemoved(args.DanteDevice);
        }

        private ConnectionID[] GetConnectionsOfHost(Host host)
        {
            // A connection belongs to the host when either end equals the host's remote TDM
            // terminal.
            var remoteTdmTerminal = GetRemoteTdmTerminal(host.Address.HostID);
            var connections = CoreComponentsImporter.ConnectionsManager.AllConnections.Where(
                                c => c.TerminalA.Equals(remoteTdmTerminal) || 
                                     c.TerminalB.Equals(remoteTdmTerminal))
                                .Select(c => c.NetID)
                                .ToArray();
            return connections;
        }

        protected abstract SeverityTraceSource Trace { get; }
        protected abstract Terminal GetRemoteTdmTerminal(HostID remoteDeviceHostId);

        private void HandleConfiguredDeviceDetection(ISpecifiesDualDomainDevice device, DanteDeviceDriver danteDevice)
        {
            AllocateDevice(device, danteDevice);
        }

        private void HandleConfiguredDeviceConfigurationChange(object sender, ConfiguredDualDomainDeviceEventArgs args)
        {
            var device = args.DanteDevice;
            // A change to a device that is already built is ignored, and its connections are not
            // rebuilt.
            var deviceIsJustCreated = _deviceCreationHistory.Contains(device) == false;
            if (deviceIsJustCreated)
            {
                AllocateDevice(args.DeviceConfiguration, device);
            }
        }

        private void HandlePreConfiguredDeviceRemoved(DanteDeviceDriver device)
        {
            // Connections are deregistered before the device is forgotten, so a later detection
            // starts from no connections.
            RemoveConnectionsOfHost(device.NetHost);
            _deviceCreationHistory.Remove(device);
        }

        private void AllocateDevice(ISpecifiesDualDomainDevice device, DanteDeviceDriver danteDevice)
        {
            if (_deviceCreationHistory.Contains(danteDevice))
            {
                return;
            }

            // TdmPortNumber is 1-based; for example, port 1 gives core terminal index 0.
            var coreTerminalIndex = device.TdmPortNumber - 1;
            BuildConnectionsForHost(danteDevice.NetHost, coreTerminalIndex);
            // The device is recorded only after building succeeds. If building throws, a later
            // detection or configuration change tries again.
            _deviceCreationHistory.Add(danteDevice);
        }

        private void BuildConnectionsForHost(Host host, int pciId)
        {
            var hostId = host.Address.HostID;
            var terminal = GetRemoteTdmTerminal(hostId);
            var connections = _localHostTdmConnectionFactory.BuildConnections((short) pciId, terminal);
            CoreComponentsImporter.ConnectionsManager.Register(connections);

            // Collects every terminal of the new connections, each one once, so each is linked to
            // the streamer only once.
            var remoteTerminals = connections.
                SelectMany(c => c.GetTerminals()).
                Distinct().
                ToArray();

            try
            {
                remoteTerminals.ForEach(AssociateTdmStreamerWithTerminal);
            }
            catch (ArgumentException ex)
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, ex.Message);
                throw;
            }
        }

        private void RemoveConnectionsOfHost(Host host)
        {
            var connections = GetConnectionsOfHost(host);
            // When no connections match, there is nothing to deregister and the manager is not
            // called.
            if (connections.Length == 0)
            {
                return;
            }

            CoreComponentsImporter.ConnectionsManager.Deregister(connections);
        }

        private void AssociateTdmStreamerWithTerminal(Terminal connectionTerminal)
        {
            _streamerRegistry.AssociateStreamerWithTerminal(connectionTerminal, _tdmAudioStreamer);
        }
    }
}

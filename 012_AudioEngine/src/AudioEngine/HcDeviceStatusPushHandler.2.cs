/*
 * Tracks, per redundancy rank and SolPort port, which kind of HC device a DSP reports on each
 * port, with its sample rate and MAC address. The constructor builds one HcPortStatus per rank and
 * port, then registers OnModuleType for ModuleType messages. Each message must start with a port
 * count equal to the expected count. That count is followed, per port and in port order, by a
 * device code, a raw sample rate and a MAC address. A port whose stored status changes raises
 * PortStatusChanged with its rank and port, and GetPortStatus exposes the current status.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using PRIRORA.AudioEngineLib;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

using HCDeviceState = PRIRORA.AudioEngineLib.IHcDeviceList.HcDeviceState;

namespace AudioEngine
{
    class HcDeviceStatusPushHandler
    {
        static readonly SeverityTraceSource log = new SeverityTraceSource("HcDeviceStatusPushHandler", SourceLevels.Verbose);

        /// <summary>
        /// Keyed by rank and port and filled only in InitialisePortStatuses, so any other key makes
        /// GetPortStatus return null and OnModuleType log an error.
        /// </summary>
        private readonly Dictionary<StoreResolver.SymbolCollection, HcPortStatus> portStatuses;
        private readonly int portCount;
        private readonly int[] ports;

        public HcDeviceStatusPushHandler(DspConnections connections)
        {
            // ports must be set before InitialisePortStatuses runs, because it iterates ports, and
            // portCount is what OnModuleType checks each message against.
            ports = AssignerRegularityHelper.AllRegulars(AssignerRegularity.SolPort).ToArray();
            portCount = AssignerRegularityHelper.NumRegulars(AssignerRegularity.SolPort);
            portStatuses = new Dictionary<StoreResolver.SymbolCollection, HcPortStatus>();
            InitialisePortStatuses();
            // Registration comes after the dictionary is filled, so OnModuleType finds every
            // expected key already present.
            connections.UpdateReference((ushort)DanteOpcode.ModuleType, new PRIRORA.AudioEngineLib.Connection.ToolbarInfo(OnModuleType));
        }

        public HcPortStatus GetPortStatus(RedundancyRank rank, int port)
        {
            StoreResolver.SymbolCollection key = new StoreResolver.SymbolCollection(rank, port);

            if (portStatuses.TryGetValue(key, out var portStatus))
            {
                return portStatus;
            }

            return null;
        }

        private void OnModuleType(DeviceConverter message)
        {
            var rank = message.UpdateReference.DspRedundancyRank;

            // The first value read is the port count; on a mismatch nothing further is read and no
            // status changes.
            if (message.UpdateActivity() != portCount)
            {
                log.TraceEvent(TraceEventType.Error, 0, "Mismatch between number of Blacklight ports reported by the OCP and the number of ports expected.");
                return;
            }

            // Fields are read positionally, so the message's port order must match ports. A port
            // absent from the dictionary still has its fields consumed, which keeps later ports
            // aligned.
            foreach (int port in ports)
            {
                var deviceCode = message.UpdateActivity();
                HcDeviceType deviceType = ToHcDeviceType(deviceCode);

                var rawSampleRate = message.UpdateActivity();
                var macAddress = message.PublishSelection();
                
                log.TraceEvent(TraceEventType.Information, 0, string.Format("Received MAC Address: {0} for port {1}", macAddress.ReplaceBuilder(), port));

                log.TraceEvent(TraceEventType.Verbose, 0, string.Format("Received HC device type message code {0} from {1} which translates to HcDeviceType {2} for card {3}", deviceCode, rank, deviceType, port));

                var key = new StoreResolver.SymbolCollection(rank, port);

                if (portStatuses.TryGetValue(key, out var portStatus))
                {

                    // Update returns true if the device type, sample rate or MAC changed, so a
                    // message repeating the current state raises no event.
                    if (portStatus.Update(deviceType, ToSampleRate((int)rawSampleRate, port), macAddress))
                    {
                        OnPortStatusChanged(rank, port);
                    }
                }
                else
                {
                    log.TraceEvent(TraceEventType.Error, 0, string.Format("Received HC device status message code {0} from unsupported rank/port ({1}, port {2})", deviceCode, rank, port));
                }
            }
        }

        private void InitialisePortStatuses()
        {
            PriroraAssert.Assert(portStatuses.Count == 0);

            // Backup entries exist only when redundant DSPs are supported; otherwise Backup
            // messages fall into the unsupported rank/port branch.
            foreach (RedundancyRank rank in Options.Options.SupportsRedundantDsp ? new[] { RedundancyRank.Parent, RedundancyRank.Backup } : new[] { RedundancyRank.Parent })
            {
                foreach (int port in ports)
                {
                    StoreResolver.SymbolCollection key = new StoreResolver.SymbolCollection(rank, port);
                    portStatuses[key] = new HcPortStatus(HcDeviceType.None, new PortSampleRateStatus());
                }
            }
        }

        /// <summary>
        /// Green, red and combined bridge codes map to None unless bridge devices are supported,
        /// and unknown codes also map to None.
        /// </summary>
        private HcDeviceType ToHcDeviceType(uint deviceCode)
        {
            switch (deviceCode)
            {
                case (uint)HCDeviceState.NotConnected:
                    return HcDeviceType.None;
                case (uint)HCDeviceState.Bluebox:
                    return HcDeviceType.BluBox;
                case (uint)HCDeviceState.Orangebox:
                    return HcDeviceType.OrangeBox;
                case (uint)HCDeviceState.GreenBox:
                    return Options.Options.SupportsBridgeDevices ? HcDeviceType.GreenBox : HcDeviceType.None;
                case (uint)HCDeviceState.RedBox:
                    return Options.Options.SupportsBridgeDevices ? HcDeviceType.RedBox : HcDeviceType.None;
                case (uint)HCDeviceState.BothGreenAndRedBoxes:
                    return Options.Options.SupportsBridgeDevices ? HcDeviceType.GreenAndRedBox : HcDeviceType.None;
                default:
                    return HcDeviceType.None;
            }
        }

        /// <summary>
        /// An unrecognised raw value is logged and stored as SampleRate.Undefined, while the port's
        /// device type and MAC are still updated.
        /// </summary>
        private static SampleRate ToSampleRate(int rawSampleRate, int port)
        {
            if (ActionSettings.ReplaceBuilder((ActivitySerializer)rawSampleRate, out var sampleRate))
            {
                log.TraceEvent(TraceEventType.Information, 0, "Received sample rate {0} for HC device on port {1}.", sampleRate, port);
                return sampleRate;
            }

            log.TraceEvent(TraceEventType.Error, 0, "Received unsupported raw HC device sample rate {0}.", rawSampleRate);
            return SampleRate.Undefined;
        }

        public event EventHandler<StoreResolver.ImageDictionary> PortStatusChanged;
        /// <summary>
        /// Handlers run synchronously inside OnModuleType, once per changed port, before the
        /// remaining ports in the message are read.
        /// </summary>
        private void OnPortStatusChanged(RedundancyRank rank, int port)
        {
            PortStatusChanged?.Invoke(this, new StoreResolver.ImageDictionary(rank, port));
        }
    }
}

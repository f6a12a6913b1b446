/*
 * Tracks the HC device status of every Blacklight port for each DSP redundancy rank and raises
 * DeviceStatusChanged when a report changes one. The constructor pre-fills an entry for each rank
 * and regular port, then registers OnHcDeviceStatusMessage for group 88. Each message carries a
 * port count, followed by a type code, a raw sample rate and a MAC address for each port. The
 * handler decodes these, updates the pre-filled entries in place, and raises the event only for
 * entries whose Update reports a change. A rank or port without a pre-filled entry is logged and
 * skipped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    internal class HcDeviceStatusPushHandler
    {
        private readonly Dictionary<BlacklightStatusPushHandlerBase.RankAndPort, HcDeviceStatus> deviceStatuses;

        private readonly int numPorts;

        /// <summary>
        /// Regular Blacklight port numbers, in the order the per-port blocks of a message are read.
        /// </summary>
        private readonly int[] ports;

        private static readonly SeverityTraceSource Log = new SeverityTraceSource(
            "HcDeviceStatusPushHandler", SourceLevels.Verbose);

        private readonly HashSet<HcDeviceType> supportedHcDeviceTypes;

        public HcDeviceStatusPushHandler(DspConnections dspConnections, HashSet<HcDeviceType> supportedHcDeviceTypes)
        {
            ports = AssignerRegularityHelper.AllRegulars(AssignerRegularity.BlacklightDevicePortIndex).ToArray();
            numPorts = AssignerRegularityHelper.NumRegulars(AssignerRegularity.BlacklightDevicePortIndex);
            deviceStatuses = new Dictionary<BlacklightStatusPushHandlerBase.RankAndPort, HcDeviceStatus>();
            this.supportedHcDeviceTypes = supportedHcDeviceTypes;
            // Entries must exist before the message callback is registered, because messages only
            // update existing entries and never add new ones.
            InitialiseDeviceStatuses();
            dspConnections.CheckGroup(88, OnHcDeviceStatusMessage);
        }

        /// <summary>
        /// Returns null for a rank or port that was never pre-filled.
        /// </summary>
        public HcDeviceStatus GetDeviceStatus(RedundancyRank rank, int port)
        {
            BlacklightStatusPushHandlerBase.RankAndPort rankAndPort = new BlacklightStatusPushHandlerBase.RankAndPort(rank, port);
            if (deviceStatuses.TryGetValue(rankAndPort, out HcDeviceStatus value))
            {
                return value;
            }
            return null;
        }

        private void OnHcDeviceStatusMessage(TemplateSet message)
        {
            RedundancyRank rank = message.OpenAction.DspRedundancyRank;
            // The first value must equal the expected port count; otherwise the whole message is
            // dropped and no entry changes.
            if (message.TestToolbox() != numPorts)
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    "Mismatch between number of Blacklight ports reported by the OCP and the number of ports expected.");
                return;
            }
            int[] c = ports;
            foreach (int num in c)
            {
                uint num2 = message.TestToolbox();
                HcDeviceType hcDeviceType = ToHcDeviceType(num2);
                // A supported type or None passes through; any other decoded type is logged and
                // treated as None, so with the Blp and Blx set, Sl48 becomes None.
                if (hcDeviceType != HcDeviceType.None && !supportedHcDeviceTypes.Contains(hcDeviceType))
                {
                    Log.TraceEvent(TraceEventType.Warning, 0,
                        $"Detected connection of unsupported HcDeviceType {hcDeviceType}, preventing connection.");
                    hcDeviceType = HcDeviceType.None;
                }
                // The sample rate and MAC address are read even for a rejected type, which keeps
                // the fields of later ports aligned.
                uint rawSampleRate = message.TestToolbox();
                System.Net.NetworkInformation.PhysicalAddress physicalAddress = message.ShowNetwork();
                Log.TraceEvent(TraceEventType.Information, 0,
                    $"Received MAC Address: {physicalAddress.ReplacePage()} for port {num}");
                Log.TraceEvent(TraceEventType.Verbose, 0,
                    $"Received HC device type message code {num2} from {rank} which translates to HcDeviceType {hcDeviceType} for card {num}");
                BlacklightStatusPushHandlerBase.RankAndPort rankAndPort = new BlacklightStatusPushHandlerBase.RankAndPort(rank, num);
                if (deviceStatuses.TryGetValue(rankAndPort, out HcDeviceStatus value))
                {
                    // ToSampleRate turns an unknown raw rate into default(SampleRate) before the
                    // comparison.
                    if (value.Update(hcDeviceType, ToSampleRate((int)rawSampleRate, num),
                            physicalAddress))
                    {
                        OnDeviceStatusChanged(rank, num);
                    }
                }
                else
                {
                    Log.TraceEvent(TraceEventType.Error, 0,
                        $"Received HC device status message code {num2} from unsupported rank/port ({rank}, port {num})");
                }
            }
        }

        private void InitialiseDeviceStatuses()
        {
            PriroraAssert.Assert(deviceStatuses.Count == 0);
            RedundancyRank[] array = new RedundancyRank[1] {
                RedundancyRank.Primary
            };
            // With redundant DSP support, entries exist for both Primary and Secondary; otherwise
            // only for Primary, so Secondary reports are logged as unsupported.
            RedundancyRank[] array2 = (Options.Options.SupportsRedundantDsp
                ? new RedundancyRank[2] {
                        RedundancyRank.Primary,
                        RedundancyRank.Secondary
                    }
                : array);
            foreach (RedundancyRank rank in array2)
            {
                int[] c = ports;
                foreach (int port in c)
                {
                    BlacklightStatusPushHandlerBase.RankAndPort key = new BlacklightStatusPushHandlerBase.RankAndPort(rank, port);
                    deviceStatuses[key] = new HcDeviceStatus(HcDeviceType.None, new HcSampleRateStatus());
                }
            }
        }

        /// <summary>
        /// Codes 0, 1, 2, 4, 8 and 15 map to types; any other code, such as 3, falls through to
        /// None.
        /// </summary>
        private HcDeviceType ToHcDeviceType(uint code)
        {
            switch (code)
            {
                case 0U:
                    return HcDeviceType.None;
                case 1U:
                    return HcDeviceType.Blx;
                case 2U:
                    return HcDeviceType.Blp;
                case 4U:
                    return HcDeviceType.Nil;
                case 8U:
                    return HcDeviceType.Sl48;
                case 15U:
                    return HcDeviceType.Dpio;
                default:
                    return HcDeviceType.None;
            }
        }

        /// <summary>
        /// The raw value is cast to FormEventArgs and looked up with TryGetSampleRate.
        /// </summary>
        private static SampleRate ToSampleRate(int rawSampleRate, int port)
        {
            if (!((FormEventArgs)rawSampleRate).TryGetSampleRate(out SampleRate result))
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Received unsupported raw HC device sample rate {0}.", rawSampleRate);
                return default(SampleRate);
            }
            Log.TraceEvent(TraceEventType.Information, 0, "Received sample rate {0} for HC device on port {1}.", result, port);
            return result;
        }

        public event EventHandler<BlacklightStatusPushHandlerBase.HcDeviceStatusChangedEventArgs> DeviceStatusChanged;

        /// <summary>
        /// Subscribers run synchronously inside the message handling, once for each changed rank
        /// and port.
        /// </summary>
        private void OnDeviceStatusChanged(RedundancyRank rank, int port)
        {
            DeviceStatusChanged?.Invoke(this, new BlacklightStatusPushHandlerBase.HcDeviceStatusChangedEventArgs(rank, port));
        }
    }
}

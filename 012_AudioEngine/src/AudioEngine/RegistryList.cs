/*
 * Keeps an HC device status for each (redundancy rank, port) pair and updates it from DSP messages
 * that the constructor hands to OnHcDeviceStatusReceived under code 88. The table is seeded once
 * with a None status for each port of the Main rank, plus Backup when redundant DSPs are
 * supported, so later messages only update existing entries. Each message holds a port count and
 * then, for each port, a type code, a raw sample rate and a MAC address. colorEnabled fires only
 * when CleanAspect returns true for an entry, and QuoteActivity gives callers the stored entry or
 * null.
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
using EventHandler = System.EventHandler;

namespace AudioEngine
{
    internal class RegistryList
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource(
            "HcDeviceStatusPushHandler", SourceLevels.Verbose);
        private readonly Dictionary<BlacklightHardwareStatusPushHandler.NetworkFactory, NetworkEventArgs> m_statuses;
        private readonly int m_numPorts;
        private readonly int[] m_ports;
        private readonly HashSet<HcDeviceType> m_supportedDeviceTypes;

        public RegistryList(DspConnections connections, HashSet<HcDeviceType> supportedDeviceTypes)
        {
            m_ports = AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerBlacklightCard).ToArray();
            m_numPorts = AssignerRegularityHelper.NumRegulars(AssignerRegularity.PerBlacklightCard);
            m_statuses = new Dictionary<BlacklightHardwareStatusPushHandler.NetworkFactory, NetworkEventArgs>();
            m_supportedDeviceTypes = supportedDeviceTypes;
            InitialiseStatuses();
            connections.ShowBitmap(88, OnHcDeviceStatusReceived);
        }

        public NetworkEventArgs QuoteActivity(RedundancyRank rank, int port)
        {
            BlacklightHardwareStatusPushHandler.NetworkFactory key = new BlacklightHardwareStatusPushHandler.NetworkFactory(rank, port);

            // Returns null for a pair that was never seeded, e.g. the Backup rank when redundant
            // DSPs are not supported.
            return m_statuses.TryGetValue(key, out NetworkEventArgs value) ? value : null;
        }

        private void OnHcDeviceStatusReceived(ConnectionConverter message)
        {
            var dspRank = message.CloseBookmark.DspRedundancyRank;
            var numReceived = message.SaveStub();

            // A count that differs from the configured port count drops the whole message before
            // any per-port field is read, so no entry is touched.
            if (numReceived != m_numPorts)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, $"Mismatch between number of Blacklight" +
                                                       " ports reported by the OCP and the number of ports" +
                                                       " expected.");
                return;
            }

            foreach (var port in m_ports)
            {
                // Fields are read in the fixed order type, sample rate, MAC for each port, so
                // reading must follow the sender's layout exactly.
                var type = message.SaveStub();
                HcDeviceType deviceType = ToHcDeviceType(type);
                // None is always accepted. A known type missing from the supported set, e.g. code
                // 15 mapping to XLightBridge when that type is not supported, is stored as None.
                if (deviceType != HcDeviceType.None && !m_supportedDeviceTypes.Contains(deviceType))
                {
                    s_trace.TraceEvent(TraceEventType.Warning, 0, $"Detected connection of unsupported HcDeviceType {deviceType}, " +
                                                       $"preventing connection.");
                    deviceType = HcDeviceType.None;
                }
                // The rate and MAC are still read for an unsupported type, so the next port's
                // fields stay aligned.
                var rawSampleRate = message.SaveStub();

                System.Net.NetworkInformation.PhysicalAddress macAddress = PhysicalAddressExtensions.ToPhysicalAddress(message);

                s_trace.TraceEvent(TraceEventType.Information, 0,
                    "Received MAC Address: " + macAddress.ToNetStr() + " for port " + port);

                s_trace.TraceEvent(TraceEventType.Verbose, 0,
                    $"Received HC device type message code {type} from {dspRank}" +
                    $" which translates to HcDeviceType {deviceType} for card {port}");

                // The rank comes from the message source, so a Backup message on a Main-only
                // system falls into the error branch below.
                var key = new BlacklightHardwareStatusPushHandler.NetworkFactory(dspRank, port);
                if (m_statuses.TryGetValue(key, out NetworkEventArgs value))
                {
                    if (value.CleanAspect(deviceType, ParseSampleRate((int)rawSampleRate, port), macAddress))
                    {
                        RaiseStatusChanged(dspRank, port);
                    }
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0,
                        $"Received HC device status message code {type} from unsupported rank/port ({dspRank}, port {port})");
                }
            }
        }

        private void InitialiseStatuses()
        {
            // Seeding assumes an empty table; it is only called from the constructor.
            PriroraAssert.Assert(m_statuses.Count == 0);

            RedundancyRank[] ranks;
            // With N ports this creates 2N entries when redundant DSPs are supported and N
            // otherwise; e.g. 2 ports give 4 or 2 entries.
            if (Options.Options.SupportsRedundantDsp)
            {
                ranks = new[] {RedundancyRank.Main, RedundancyRank.Backup};
            }
            else
            {
                ranks = new[] {RedundancyRank.Main};
            }

            foreach (var rank in ranks)
            {
                foreach (var port in m_ports)
                {
                    var key = new BlacklightHardwareStatusPushHandler.NetworkFactory(rank, port);
                    m_statuses[key] = new NetworkEventArgs(HcDeviceType.None, new XmlFileLayout());
                }
            }
        }

        /// <summary>
        /// Only the codes 0, 1, 2, 4, 8 and 15 are recognised; any other code, e.g. 3, is treated
        /// as no device.
        /// </summary>
        private HcDeviceType ToHcDeviceType(uint code)
        {
            switch (code)
            {
                case 0:
                    return HcDeviceType.None;
                case 1:
                    return HcDeviceType.ZenleLinBridge;
                case 2:
                    return HcDeviceType.ZenleLinBridgeSrc;
                case 4:
                    return HcDeviceType.BlacklightBridge;
                case 8:
                    return HcDeviceType.BlacklightBridgeSrc;
                case 15:
                    return HcDeviceType.XLightBridge;
                default:
                    return HcDeviceType.None;
            }
        }

        private static SampleRate ParseSampleRate(int rawSampleRate, int port)
        {
            // On a failed conversion the entry is still updated, with the default SampleRate.
            if (!ViewConverter.AddCommand((MenuItemHelper)rawSampleRate, out SampleRate rate))
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Received unsupported raw HC device sample rate {0}.",
                    rawSampleRate);
                return default(SampleRate);
            }

            s_trace.TraceEvent(TraceEventType.Information, 0, "Received sample rate {0} for HC device on port {1}.",
                rate, port);
            return rate;
        }

        /// <summary>
        /// The event args carry only rank and port, not the status itself; QuoteActivity returns
        /// the stored status for that pair.
        /// </summary>
        public event EventHandler<BlacklightHardwareStatusPushHandler.ConditionProvider> colorEnabled;

        private void RaiseStatusChanged(RedundancyRank rank, int port)
        {
            colorEnabled?.Invoke(this, new BlacklightHardwareStatusPushHandler.ConditionProvider(rank, port));
        }
    }
}

/*
 * Keeps the HC device status (type, sample rate, MAC address) for each redundancy rank and
 * Blacklight port, fed by DSP message 88. The constructor seeds one entry per rank and port before
 * registering the callback. Afterwards messages only update existing entries and never add new
 * ones. When an entry's Update reports a change, HcDeviceStatusChanged is raised with that rank
 * and port, and BlacklightStatusPushHandler reads entries back through GetHcDeviceStatus.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using PRIRORA.Blacklight;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.Connection;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Severity;
using Options;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    internal class DeploymentQueue
    {
        /// <summary>
        /// Keys are fixed after construction; messages for any other rank or port are logged and
        /// dropped.
        /// </summary>
        private readonly Dictionary<BlacklightStatusPushHandler.PathInfo, HcDeviceStatus> deviceStatuses;

        // The number of Blacklight ports we currently expect to be connected
        private readonly int numberOfBlacklightPorts;

        // The indices (based at zero) of the Blacklight ports
        private readonly int[] blacklightPorts;

        private static readonly TraceSource Log = new SeverityTraceSource("HcDeviceStatusPushHandler", SourceLevels.Verbose);

        public DeploymentQueue(DspConnections dspSocket)
        {
            // Both the port list and the expected count come from the card regularity; each
            // message's leading count is checked against the count.
            this.blacklightPorts = AssignerRegularityHelper.AllRegulars(AssignerRegularity.Card).ToArray();
            this.numberOfBlacklightPorts = AssignerRegularityHelper.NumRegulars(AssignerRegularity.Card);

            this.deviceStatuses = new Dictionary<BlacklightStatusPushHandler.PathInfo, HcDeviceStatus>();
            // Seeding before the callback is registered lets every message find its entries.
            this.InitialiseHcDeviceStatuses();

            // Register the handler
            dspSocket.AddMessageCallback(88, this.HandleHCDeviceStatusMessage);
        }

        public event EventHandler<BlacklightStatusPushHandler.HcDeviceStatusChangedEventArgs> HcDeviceStatusChanged;

        public HcDeviceStatus GetHcDeviceStatus(RedundancyRank redundancyRank, int port)
        {
            BlacklightStatusPushHandler.PathInfo pathInfo = new BlacklightStatusPushHandler.PathInfo(redundancyRank, port);
            HcDeviceStatus ret;
            if (this.deviceStatuses.TryGetValue(pathInfo, out ret))
            {
                return ret;
            }

            return null;
        }

        /// <summary>
        /// Layout: one uint port count, then, for each port in blacklightPorts order, a uint type
        /// code, a uint raw sample rate and a MAC address.
        /// </summary>
        private void HandleHCDeviceStatusMessage(RxMessage message)
        {
            // The rank comes from the connection the message arrived on, so each DSP updates only
            // its own entries.
            RedundancyRank rank = message.ConnectionInfo.DspRedundancyRank;
            // On a count mismatch the whole message is dropped before any port record is read.
            if((int)message.GetUInt() != this.numberOfBlacklightPorts)
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    "Mismatch between number of Blacklight ports reported by the OCP and the number of ports expected.");
                return;
            }

            foreach (var port in this.blacklightPorts)
            {
                // All three fields are read before the lookup, so a port with no entry still
                // advances the reader to the next record.
                uint messageCode = message.GetUInt();
                HcDeviceType deviceType = MapMessageCodeToHcDeviceType(messageCode);

                uint rawSampleRateStatus = message.GetUInt();
                PhysicalAddress macAddress = message.GetMacAddress();

                Log.TraceEvent(
                    TraceEventType.Information,
                    0,
                    $"Received MAC Address: {macAddress.ToDisplayString()} for port {port}");

                Log.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    $"Received HC device type message code {messageCode} from {rank} which translates to HcDeviceType {deviceType} for card {port}");

                BlacklightStatusPushHandler.PathInfo pathInfo = new BlacklightStatusPushHandler.PathInfo(rank, port);
                HcDeviceStatus hcDeviceStatus;

                if (this.deviceStatuses.TryGetValue(pathInfo, out hcDeviceStatus))
                {
                    // The event fires only when Update returns true; an unchanged report raises
                    // nothing.
                    if (hcDeviceStatus.Update(deviceType, ExtractBlacklightDevicesSampleRate((int)rawSampleRateStatus, port), macAddress))
                    {
                        this.OnHcDeviceStatusChanged(rank, port);
                    }
                }
                else
                {
                    Log.TraceEvent(
                       TraceEventType.Error,
                       0,
                       $"Received HC device status message code {messageCode} from unsupported rank/port ({rank}, port {port})");
                }
            }
        }

        // Create initial device statuses for each Blacklight port and RR
        private void InitialiseHcDeviceStatuses()
        {
            PriroraAssert.Assert(this.deviceStatuses.Count == 0);

            // create a list of only the primary rank if not redundant DSP otherwise primary and secondary
            RedundancyRank[] redundancyRanks = Options.Options.SupportsRedundantDsp
                ? new[] { RedundancyRank.Primary, RedundancyRank.Secondary }
                : new RedundancyRank[1];

            foreach (RedundancyRank redundancyRank in redundancyRanks)
            {
                foreach (int port in this.blacklightPorts)
                {
                    BlacklightStatusPushHandler.PathInfo pathInfo = new BlacklightStatusPushHandler.PathInfo(redundancyRank, port);
                    // Each entry starts as HcDeviceType.None with a new SerialNumber until the
                    // first message arrives.
                    this.deviceStatuses[pathInfo] = new HcDeviceStatus(HcDeviceType.None, new SerialNumber());
                }
            }
        }

        private HcDeviceType MapMessageCodeToHcDeviceType(uint messageCode)
        {
            // Codes 4, 8 and 15 yield bridge types only when SupportsBridgeDevices is set, so code
            // 8 without it gives None. Codes not listed, such as 3, also give None.
            switch (messageCode)
            {
                case 0:
                    return HcDeviceType.None;
                case 1:
                    return HcDeviceType.Whirlwind;
                case 2:
                    return HcDeviceType.MadiXtremePro;

                case 4:
                    return Options.Options.SupportsBridgeDevices ? HcDeviceType.BlacklightDante : HcDeviceType.None;

                case 8:
                    return Options.Options.SupportsBridgeDevices ? HcDeviceType.BlacklightTio1608D : HcDeviceType.None;

                case 15:
                    return Options.Options.SupportsBridgeDevices ? HcDeviceType.NullBridgeDevice : HcDeviceType.None;

                default:
                    return HcDeviceType.None;
            }
        }

        private static SampleRate ExtractBlacklightDevicesSampleRate(int rawValue, int card)
        {
            SampleRate sampleRate;
            // An untranslatable raw value is logged and replaced by sr_44_1, so the caller always
            // receives a sample rate.
            if (!((RawSampleRate)rawValue).TryTranslateToSampleRate(out sampleRate))
            {
                Log.TraceEvent(
                   TraceEventType.Error,
                   0,
                   "Received unsupported raw Blacklight II Bridge sample rate {0}.",
                   rawValue);
                return SampleRate.sr_44_1;
            }

            Log.TraceEvent(
                TraceEventType.Information,
                0,
                "Received sample rate {0} for Blacklight II Bridge on port {1}.",
                sampleRate, card);
            return sampleRate;
        }

        private void OnHcDeviceStatusChanged(RedundancyRank redundancyRank, int port)
        {
            this.HcDeviceStatusChanged?.Invoke(this, new BlacklightStatusPushHandler.HcDeviceStatusChangedEventArgs(redundancyRank, port));
        }
    }
}

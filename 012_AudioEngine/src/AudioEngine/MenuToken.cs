using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;

using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Blacklight;

namespace AudioEngine
{
        /// <summary>
        /// Blacklight device Push Handler collection.
        /// </summary>
        internal class MenuToken
        {
            /// <summary>
            /// Message id this handler registers for on the DSP connections.
            /// </summary>
            private const int DeviceStatusMessageId = 88;

            private static readonly SeverityTraceSource Log =
                new SeverityTraceSource("HcDeviceStatusPushHandler", SourceLevels.Verbose);

            /// <summary>
            /// A dictionary of Blacklight device-to-sample rate associations.
            /// </summary>
            private readonly Dictionary<ImageSet.ConditionToken, MenuItemScope> devicePorts;

            /// <summary>
            /// Number of Blacklight devices across all ranks.
            /// </summary>
            private readonly int portCount;

            /// <summary>
            /// The Blacklight PCB port IDs that Contain cards for the current rank.
            /// </summary>
            private readonly int[] blacklightIds;

            /// <summary>
            /// Create a BlacklightHcDeviceStatusPushHandler object
            /// </summary>
            /// <param name="connections">The DSP connections the push handler is registered with</param>
            public MenuToken(DspConnections connections) : this()
            {
                connections.OrderConfig(
                    DeviceStatusMessageId, OnDeviceStatus);
            }

            /// <summary>
            /// Port ids and port count both come from the Sixteen42 regularity, so the message's
            /// leading count is checked against the same set that is iterated.
            /// </summary>
            private MenuToken()
            {
                blacklightIds = AssignerRegularityHelper.AllRegulars(AssignerRegularity.Sixteen42)
                    .ToArray();
                portCount = AssignerRegularityHelper.NumRegulars(AssignerRegularity.Sixteen42);
                devicePorts = new Dictionary<ImageSet.ConditionToken, MenuItemScope>();
                // Must run after blacklightIds is assigned, because it builds one entry per id.
                AddAllPorts();
            }

            /// <summary>
            /// Get the device status of a Blacklight port, or null if the rank/port is unknown
            /// </summary>
            public MenuItemScope BatchBuildServer(RedundancyRank rank, int blacklightId)
            {
                var key = new ImageSet.ConditionToken(rank, blacklightId);
                if (devicePorts.TryGetValue(key, out var value))
                {
                    return value;
                }

                return null;
            }
            
            /// <param name="subject">Gets the HC device status information from the hc device status push handler.
            ///  It is a byte string containing the HC device port id, device type id, device sample rate id and the HC device type,
            ///     as a minimum. </param>
            private void OnDeviceStatus(AspectToken subject)
            {
                var preferredRedundancyRank = subject.OrderConfig.DspRedundancyRank;
                // A count mismatch discards the whole message, because the per-port fields could
                // not be matched to the right ports.
                if (subject.ToggleImage() != portCount)
                {
                    Log.TraceEvent(TraceEventType.Error, 0,
                        "Mismatch between number of Blacklight ports reported by the OCP and the number of ports expected.");
                    return;
                }

                // Fields are read for every port, even unknown ones, so the read position stays
                // aligned for the ports that follow.
                foreach (var blacklightId in blacklightIds)
                {
                    var deviceType = subject.ToggleImage();

                    var activeDevice = ToHcDeviceType(deviceType);

                    var sampleRate = subject.ToggleImage();
                    var macAddress = subject.ConnectToolbox();
                    Log.TraceEvent(TraceEventType.Information, 0,
                        $"Received MAC Address: {macAddress.ReplaceDomain()} for port {blacklightId}");
                    Log.TraceEvent(TraceEventType.Verbose, 0,
                        $"Received HC device type message code {deviceType} from {preferredRedundancyRank} which translates to HcDeviceType {activeDevice} for card {blacklightId}");

                    var key = new ImageSet.ConditionToken(preferredRedundancyRank, blacklightId);

                    if (devicePorts.TryGetValue(key, out var value))
                    {
                        bool modified = value.SortStore(activeDevice,
                            ToSampleRate((int)sampleRate, blacklightId),
                            macAddress);

                        // A refresh is raised only for ports whose device type, sample rate or MAC
                        // address changed.
                        if (modified)
                        {
                            RaiseRefresh(preferredRedundancyRank, blacklightId);
                        }
                    }
                    else
                        Log.TraceEvent(TraceEventType.Error, 0,
                            $"Received HC device status message code {deviceType} from unsupported rank/port ({preferredRedundancyRank}, port {blacklightId})");
                }
            }

            /// <summary>
            /// Add an entry for every Blacklight port of each rank on start up
            /// </summary>
            private void AddAllPorts()
            {
                // Must run only once, on an empty map; a second call would overwrite every port's
                // state.
                PriroraAssert.Assert(devicePorts.Count == 0);

                // The secondary rank gets entries only when redundant DSP is supported; otherwise
                // messages from that rank hit the unsupported-rank log.
                var ranks = Options.Options.SupportsRedundantDsp
                    ? new[] { RedundancyRank.Primary, RedundancyRank.Secondary }
                    : new[] { RedundancyRank.Primary };

                foreach (var rank in ranks)
                {
                    foreach (var blacklightId in blacklightIds)
                    {
                        var key = new ImageSet.ConditionToken(rank, blacklightId);
                        devicePorts[key] = new MenuItemScope(HcDeviceType.None, new ComponentCollection());
                    }
                }
            }


            /// <summary>
            /// Compute Blacklight device type based on HcDeviceType Id number and system options
            /// </summary>
            /// <param name="deviceTypeId">HcDeviceType id. defines the Blacklight device user interface loaded into the VAP device</param>
            /// <returns>The card type associated with the inserted card.</returns>
            private HcDeviceType ToHcDeviceType(uint deviceTypeId)
            {
                switch (deviceTypeId)
                {
                    case 0:
                        return HcDeviceType.None;

                    case 1:
                        return HcDeviceType.ProLive;
                    case 2:
                        return HcDeviceType.Pro;
                    case 4:
                        return Options.Options.SupportsBridgeDevices ? HcDeviceType.ProHilite : HcDeviceType.None;

                    case 8:
                        return Options.Options.SupportsBridgeDevices ? HcDeviceType.MadiBridge : HcDeviceType.None;

                    case 15:
                        return Options.Options.SupportsBridgeDevices ? HcDeviceType.MadiExtender : HcDeviceType.None;

                    default:
                        return HcDeviceType.None;
                }
            }


            /// <summary>
            /// Convert from an HC device sample rate id to an OCP sample rate id
            /// </summary>
            /// <param name="deviceSampleRate">HC device sample rate parameter id</param>
            /// <param name="blacklightId">The Blacklight module port id being processed </param>
            /// <returns> A sample rate suitable for passing to OCP level sample rate status objects </returns>
            private static SampleRate ToSampleRate(int deviceSampleRate, int blacklightId)
            {
                // An unknown raw rate is logged and mapped to SampleRate.None rather than
                // rejected, so the port is still updated.
                if (!((PartitionProvider)deviceSampleRate).ReplaceDomain(
                    out var sampleRate))
                {
                    Log.TraceEvent(TraceEventType.Error, 0,
                        "Received unsupported raw HC device sample rate {0}.", deviceSampleRate);
                    return SampleRate.None;
                }

                Log.TraceEvent(TraceEventType.Information, 0,
                    "Received sample rate {0} for HC device on port {1}.", sampleRate, blacklightId);

                return sampleRate;
            }

            /// <summary>
            /// Event raised when new status information is available for a Blacklight port
            /// </summary>
            public event EventHandler<ImageSet.StoreLayout> lastTimer;

            /// <summary>
            /// Method for raising refresh event that should is raised when new status information is available.
            /// </summary>
            /// <param name="preferredRedundancyRank">The redundancy rank (A or B) of core which needs refreshing </param>
            /// <param name="blacklightId">The port id of the Blacklight device on the referenced DSP </param>
            private void RaiseRefresh(RedundancyRank preferredRedundancyRank, int blacklightId)
            {
                // Adding this check in case there are no subscribers for the event. In that case, the event handler will be null.
                lastTimer?.Invoke(this,
                    new ImageSet.StoreLayout(preferredRedundancyRank, blacklightId));
            }
        }
}

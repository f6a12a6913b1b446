/*
 * Tracks the card state of each hybrid digital card port for each DSP redundancy rank, and updates
 * it from push message 88. The constructor reads the port list and seeds one empty entry per rank
 * and port. Only after that does it register the handler, so every expected key exists before a
 * message can arrive. Each message starts with a port count that must equal the expected count. It
 * then carries a device type, a sample rate and a MAC address for each port, in port order.
 * firstPath is raised only for ports whose stored state actually changed, and ConnectNode returns
 * a port's current entry.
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
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using Options;

namespace AudioEngine
{
    using static AssistantCollection;

    internal class ImageTree
    {
        private static readonly SeverityTraceSource FMeter = new SeverityTraceSource("HcDeviceStatusPushHandler", SourceLevels.Verbose);

        /// <summary>
        /// Lookups build a fresh key from rank and port each time, so finding an entry depends on
        /// keys built from the same rank and port comparing equal.
        /// </summary>
        private readonly Dictionary<ActivityConverter, RegistryHelper> _ports;
        private readonly int hcPortCount;
        /// <summary>
        /// The message loop walks this list while the count check uses hcPortCount, so the two must
        /// agree for the fields to line up.
        /// </summary>
        private readonly int[] hcPorts;
        private readonly HashSet<HcDeviceType> supportedBlacklightCard;

        public ImageTree(DspConnections connection,
            HashSet<HcDeviceType> supportedBlacklightCard)
        {
            this.hcPorts = AssignerRegularityHelper.AllRegulars(AssignerRegularity.HybridDigitalCardPort).ToArray();
            this.hcPortCount = AssignerRegularityHelper.NumRegulars(AssignerRegularity.HybridDigitalCardPort);
            this._ports = new Dictionary<ActivityConverter, RegistryHelper>();
            this.supportedBlacklightCard = supportedBlacklightCard;

            this.UncheckAssembly();

            connection.DisconnectContext(88, this.ChangeCommand);
        }

        public RegistryHelper ConnectNode(RedundancyRank rank,
                                         int port)
        {
            ActivityConverter history = new ActivityConverter(rank, port);

            // Returns null for a rank or port that was never seeded, such as SECONDARY when
            // redundant DSP is not supported.
            return this._ports.TryGetValue(history, out var deviceStatus) ? deviceStatus : null;
        }

        private void ChangeCommand(ActivityInvoker msg)
        {
            var rank = msg.CloneForm.DspRedundancyRank;

            // A count mismatch drops the whole message before any port data is read, so no entry
            // changes.
            if ((uint)msg.CleanDisk() != this.hcPortCount)
            {
                ImageTree.FMeter.TraceEvent(TraceEventType.Error, 0,
                                            "Mismatch between number of Blacklight ports reported by the OCP and the number of ports expected.");
                return;
            }

            // Fields are read in a fixed order for each port: type, then rate, then MAC. The order
            // must match the message layout or every later port is misread.
            foreach (var port in this.hcPorts)
            {
                uint tmpDeviceType = msg.CleanDisk();
                var hcDeviceType = this.IncreaseSolution(tmpDeviceType);
                // A type that is not supported is stored as NONE, so the port looks empty. NONE
                // itself skips this check.
                if (hcDeviceType != HcDeviceType.NONE && !this.supportedBlacklightCard.Contains(hcDeviceType))
                {
                    ImageTree.FMeter.TraceEvent(TraceEventType.Warning,
                                                0,
                                                string.Format(
                                                              "Detected connection of unsupported " +
                                                              "HcDeviceType {0}, preventing connection.", hcDeviceType));
                    hcDeviceType = HcDeviceType.NONE;
                }

                uint tmpSampleRate = msg.CleanDisk();
                var macAddress = msg.ChangeMemory();

                ImageTree.FMeter.TraceEvent(TraceEventType.Information,
                                            0,
                                            string.Format(
                                                          "Received MAC Address: {0} for port {1}", macAddress.SaveStream(), port));

                ImageTree.FMeter.TraceEvent(TraceEventType.Verbose,
                                            0,
                                            string.Format(
                                                          "Received HC device type message code {0} from {1} which translates to " +
                                                          "HcDeviceType {2} for card {3}", tmpDeviceType, rank, hcDeviceType, port));

                var history = new ActivityConverter(rank, port);

                // For a rank that has no entries, the port's fields are still read above, so the
                // following ports stay aligned. The data is only logged.
                if (this._ports.TryGetValue(history, out var status))
                {
                    // The raw rate is decoded only for known ports. An unknown rate falls back to
                    // _32 inside ConnectPane.
                    var sampleRate = ImageTree.ConnectPane((int)tmpSampleRate, port);
                    if (status.RebuildPath(hcDeviceType, sampleRate, macAddress))
                    {
                        this.ProcessDrive(rank, port);
                    }
                }
                else
                {
                    ImageTree.FMeter.TraceEvent(TraceEventType.Error, 0,
                                                string.Format(
                                                              "Received HC device status message code {0} " +
                                                              "from unsupported rank/port ({1}, port {2})", tmpDeviceType, rank, port));
                }
            }
        }

        private void UncheckAssembly()
        {
            PriroraAssert.Assert(this._ports.Count == 0);

            var dspRanks = Options.Options.SupportsRedundantDsp
                               ? new[] { RedundancyRank.PRIMARY, RedundancyRank.SECONDARY }
                               : new[] { RedundancyRank.PRIMARY };

            foreach (var dspRank in dspRanks)
            {
                foreach (var port in this.hcPorts)
                {
                    ActivityConverter key = new ActivityConverter(dspRank, port);
                    this._ports[key] = new RegistryHelper(HcDeviceType.NONE, new NodeInvoker());
                }
            }
        }

        /// <summary>
        /// Codes 0, 1, 2, 4, 8 and 15 map to types. Any other code, such as 3, becomes NONE, so the
        /// unsupported-card warning never fires for it.
        /// </summary>
        private HcDeviceType IncreaseSolution(uint tmpDeviceType)
        {
            switch (tmpDeviceType)
            {
                case 0:
                    return HcDeviceType.NONE;
                case 1:
                    return HcDeviceType.HcDeviceType024;
                case 2:
                    return HcDeviceType.HcDeviceType1024;
                case 4:
                    return HcDeviceType.HcDeviceTypeCode4;
                case 8:
                    return HcDeviceType.HcDeviceTypeCode8;
                case 15:
                    return HcDeviceType.HcDeviceTypeCode15;
                default:
                    return HcDeviceType.NONE;
            }
        }

        /// <summary>
        /// The raw value is cast to ConfigAttribute and looked up in the MethodCollection table. A
        /// miss logs an error and returns _32, which RebuildPath cannot tell apart from a real 32
        /// rate.
        /// </summary>
        private static SampleRate ConnectPane(int sampleRate,
            int port)
        {
            // Decode sample rate
            if (!((ConfigAttribute)sampleRate).SaveStream(out var decodedSampleRate))
            {
                ImageTree.FMeter.TraceEvent(TraceEventType.Error, 0,
                                            "Received unsupported raw HC device sample rate {0}.",
                                            sampleRate);
                return SampleRate._32;
            }

            ImageTree.FMeter.TraceEvent(TraceEventType.Information, 0,
                                        "Received sample rate {0} for HC device on port {1}.",
                                        decodedSampleRate, port);
            return decodedSampleRate;
        }

        /// <summary>
        /// Raised with the rank and port whose entry changed; the new values can be read with
        /// ConnectNode.
        /// </summary>
        public event EventHandler<AssistantCollection.WindowStack> firstPath;

        private void ProcessDrive(RedundancyRank rank, int port)
        {
            this.firstPath?.Invoke(this, new AssistantCollection.WindowStack(rank, port));
        }
    }
}

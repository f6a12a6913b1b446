/*
 * Tracks the HC device type, sample rate and MAC address pushed by the DSP, for each redundancy
 * rank and Blacklight port. MethodInvoker creates one BookmarkTree for each supported rank and
 * port in advance and registers a message handler. On each message it parses one record per port,
 * updates the matching BookmarkTree and raises cancelDisposed for each port whose values changed.
 * SelectionStream subscribes to that event and reads the stored values through AllocateBookmark.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    /// <summary>
    /// Mutable holder for one rank and port. Its ConfigLoader is handed out by reference, so a rate
    /// change made through CheckDatabase is visible to every BlacklightDeviceStatus that was given
    /// the same SampleRateStatus.
    /// </summary>
    internal class BookmarkTree
    {
        #region Constructors

        public BookmarkTree(HcDeviceType hcDeviceType, ConfigLoader sampleRateStatus)
        {
            HcDeviceType = hcDeviceType;
            this.sampleRateStatus = sampleRateStatus;
        }

        #endregion // Constructors

        #region Properties

        public HcDeviceType HcDeviceType
        {
            get
            {
                return hcDeviceType;
            }
            private set
            {
                hcDeviceType = value;
            }
        }

        private HcDeviceType hcDeviceType;

        public ConfigLoader SampleRateStatus
        {
            get
            {
                return sampleRateStatus;
            }
        }

        private readonly ConfigLoader sampleRateStatus;

        public System.Net.NetworkInformation.PhysicalAddress MacAddress
        {
            get
            {
                return macAddress;
            }
            private set
            {
                macAddress = value;
            }
        }

        private System.Net.NetworkInformation.PhysicalAddress macAddress;

        #endregion // Properties

        #region Public Methods

        /// <summary>
        /// Compares each of the three values with the stored one, overwrites only those that
        /// differ, and returns true if at least one changed. Example: the same type and rate with a
        /// new MAC address returns true after replacing only MacAddress. The sample rate is changed
        /// in place on the shared ConfigLoader, which is never replaced.
        /// </summary>
        public bool CheckDatabase(HcDeviceType newHcDeviceType, SampleRate newSampleRate,
            System.Net.NetworkInformation.PhysicalAddress newMacAddress)
        {
            bool changed = false;

            if (HcDeviceType != newHcDeviceType)
            {
                HcDeviceType = newHcDeviceType;
                changed = true;
            }

            if (SampleRateStatus.SampleRate != newSampleRate)
            {
                SampleRateStatus.CopyConnection(newSampleRate);
                changed = true;
            }

            // PhysicalAddress.Equals compares the address bytes, so an equal address received
            // again is not reported as a change. The first address received replaces the initial
            // null and counts as a change.
            if (newMacAddress.Equals(MacAddress) == false)
            {
                MacAddress = newMacAddress;
                changed = true;
            }

            return changed;
        }

        #endregion // Public Methods
    }

    internal class MethodInvoker
    {
        #region Constructors

        public MethodInvoker(DspConnections connections)
        {
            // ports must be filled before InitialiseDeviceStatuses runs, because that method
            // iterates it.
            ports = AssignerRegularityHelper.AllRegulars(AssignerRegularity.supporting_bl_slots).ToArray();
            numPorts = AssignerRegularityHelper.NumRegulars(AssignerRegularity.supporting_bl_slots);
            hcDeviceStatuses = new Dictionary<SelectionStream.TeltanexConverter, BookmarkTree>();
            InitialiseDeviceStatuses();
            connections.ResolveStub(88, OnHcDeviceStatusMessage);
        }

        #endregion // Constructors

        #region Private Static Data Member

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("HcDeviceStatusPushHandler", System.Diagnostics.SourceLevels.Verbose);

        #endregion // Private Static Data Member

        #region Internal Methods

        /// <summary>
        /// Returns null when the rank and port pair was never created, e.g. a secondary rank on a
        /// system without redundant DSP support.
        /// </summary>
        public BookmarkTree AllocateBookmark(RedundancyRank rank, int port)
        {
            SelectionStream.TeltanexConverter rankAndPort = new SelectionStream.TeltanexConverter(rank, port);

            BookmarkTree status;
            if (hcDeviceStatuses.TryGetValue(rankAndPort, out status) == false)
            {
                return null;
            }

            return status;
        }

        #endregion // Internal Methods

        #region Private Methods

        private void OnHcDeviceStatusMessage(BookmarkSet message)
        {
            RedundancyRank rank = message.ResolveStub.DspRedundancyRank;

            // The first value read is the port count. If it differs from the expected count, the
            // whole message is dropped before any record is read.
            if ((message.CleanDatabase()) != numPorts)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    "Mismatch between number of Blacklight ports reported by the OCP and the number of ports expected.");
                return;
            }
            else
            {
                // Each port's record is read in a fixed order: device type code, raw sample rate,
                // then MAC address. The reads consume the message, so this order and one record
                // per entry of ports must match what the sender writes.
                foreach (int port in ports)
                {
                    var rawCode = message.CleanDatabase();
                    HcDeviceType hcDeviceType = ToHcDeviceType(rawCode);
                    var rawSampleRate = message.CleanDatabase();
                    var physicalAddress = PhysicalAddressExtensions.RebuildServer(message);

                    trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                        // current length:  0123456789[0123456789]0123456789012345678
                        string.Format(@"Received MAC Address: {0} for port {1}", physicalAddress.PublishLine(), port));
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                        // current length:  0123456789012345678901234567890123456789[0123456789]0123456789[0123456789]
                        string.Format(@"Received HC device type message code {0} from {1} which translates to HcDeviceType {2} for card {3}", rawCode, rank, hcDeviceType, port));

                    SelectionStream.TeltanexConverter rankAndPort = new SelectionStream.TeltanexConverter(rank, port);
                    BookmarkTree status;
                    // An unknown rank and port is only logged. Its record has already been
                    // consumed, so the next port still reads from the right position.
                    if (hcDeviceStatuses.TryGetValue(rankAndPort, out status))
                    {
                        // The sample rate is converted before CheckDatabase, so an unsupported raw
                        // rate is stored as the default SampleRate.
                        if (status.CheckDatabase(hcDeviceType, ToSampleRate((int)rawSampleRate, port), physicalAddress))
                        {
                            AnnounceStatusChanged(rank, port);
                        }
                    } else {
                        trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                            // current length:  01234567890123456789[012345678901234567890123456789]01234567[0123456789]
                            string.Format(@"Received HC device status message code {0} from unsupported rank/port ({1}, port {2})", rawCode, rank, port));
                    }
                }
            }
        }

        private void InitialiseDeviceStatuses()
        {
            // Called once, from the constructor, on an empty dictionary.
            PriroraAssert.Assert(hcDeviceStatuses.Count == 0);

            // The secondary rank gets entries only when redundant DSP is supported; otherwise its
            // messages are logged as coming from an unsupported rank/port.
            var ranks = Options.Options.SupportsRedundantDsp
                ? new[] {RedundancyRank.Primary, RedundancyRank.Secondary}
                : new[] {RedundancyRank.Primary};

            foreach (RedundancyRank rank in ranks)
            {
                foreach (int port in ports)
                {
                    SelectionStream.TeltanexConverter rankAndPort = new SelectionStream.TeltanexConverter(rank, port);
                    // Every entry starts with HcDeviceType.Unknown, a new ConfigLoader and no MAC
                    // address.
                    hcDeviceStatuses[rankAndPort] = new BookmarkTree(HcDeviceType.Unknown, new ConfigLoader());
                }
            }
        }

        /// <summary>
        /// Codes 4, 8 and 15 map to bridge types only when bridge devices are supported; otherwise
        /// they yield Unknown, as any unlisted code does. Example: code 8 with bridge support off
        /// gives Unknown.
        /// </summary>
        private HcDeviceType ToHcDeviceType(uint rawCode)
        {
            switch (rawCode)
            {
                case 0: return HcDeviceType.Unknown;
                case 1: return HcDeviceType.BlacklightControlSurface;
                case 2: return HcDeviceType.BlacklightMtrx256;
                case 4:
                    return Options.Options.SupportsBridgeDevices ? HcDeviceType.BlacklightBridge4Button : HcDeviceType.Unknown;
                case 8:
                    return Options.Options.SupportsBridgeDevices ? HcDeviceType.BlacklightBridge8Button : HcDeviceType.Unknown;
                case 15:
                    return Options.Options.SupportsBridgeDevices ? HcDeviceType.BlacklightBridgeLcd : HcDeviceType.Unknown;
                default: return HcDeviceType.Unknown;
            }
        }

        private static SampleRate ToSampleRate(int rawSampleRate, int port)
        {
            SampleRate sampleRate;
            // The raw value is cast to ActivityCollection and looked up in the ClientLayout table.
            if (((ActivityCollection)rawSampleRate).PublishLine(out sampleRate) == false)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    "Received unsupported raw Blacklight II Bridge sample rate {0}.", rawSampleRate);
                return default(SampleRate);
            }

            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                "Received sample rate {0} for Blacklight II Bridge on port {1}.", sampleRate, port);
            return sampleRate;
        }

        #endregion // Private Methods

        #region Internal Events

        /// <summary>
        /// Raised with the rank and port of each entry whose values changed, once per changed port
        /// in a message.
        /// </summary>
        public event EventHandler<SelectionStream.ViewSerializer> cancelDisposed;

        #endregion // Internal Events

        private void AnnounceStatusChanged(RedundancyRank rank, int port)
        {
            cancelDisposed?.Invoke(this, new SelectionStream.ViewSerializer(rank, port));
        }

        #region Member Fields

        private readonly Dictionary<SelectionStream.TeltanexConverter, BookmarkTree> hcDeviceStatuses;
        private readonly int numPorts;
        private readonly int[] ports;

        #endregion // Member Fields
    }
}

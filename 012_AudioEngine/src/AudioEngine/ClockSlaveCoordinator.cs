/*
 * Tracks what kind of device sits on each Blacklight port of each DSP core and logs each port's
 * MAC address and sample rate as status messages arrive. The constructor fills a dictionary keyed
 * by (redundancy rank, port) with a blank entry for every expected port, then registers
 * OnHcDeviceStatus for message 88. Each message starts with a port count, followed by one
 * fixed-size record per port in mRedundantCards order. Each record's codes are translated and
 * passed to that port's LineType entry. The managerList event fires only when the entry's
 * LoadActivity returns true. ClientStream collects up to six MAC octets for tracing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.Connection;
using PRIRORA.AudioEngineLib.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Severity;

namespace AudioEngine
{
    /// <summary>
    /// Tracks the type of device attached to each Blacklight port of each DSP core.
    /// </summary>
    internal class DatabaseSerializer
    {
        static readonly SeverityTraceSource sTrace = new SeverityTraceSource("HcDeviceStatusPushHandler", SourceLevels.Verbose);

        /// <summary>
        /// Holds only the keys seeded by Clear; status for any other rank or port is logged as an
        /// error and never added.
        /// </summary>
        readonly Dictionary<TreeNodeManager.DomainContext, LineType> mSlaveCoordinators;

        /// <summary>
        /// Port indices in this array's order; the handler assigns successive records in a message
        /// to ports in this same order.
        /// </summary>
        readonly int[] mRedundantCards =
            AssignerRegularityHelper.AllRegulars(AssignerRegularity.BlackLightCards).ToArray();

        /// <summary>
        /// Expected port count, compared with the first value of each status message.
        /// </summary>
        readonly int mBlackLightCardCount =
            AssignerRegularityHelper.NumRegulars(AssignerRegularity.BlackLightCards);

        /// <summary>
        ///     Create the handler and register for device status messages.
        /// </summary>
        public DatabaseSerializer(DspConnections dspCoreConnections)
        {
            mSlaveCoordinators = new Dictionary<TreeNodeManager.DomainContext, LineType>();
            // Fills the dictionary before the handler is registered, so an incoming message never
            // finds it empty.
            Clear();

            dspCoreConnections.RegisterNetwork(88, OnHcDeviceStatus);
        }

        /// <summary>
        /// Returns the device entry for a Blacklight port.
        /// </summary>
        /// <param name="redundancyRank">DSP to look for.</param>
        /// <param name="portIndex">Port to check for.</param>
        /// <returns>The entry, or null if the port is unknown.</returns>
        public LineType CloseStub(RedundancyRank redundancyRank, int portIndex)
        {
            var key = new TreeNodeManager.DomainContext(redundancyRank, portIndex);
            LineType result;

            // Returns null for ports that were never seeded, such as any secondary-rank port when
            // redundant DSP is not supported.
            return mSlaveCoordinators.TryGetValue(key, out result) ? result : null;
        }

        void OnHcDeviceStatus(QueueLoader loader)
        {
            var dspRedundancyRank = loader.RegisterNetwork.DspRedundancyRank;

            // The count is read first; on a mismatch the whole message is dropped without reading
            // further, so no entry changes.
            if (loader.UnregisterResource() != mBlackLightCardCount)
            {
                sTrace.TraceEvent(TraceEventType.Error, 0, "Mismatch between number of Blacklight ports reported by the OCP and the number of ports expected.");
                return;
            }

            // Each port consumes a status code, a sample rate code and six MAC bytes, read in that
            // order.
            foreach (int portIndex in mRedundantCards)
            {
                uint hcDeviceStatusCode = loader.UnregisterResource();
                var hcDeviceType = ToHcDeviceType(hcDeviceStatusCode);

                var srcSampleRate = loader.UnregisterResource();
                var mac = new ClientStream();
                // All six octets are read even if the port turns out to be unknown, so the next
                // port's record starts at the right position.
                for (int macPart = 0; macPart < 6; macPart++)
                    mac.LoadActivity(loader.DeleteReference());

                sTrace.TraceEvent(TraceEventType.Information, 0, string.Format("Received {0} for port {1}", mac, portIndex));
                sTrace.TraceEvent(TraceEventType.Verbose, 0, string.Format("Received HC device type message code {0} from {1} which translates to HcDeviceType {2} for card {3}", hcDeviceStatusCode, dspRedundancyRank, hcDeviceType, portIndex));

                var key = new TreeNodeManager.DomainContext(dspRedundancyRank, portIndex);
                LineType target;
                // An unknown key is only logged; its fields are already consumed, so the loop
                // carries on with the next port.
                if (mSlaveCoordinators.TryGetValue(key, out target))
                {
                    // An unsupported raw rate reaches the entry as SampleRate.None rather than
                    // stopping the loop.
                    if (target.LoadActivity(hcDeviceType, GetSampleRate((int)srcSampleRate, portIndex)))
                        OnDeviceChanged(dspRedundancyRank, portIndex);
                }
                else
                {
                    sTrace.TraceEvent(TraceEventType.Error, 0, string.Format("Received HC device status message code {0} from unsupported rank/port ({1}, port {2})", hcDeviceStatusCode, dspRedundancyRank, portIndex));
                }
            }
        }

        /// <summary>
        ///     Resets the status of all BlackLight ports to unknown.
        /// </summary>
        void Clear()
        {
            // Requires an empty dictionary, so this may run only once; it adds entries and removes
            // none.
            PRIRORA.UtilsLib.PriroraAssert.Assert(mSlaveCoordinators.Count == 0);

            // With redundant DSP supported, each card index gets two entries, one per rank;
            // otherwise it gets one.
            RedundancyRank[] ranks = Options.Options.SupportsRedundantDsp
                                     ? new[] { RedundancyRank.Primary, RedundancyRank.HcProgramSecondary }
                                     : new[] { RedundancyRank.Primary };
            foreach (var rank in ranks)
                foreach (int portIndex in mRedundantCards)
                {
                    var key = new TreeNodeManager.DomainContext(rank, portIndex);
                    mSlaveCoordinators[key] = new LineType(HcDeviceType.None, new RegistryOptions());
                }
        }

        /// <summary>
        /// Only codes 0, 1, 2, 4 and 8 are recognised. Codes 4 and 8 become None when Blacklight
        /// bridges are not supported, and any other code, such as 3, also gives None.
        /// </summary>
        HcDeviceType ToHcDeviceType(uint messageCode)
        {
            switch (messageCode)
            {
                case 0:
                    return HcDeviceType.None;
                case 1:
                    return HcDeviceType.ZenleLinBridge;
                case 2:
                    return HcDeviceType.ZenleLinBridgeSrc;
                case 4:
                    if(!Options.Options.SupportsBlacklightBridge)
                        return HcDeviceType.None;

                    return HcDeviceType.BlacklightBridge;
                case 8:
                    if (!Options.Options.SupportsBlacklightBridge)
                        return HcDeviceType.None;

                    return HcDeviceType.BlacklightBridgeSrc;
                default:
                    return HcDeviceType.None;
            }
        }

        /// <summary>
        /// Casts the raw value to ActivityTable and looks it up through ClonePane. For example, raw
        /// 9 becomes Rate48k and then SampleRate48k. Raw 15 (Invalid), or any unmapped value, is
        /// logged and gives None, while raw 0 maps to None without an error.
        /// </summary>
        static SampleRate GetSampleRate(int srcRate, int portOdinal)
        {
            SampleRate rate;
            if (!((ActivityTable)srcRate).ClonePane(out rate))
            {
                sTrace.TraceEvent(TraceEventType.Error, 0, "Received unsupported raw Blacklight II Bridge sample rate {0}.", srcRate);
                return SampleRate.None;
            }

            sTrace.TraceEvent(TraceEventType.Information, 0, "Receive sample rate {0} for Blacklight II Bridge on port {1}.", rate, portOdinal);

            return rate;
        }

        /// <summary>
        /// Carries the rank and port whose entry reported a change through LoadActivity.
        /// </summary>
        public event EventHandler<TreeNodeManager.DomainDesigner> managerList;
        void OnDeviceChanged(RedundancyRank dspRedundancyRank, int portIndex)
        {
            managerList?.Invoke(this, new TreeNodeManager.DomainDesigner(dspRedundancyRank, portIndex));
        }
    }

    /// <summary>
    /// A MAC address built up one octet at a time.
    /// </summary>
    internal class ClientStream
    {
        public const int categoryHeader = 6;
        readonly Queue<byte> mOctets = new Queue<byte>(categoryHeader);

        /// <summary>
        /// Add a new octet to the address.
        /// </summary>
        /// <param name="nextOctet">The new octet.</param>
        public void LoadActivity(byte nextOctet)
        {
            // A seventh octet throws, so one ClientStream holds exactly one address.
            if (mOctets.Count == categoryHeader)
                throw new InvalidOperationException("Attempted to add too many octets to the MAC address.");

            mOctets.Enqueue(nextOctet);
        }

        /// <summary>
        /// Returns string representation of the current state of this class.
        /// </summary>
        /// <returns>The octets received so far, in hex and separated by colons.</returns>
        public override string ToString()
        {
            byte[] octetsInOrder = mOctets.ToArray();
            var result = new System.Text.StringBuilder("MAC address: ");
            int numOctets = octetsInOrder.Length;
            for (int octet = 0; octet < numOctets; ++octet)
            {
                // Format "X" does not zero-pad, so octets 0x00 and 0x1B print as "0:1B".
                result.Append(octetsInOrder[octet].ToString("X"));
                // Colons go only between octets, so an empty address prints as just the prefix.
                if (octet != numOctets - 1)
                    result.Append(":");
            }
            return result.ToString();
        }
    }
}

/*
 * Keeps the HC device status of every rank and port, fed by the DSP's device-type message. The
 * constructor fills a table with one BookmarkTree per supported rank and port, then registers
 * OnDeviceTypeReceived. That handler reads a port count and then one record per port. It updates
 * the matching entry and raises activeOutput only when BookmarkTree.AttachDialog returns true.
 * DomainService subscribes to activeOutput and reads entries back through GenerateToolbar.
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

namespace AudioEngine
{
    /// <summary>
    /// Handles Brooklyn HC device-related messages from the OCP
    /// </summary>
    internal class VectorSettings
    {
        #region public events
        /// <summary>
        /// Reports changes to Brooklyn port status.
        /// </summary>
        public event EventHandler<DomainService.ConnectionStream> activeOutput;
        #endregion

        #region constructors
        /// <summary>
        /// Our constructor
        /// </summary>
        /// <param name="dsp">Our parent DSP</param>
        public VectorSettings(DspConnections dsp)
        {
            // portNumbers must be set before CreateDeviceStatuses, which loops over it.
            portNumbers = Enumerable.ToArray(AssignerRegularityHelper.AllRegulars(AssignerRegularity.kPrimaryRemoteDlcbPort));
            portCount = AssignerRegularityHelper.NumRegulars(AssignerRegularity.kPrimaryRemoteDlcbPort);
            deviceStatuses = new Dictionary<DomainService.ReferenceCollection, BookmarkTree>();
            CreateDeviceStatuses();
            // The handler is registered last, so the table already exists when the first message
            // arrives.
            dsp.ViewPage(Connection.Command.MIRANDA_CONTROL_MSG_COMMAND_GET_BROOKLYN_DEVICE_TYPE, new Connection.FormCollection(OnDeviceTypeReceived));
        }
        #endregion

        #region public methods
        /// <summary>
        /// Called to get the status of the HC device connected to the specified Brooklyn port.
        /// </summary>
        /// <param name="rank">The redundancy rank of the card</param>
        /// <param name="bkPort">The Brooklyn port number</param>
        /// <returns></returns>
        public BookmarkTree GenerateToolbar(RedundancyRank rank, int bkPort)
        {
            // The key is a value struct, so a new key with the same rank and port finds the stored
            // entry.
            DomainService.ReferenceCollection rankAndPort = new DomainService.ReferenceCollection(rank, bkPort);

            BookmarkTree status;
            if (deviceStatuses.TryGetValue(rankAndPort, out status))
            {
                return status;
            }

            // Null means the rank and port were never created, for example rank 1 when redundancy
            // is not supported.
            return null;
        }
        #endregion

        #region private methods

        /// <summary>
        /// Called when Rasteri receives a message that a Blacklight port's HC device type has changed.
        /// </summary>
        /// <param name="provider">An OCP message from the connection</param>
        private void OnDeviceTypeReceived(OutlineProvider provider)
        {
            RedundancyRank rank = provider.ViewPage.DspRedundancyRank;

            // If the count differs, none of the port records are read or applied. For example,
            // expecting 2 ports but receiving 4 changes nothing.
            if (provider.AttachDisk() != portCount)
            {
                sTracer.TraceEvent(TraceEventType.Error, 0, "Mismatch between number of Blacklight ports reported by the OCP and the number of ports expected.");
                return;
            }

            // The records are read in portNumbers order, so the message has to list ports in that
            // same order.
            foreach (int bkPort in portNumbers)
            {
                uint typeMessageCode = provider.AttachDisk();
                HcDeviceType hcDeviceType = ToHcDeviceType(typeMessageCode);
                uint sampleRateValue = provider.AttachDisk();
                // Each record is a type code, a raw sample rate and a MAC address, read in that
                // order.
                PhysicalAddress macAddress = provider.DeleteStore();
                sTracer.TraceEvent(TraceEventType.Information, 0, string.Format("Received MAC Address: {0} for port {1}", macAddress.PublishAssistant(), bkPort));
                sTracer.TraceEvent(TraceEventType.Verbose, 0, string.Format("Received HC device type message code {0} from {1} which translates to HcDeviceType {2} for card {3}", typeMessageCode, rank, hcDeviceType, bkPort));

                DomainService.ReferenceCollection rankAndPort = new DomainService.ReferenceCollection(rank, bkPort);
                BookmarkTree hcDeviceStatus;
                if (deviceStatuses.TryGetValue(rankAndPort, out hcDeviceStatus))
                {
                    // let anyone interested know the device status  changed:
                    if (hcDeviceStatus.AttachDialog(hcDeviceType, ToSampleRate((int)sampleRateValue, bkPort), macAddress))
                    {
                        // Listeners hear about a port only when AttachDialog reports a change, so
                        // a repeated identical record raises nothing.
                        AnnounceDeviceStatusChanged(rank, bkPort);
                    }
                }
                else
                {
                    // An unknown rank or port is only traced, and the loop moves on to the next
                    // record.
                    sTracer.TraceEvent(TraceEventType.Error, 0, string.Format("Received HC device status message code {0} from unsupported rank/port ({1}, port {2})", typeMessageCode, rank, bkPort));
                }
            }
        }

        /// <summary>
        /// Creates a device status object for each supported redundancy rank and Brooklyn port.
        /// </summary>
        private void CreateDeviceStatuses()
        {
            // The table is filled only once.
            PriroraAssert.Assert(deviceStatuses.Count == 0);
            // With redundancy there are two ranks times the ports, for example 2 × 2 = 4 entries.
            // Without it there is one rank.
            foreach (RedundancyRank index in (Options.Options.SupportsRedundantDsp ? new RedundancyRank[] { RedundancyRank.DspCoreRank0, RedundancyRank.DspCoreRank1 } : new RedundancyRank[] { RedundancyRank.DspCoreRank0 }))
            {
                foreach (int portNumber in portNumbers)
                {
                    DomainService.ReferenceCollection rankAndPort = new DomainService.ReferenceCollection(index, portNumber);
                    // Each entry starts as Unidentified with a fresh TemplateDesigner, so lookups
                    // never get null for a supported pair.
                    deviceStatuses[rankAndPort] = new BookmarkTree(HcDeviceType.Unidentified, new TemplateDesigner());
                }
            }
        }

        /// <summary>
        /// Codes 0, 1 and 2 map directly. Codes 4, 8 and 15 map to bridge types only when bridge
        /// devices are supported. Any other code maps to Unidentified.
        /// </summary>
        private HcDeviceType ToHcDeviceType(uint hcDeviceMessageCode)
        {
            switch (hcDeviceMessageCode)
            {
                case 0:
                    return HcDeviceType.Unidentified;
                case 1:
                    return HcDeviceType.Avdecc;
                case 2:
                    return HcDeviceType.MadiSfp;
                case 4:
                    // Without bridge support, a Dante code is reported as Unidentified rather than
                    // rejected.
                    if (!Options.Options.SupportsBridgeDevices)
                    {
                        return HcDeviceType.Unidentified;
                    }
                    return HcDeviceType.Dante;
                case 8:
                    if (!Options.Options.SupportsBridgeDevices)
                    {
                        return HcDeviceType.Unidentified;
                    }
                    return HcDeviceType.Aravis;
                case 15:
                    if (!Options.Options.SupportsBridgeDevices)
                    {
                        return HcDeviceType.Unidentified;
                    }
                    return HcDeviceType.LiveDante;
                default:
                    return HcDeviceType.Unidentified;
            }
        }

        private static SampleRate ToSampleRate(int sampleRateValue, int bkPort)
        {
            SampleRate sampleRate;
            // The raw integer is cast to OutlineManager and looked up in the table. An unmapped
            // value fails here.
            if (!((OutlineManager)sampleRateValue).PublishAssistant(out sampleRate))
            {
                sTracer.TraceEvent(TraceEventType.Error, 0, "Received unsupported raw Blacklight II Bridge sample rate {0}.", sampleRateValue);
                // An unknown rate is traced and replaced with UNDEFINED, so the port record is
                // still applied.
                return SampleRate.SAMPLE_RATE_UNDEFINED;
            }

            sTracer.TraceEvent(TraceEventType.Information, 0, "Received sample rate {0} for Blacklight II Bridge on port {1}.", sampleRate, bkPort);
            return sampleRate;
        }

        /// <summary>
        /// Called to announce that the HC device status for a Brooklyn port/redundancy rank pair has changed.
        /// </summary>
        /// <param name="rank">The redundancy rank of the DLCB card addressed by this Blacklight module</param>
        /// <param name="bkPort">The Brooklyn port number</param>
        private void AnnounceDeviceStatusChanged(RedundancyRank rank, int bkPort)
        {
            // The event carries only the rank and port, and handlers read the new state back
            // through GenerateToolbar.
            activeOutput?.Invoke(this, new DomainService.ConnectionStream(rank, bkPort));
        }
        #endregion

        #region private data members
        /// <summary>
        /// Nothing is added after construction, so lookups act on a fixed set of keys.
        /// </summary>
        private readonly Dictionary<DomainService.ReferenceCollection, BookmarkTree> deviceStatuses;
        private readonly int portCount;
        private readonly int[] portNumbers;

        private static readonly SeverityTraceSource sTracer = new SeverityTraceSource("HcDeviceStatusPushHandler", SourceLevels.Verbose);
        #endregion
    }
}

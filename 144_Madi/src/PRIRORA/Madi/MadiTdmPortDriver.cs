/*
 * Defines the MADI protocol, a streaming-slot allocator and a sync-source monitor.
 * MadiCommunicationsProtocol is a lazily created singleton that gives channel counts per signal
 * and sample rate, and it builds online connections classified as "MADI". The allocator uses that
 * singleton. It gives metering a fixed slot and gives audio the lowest slot the stream has not yet
 * used, with slots counted at 48 kHz. The monitor snapshots the port drivers, reports the fitted
 * ports as 1-based numbers and raises its change event whenever any port's fitted state changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.Severity;
using PRIRORA.BulkIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.Madi
{
    /// <summary>
    /// Singleton provides an CommunicationsProtocol to drivers implementing MADI.
    /// </summary>
    public class MadiCommunicationsProtocol : TdmCommunicationsProtocol
    {        
        /// <summary>
        /// Used both as the protocol name and as the connection classification.
        /// </summary>
        public const string Title = "MADI";

        /// <summary>
        /// Lazy&lt;T&gt; without a factory method needs a public parameterless constructor.
        /// </summary>
        public MadiCommunicationsProtocol() : base(Title) { }

        /// <summary>
        /// Lazy Singleton pattern implementation.
        /// </summary>
        static readonly Lazy<MadiCommunicationsProtocol> lazyInstance = new Lazy<MadiCommunicationsProtocol>();

        /// <summary>
        /// Lazy&lt;T&gt; in its default mode creates the instance once, even if several threads
        /// call this at the same time.
        /// </summary>
        public static MadiCommunicationsProtocol Instance
        {
            get
            {
                return lazyInstance.Value;
            }
        }

        /// <summary>
        /// Channel counts per signal type. Audio halves from 64 to 32 channels above 48 kHz, up to
        /// 96 kHz.
        /// </summary>
        public override int GetChannelCount(int sampleRateHz, Signals signal)
        {
            switch (signal)
            {
                case Signals.None:
                    return 0;
                case Signals.Metering:
                    return 32;
                case Signals.Audio:
                    if (sampleRateHz <= 48000)
                    {
                        return 64;
                    }
                    if (sampleRateHz <= 96000)
                    {
                        return 32;
                    }
                    // Rates above 96 kHz, for example 192000, carry no audio channels.
                    return 0;
                case Signals.Data:
                    return 16;
                case Signals.Control:
                    return 16;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// A single classification instance is shared by all MADI connections.
        /// </summary>
        private static readonly PRIRORA.SolraLor.Connections.Classification classification = new PRIRORA.SolraLor.Connections.Classification(Title);

        public override Connection BuildConnection(ConnectionID id, RedundancyRank redundancy = RedundancyRank.Main)
        {
            var connection = new Connection(id, classification, SupportedSignals, redundancy);
            // Connections are reported online as soon as they are built.
            connection.NetStatus = NetworkStatus.Online;
            return connection;
        }

    }

    [Export(typeof(IAllocatesStreamingResources))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class MadiStreamingResourcesAllocator : IAllocatesStreamingResources
    {
        readonly MadiCommunicationsProtocol protocol;

        private const int SlotsPerTdmFrame = 1;

        /// <summary>
        /// Fixed, so the audio slot range is always 0–63 whatever rate the stream actually uses.
        /// </summary>
        private const int AllocationSampleRateHz = 48000;

        private MadiStreamingResourcesAllocator()
        {
            protocol = MadiCommunicationsProtocol.Instance;
        }

        #region IAllocatesStreamingResources Members

        CommunicationsProtocol IAllocatesStreamingResources.Protocol { get { return protocol; } }

        /// <summary>
        /// Rejects a null specification or one that already has a slot. Audio is handled by the
        /// slot search, metering gets its fixed slot, and any other signal throws.
        /// </summary>
        bool IAllocatesStreamingResources.AllocateForOriginStream(StreamingResourceSpecification streamingResourceSpecification, Address location)
        {
            if (streamingResourceSpecification == null || streamingResourceSpecification.SlotHasBeenAllocated)
            {
                throw new ArgumentException("Invalid specification", "streamingResourceSpecification");
            }

            switch (streamingResourceSpecification.Signal)
            {
                case Signals.Metering: 
                    //Sync is always at pos 1
                    streamingResourceSpecification.Slot = 1;
                    return true;
                case Signals.Audio:
                    return AllocateAudioSlot(streamingResourceSpecification);
                default :
                    throw new NotSupportedException("Signal type " + streamingResourceSpecification.Signal.ToString() + " not supported on MADI.");
            }
        }

        /// <summary>
        /// Through streams are never allocated on MADI.
        /// </summary>
        bool IAllocatesStreamingResources.AllocateForThroughStream(StreamingResourceSpecification streamingResourceSpecification, IStreamsOut stream)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Allocate an Audio slot: the first audio slot that the stream does not
        /// already use on its connection.
        /// </summary>
        /// <param name="allocationSpecifier">The specification whose slot is to be allocated.</param>
        /// <returns>False if the slots allocated on the connection could not be determined or none is free.</returns>
        public bool AllocateAudioSlot(StreamingResourceSpecification allocationSpecifier)
        {
            PriroraAssert.Assert(allocationSpecifier != null, "AllocateAudioSlot: allocationSpecifier is null");

            // At 48000 Hz this is 64, which is the exclusive upper bound of the slot range.
            var maxStreamId = protocol.GetChannelCount(AllocationSampleRateHz, Signals.Audio);

            var stream = allocationSpecifier.Node;
            var connection = allocationSpecifier.TxConnection;
            var streamSlots = stream.GetSlotsAllocatedOnConnection(connection);
            // If the stream cannot report its slots on this connection, nothing is allocated.
            if(streamSlots == null)
            {
                return false;
            }
            // First free slot in 0..63. If all 64 are taken, no slot is set and false is
            // returned.
            var freeSlots = Enumerable.Range(0, maxStreamId).Select(x => (short)x).Except(streamSlots).ToArray();
            if (freeSlots.Length == 0)
            {
                return false;
            }
            // Range is ascending and Except keeps that order, so the lowest free slot is chosen.
            // For example, used slots {0, 1, 3} give slot 2.
            allocationSpecifier.Slot = freeSlots[0];

            return true;
        }

        #endregion

    }

    /// <summary>
    /// Publishes the fitted MADI ports as available sync sources.
    /// </summary>
    public sealed class MadiSyncSourcesMonitor : IProvidesResourceAvailability<int>
    {
        private readonly MadiPortDriver[] fittedPortsReadOnly;

        public MadiSyncSourcesMonitor(IEnumerable<MadiPortDriver> madiPorts)
        {
            // Snapshot of the ports. Ports added to the source later are neither reported nor
            // watched. A null argument makes ToArray throw ArgumentNullException.
            fittedPortsReadOnly = madiPorts.ToArray();
            foreach (var madiPort in fittedPortsReadOnly)
            {
                madiPort.IsFittedChanged += UpdateStub;
            }
        }

        /// <summary>
        /// Any fitted-state change on any watched port is forwarded as a change in resource
        /// availability.
        /// </summary>
        private void UpdateStub(object sender, EventArgs e)
        {
            InsertEmulator();
        }
        
        public IEnumerable<int> AvailableResources
        {
            get
            {
                // The query runs again on each enumeration, so it reflects the current IsFitted
                // values. For example, fitted ports with IndexInRange 0 and 2 yield 1 and 3.
                return fittedPortsReadOnly.Where(madiPortDriver => madiPortDriver.IsFitted).Select(madiPortDriver => madiPortDriver.IndexInRange+1);
            }
        }

        public Dictionary<int, IProvidesResourceAvailability<int>> AvailableSecondaryResources
        {
            // Callers receive null, not an empty dictionary.
            get { return null; }
        }

        public event EventHandler ResourceAvailabilityChanged;


        private void InsertEmulator()
        {
            // The local copy keeps a handler that unsubscribes between the check and the call from
            // causing a null invocation.
            var handler = ResourceAvailabilityChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

    }
   
}

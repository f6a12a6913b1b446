/*
 * Manages one MADI connector's fixed block of 64 input and 64 output slots and connects the first
 * N slots of each block to consecutive TDM slots. CreateRange builds the connectors and pairs each
 * connector index with the lock and redundancy status index at the same position and with that
 * index's IO memory controller. Each constructor registers its instance in a static registry keyed
 * by Index, which Get reads. When the scheme is InterleavedPorts, the constructor and every
 * sample-rate change derive the connection count and the starting slot from the current sample
 * rate. A mutex guards ConnectedIOCount and the connect loops, and ConnectedIOChanged is raised
 * after that lock is released.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.DspIO;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.BulkIO
{
    public class MadiConnector
    {
        public const int MaxIOSlotsPerConnector = 64;

        /// <summary>
        /// One trace source is shared by all connectors.
        /// </summary>
        private static readonly TraceSource Trace = new SeverityTraceSource("BulkIO.MadiConnector");

        private readonly object mutex = new object();

        private readonly IndexedIORange ioRange;

        /// <summary>
        /// Static registry of every constructed connector, keyed by Index. No lock guards it.
        /// </summary>
        private static readonly Dictionary<int, MadiConnector> MadiConnectors = new Dictionary<int, MadiConnector>();

        private EventHandler connectedIOChanged;

        private TdmScheme tdmScheme;

        private readonly int lockStatusIndex;

        private readonly int redundancyStatusIndex;

        private MadiConnector(
            IHasIndexedIO indexedIOHost,
            SampleRateStatus sampleRateStatus,
            MemoryController memoryController, TdmScheme tdmScheme, int lockStatusIndex, int redundancyStatusIndex
        )
        {
            PriroraAssert.Assert(memoryController != null, "memoryController != null");
            PriroraAssert.Assert(indexedIOHost != null, "indexedIOHost != null");
            PriroraAssert.Assert(sampleRateStatus != null, "sampleRateStatus != null");

            this.SampleRateStatus = sampleRateStatus;
            // MemoryController must be assigned before the slot range is computed, because Index
            // is read from it.
            this.MemoryController = memoryController;
            this.tdmScheme = tdmScheme;
            this.lockStatusIndex = lockStatusIndex;
            this.redundancyStatusIndex = redundancyStatusIndex;

            // Each connector owns its own block of slots. For example, Index 2 gives slots 128 to
            // 191.
            var ioStartIndex = Index * MaxIOSlotsPerConnector;
            this.ioRange = new IndexedIORange(indexedIOHost, ioStartIndex, MaxIOSlotsPerConnector);
            
            RoutableDspCardInput.Allocate(this.ioRange.Inputs);
            RoutableDspCardOutput.Allocate(this.ioRange.Outputs);

            SampleRateStatus.SampleRateChanged += this.OnSampleRateChanged;

            // With InterleavedPorts, this asserts that a sample rate is already known when the
            // connector is constructed.
            InsertEmulator();

            // If a connector with the same Index already exists, Add throws.
            MadiConnectors.Add(Index, this);
        }

        public SampleRateStatus SampleRateStatus { get; }

        public MemoryController MemoryController { get; }

        public int Index => MemoryController.Index;

        public int LockStatusIndex => lockStatusIndex;

        public int RedundancyStatusIndex => redundancyStatusIndex;

        /// <summary>
        /// Tx and Rx indices interleave per connector. For example, Index 3 gives Tx 6 and Rx 7.
        /// </summary>
        public int TxIndex => Index * 2;

        public int RxIndex => Index * 2 + 1;

        public RoutableDspCardInput[] AllRoutableInputs => ioRange.Inputs.Select(RoutableDspCardInput.Get).ToArray();

        public RoutableDspCardOutput[] AllRoutableOutputs => ioRange.Outputs.Select(RoutableDspCardOutput.Get).ToArray();

        public ushort ConnectedIOCount { get; private set; }

        /// <summary>
        /// Configures the connections.
        /// </summary>
        public void ConfigureConnectionsToTdmSlots(ushort connectedIoCount, int startingIndexForTdmSlotsSelection)
        {
            // The count may not exceed the 64 slots owned by the connector.
            PriroraAssert.Assert(connectedIoCount <= MaxIOSlotsPerConnector, "connectedIoCount <= MaxIOSlotsPerConnector");
            lock (mutex)
            {
                this.ConnectedIOCount = connectedIoCount;
                Trace.TraceEvent(
                    TraceEventType.Information, 0,
                    "ConfigureConnectionsToTdmSlots at TDM slot {0} for index {1} ({2} connected).",
                    startingIndexForTdmSlotsSelection, Index, this.ConnectedIOCount);
                // Inputs and outputs start from the same TDM slot, so input k and output k connect
                // to the same TDM index.
                this.UpdateConnections(ioRange.Inputs, startingIndexForTdmSlotsSelection);
                this.UpdateConnections(ioRange.Outputs, startingIndexForTdmSlotsSelection);
            }

            // Raised outside the lock, so handlers do not run while the mutex is held.
            OnConnectedIOChanged();
        }

        public void ConfigureConnectionsToTdmSlots()
        {
            var sampleRate = SampleRateStatus.SampleRate;
            PriroraAssert.Assert(sampleRate.HasValue);

            // Throws if the sample rate is unknown, once the assertion above has been passed.
            var count = sampleRate.Value.MadiConnectionChannelCount();
            // Connectors sit back to back in TDM space. For example, with a count of 56, connector
            // 2 starts at slot 112.
            var startingTdmIndex = Index * count;
            
            ConfigureConnectionsToTdmSlots(count, startingTdmIndex);
        }

        private void UpdateConnections(IEnumerable<CoreIO> io, int startingIndexForTdmSlotsSelection)
        {
            PriroraAssert.Assert(io != null, "io != null");
            using (var e = io.GetEnumerator())
            {
                var tdmIndex = startingIndexForTdmSlotsSelection;
                // The while loop below reuses the same enumerator and continues past the slots
                // taken here. For example, with 56 connected slots, slots 0 to 55 get TDM indices
                // start to start+55 and slots 56 to 63 are disconnected.
                foreach (var coreIo in e.Take(this.ConnectedIOCount))
                {
                    coreIo.Connect(tdmIndex++);
                }

                while (e.MoveNext()) e.Current.Disconnect();
            }
        }

        public void SetTdmScheme(TdmScheme tdmScheme)
        {
            // Only stores the scheme and does not reconfigure anything. The new scheme takes
            // effect the next time the sample rate changes.
            this.tdmScheme = tdmScheme;
        }

        public void DisconnectFromTdmSlots()
        {
            // Disconnects all 128 slots without taking the mutex, changing ConnectedIOCount or
            // raising ConnectedIOChanged. Because the count is unchanged, the Connected*
            // properties still report the old slots.
            foreach (var io in Enumerables.Flatten(new IEnumerable<CoreIO>[] { ioRange.Inputs, ioRange.Outputs }))
            {
                io.Disconnect();
            }
        }

        public RoutableDspCardInput[] ConnectedRoutableInputs
        {
            get
            {
                lock (mutex)
                {
                    // The snapshot is taken under the lock, so it matches a single
                    // ConnectedIOCount value.
                    return ioRange.Inputs.Take(this.ConnectedIOCount).Select(RoutableDspCardInput.Get).ToArray();
                }
            }
        }

        public RoutableDspCardOutput[] ConnectedRoutableOutputs
        {
            get
            {
                lock (mutex)
                {
                    return ioRange.Outputs.Take(this.ConnectedIOCount).Select(RoutableDspCardOutput.Get).ToArray();
                }
            }
        }

        public static MadiConnector[] CreateRange(
            IEnumerable<int> madiConnectorIndices,
            IEnumerable<int> lockStatusIndices, IEnumerable<int> redundancyStatusIndices,
            SampleRateStatus sampleRateStatus,
            IHasMemoryControllers memoryControllers, IHasIndexedIO indexedIO,
            TdmScheme tdmScheme = TdmScheme.InterleavedPorts)
        {
            PriroraAssert.Assert(madiConnectorIndices != null, "madiConnectorIndices != null");
            PriroraAssert.Assert(lockStatusIndices != null, "lockStatusIndices != null");
            PriroraAssert.Assert(redundancyStatusIndices != null, "redundancyStatusIndices != null");
            PriroraAssert.Assert(memoryControllers != null, "memoryControllers != null");
            PriroraAssert.Assert(indexedIO != null, "indexedIO != null");
            PriroraAssert.Assert(sampleRateStatus != null, "sampleRateStatus != null");

            // ToArray forces every connector to be constructed and registered right away, rather
            // than deferring that to a later enumeration.
            return madiConnectorIndices.Select((x, i) =>
            {
                // Entry i of each status sequence belongs to connector i, so these sequences must
                // be at least as long as the index sequence. Otherwise ElementAt throws.
                var lock_status_index = lockStatusIndices.ElementAt(i);
                var redundancy_status_index = redundancyStatusIndices.ElementAt(i);

                // The new connector's Index, which is the registry key and the slot offset, comes
                // from the controller returned here.
                var memory_controller = memoryControllers.GetIOMemoryController(x);

                return new MadiConnector(indexedIO, sampleRateStatus,
                    memory_controller, tdmScheme, lock_status_index, redundancy_status_index);
            }).ToArray();
        }

        public static MadiConnector Get(int index)
        {
            // Returns null when no connector has registered that index.
            return MadiConnectors.ContainsKey(index) ? MadiConnectors[index] : null;
        }


        // ------------------------------------------------------------------------
        // Event Generation
        // ------------------------------------------------------------------------

        //
        // connectedIOChanged Event
        //
        // Dispatch

        public event EventHandler ConnectedIOChanged
        {
            add
            {
                // Lock-free subscription: combine with the current delegate, publish it only if
                // the field is unchanged, and retry otherwise.
                EventHandler handler = this.connectedIOChanged;
                EventHandler expected;
                do
                {
                    expected = handler;
                    EventHandler handler_ = (EventHandler)Delegate.Combine(
                        expected, value);

                    // CompareExchange returns the value it found. A mismatch means another thread
                    // changed the field first, so the loop retries with that value.
                    handler = Interlocked.CompareExchange<EventHandler>(
                        ref this.connectedIOChanged, handler_, expected);

                } while (handler != expected);
            }

            remove
            {
                EventHandler handler = this.connectedIOChanged;
                EventHandler expected;
                do
                {
                    expected = handler;
                    // Delegate.Remove returns the delegate unchanged when value was never
                    // subscribed, so the swap still succeeds.
                    EventHandler handler_ = (EventHandler)Delegate.Remove(
                        expected, value);

                    handler = Interlocked.CompareExchange<EventHandler>(
                        ref this.connectedIOChanged, handler_, expected);

                } while (handler != expected);
            }


        }

        // OnEvent

        private void OnConnectedIOChanged()
        {
            // The field is read once, so a concurrent unsubscribe cannot null it between the check
            // and the call. When there are no subscribers, nothing happens.
            connectedIOChanged?.Invoke(this, EventArgs.Empty);
        }


        private void OnSampleRateChanged(object sender, SampleRateEventArgs args)
        {
            // Reconnects using the channel count for the new rate, but only under
            // InterleavedPorts.
            InsertEmulator();
         }

        private void InsertEmulator()
        {
            // Under any other scheme the connections are left as they are for the caller to
            // configure.
            if (tdmScheme != TdmScheme.InterleavedPorts)
            {
                return;
            }

            var sampleRate = SampleRateStatus.SampleRate;
            PriroraAssert.Assert(sampleRate.HasValue);

            var count = sampleRate.Value.MadiConnectionChannelCount();
            var startingTdmIndex = Index * count;

            ConfigureConnectionsToTdmSlots(count, startingTdmIndex);
        }
    }
}

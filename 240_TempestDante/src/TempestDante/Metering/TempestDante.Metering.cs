/*
 * Keeps the bookkeeping for Dante metering. A shared registry gives each slot range a set of free
 * mapping numbers and keeps two indexes that must agree. A per-device table holds metering clients
 * and replaces its arrays on every change. A thin wrapper sends Tx-channel subscribe and
 * unsubscribe requests by device name and only traces the outcome. A shared cache registers one
 * fixed metering profile when it is built. The registry and the cache are MEF parts with shared
 * creation, so a container hands out one instance of each.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestDante.Metering;

namespace TempestDante.Metering
{
    /// <summary>
    /// Holds the one trace source for this namespace; MeteringSubscriber reads it into its own
    /// static field.
    /// </summary>
    internal static class MeteringTrace
    {
        /// <summary>
        /// Trace source for the Metering namespace.
        /// </summary>
        public static readonly SeverityTraceSource Source = new SeverityTraceSource("TempestDante.Metering");
    }

    /// <summary>
    /// Maintains a mapping from slot ranges to the mapping numbers allocated to them.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class MappingNumberRegistry
    {
        /// <summary>
        /// Guards both dictionaries: Allocate, Free and Clear take the write lock and GetNumbers
        /// takes the read lock, so readers never see one index updated without the other.
        /// </summary>
        readonly ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Reverse index from each number in use to its range; its keys are what Allocate checks
        /// when it looks for free numbers.
        /// </summary>
        readonly Dictionary<int, SlotRange> rangesByNumber = new Dictionary<int, SlotRange>();

        /// <summary>
        /// Forward index; every number in a stored array should also be a key in rangesByNumber
        /// that points back to the same range.
        /// </summary>
        readonly Dictionary<SlotRange, int[]> numbersByRange = new Dictionary<SlotRange, int[]>();

        /// <summary>
        /// Private constructor for MEF composition only.
        /// </summary>
        [ImportingConstructor]
        MappingNumberRegistry()
        {
        }

        /// <summary>
        /// Allocates free mapping numbers for a range.
        /// </summary>
        /// <param name="range">The range to allocate.</param>
        public bool Allocate(SlotRange range)
        {
            // With a Count of zero the loop never runs, and an empty array is stored and true is
            // returned.
            var count = range.Count;

            var numbers = new int[count];

            // The search restarts at 1 on every call and only moves upward, so gaps are filled
            // first and the numbers come out ascending. Example: with 1, 2 and 4 taken, a range of
            // two gets 3 and 5.
            var candidate = MappingNumber.First();

            this.rwLock.EnterWriteLock();
            try
            {
                for (var index = 0; index < count; index++)
                {
                    // The number just assigned is added to rangesByNumber, so on the next index
                    // this check is true at once and moves past it.
                    while (this.rangesByNumber.ContainsKey(candidate))
                    {
                        ++candidate;

                        // Running past Max returns false with the write lock released by finally,
                        // after numbers already added to rangesByNumber for this range are removed,
                        // and numbersByRange and range.Numbers are not set.
                        if (!candidate.IsValid())
                        {
                            for (var taken = 0; taken < index; taken++)
                                this.rangesByNumber.Remove(numbers[taken]);
                            return false;
                        }
                    }

                    numbers[index] = candidate;
                    this.rangesByNumber[candidate] = range;
                }

                // If the same range is allocated again, its array is replaced here while its
                // earlier numbers stay keyed in rangesByNumber.
                this.numbersByRange[range] = numbers;
                // Numbers on the range are set only after every number was found, still under the
                // write lock.
                range.Numbers = numbers;
            }
            finally
            {
                this.rwLock.ExitWriteLock();
            }

            return true;
        }

        /// <summary>
        /// Frees the mapping #s associated with the specified range.
        /// </summary>
        /// <param name="range">The range to free.</param>
        public bool Free(SlotRange range)
        {
            this.rwLock.EnterWriteLock();
            try
            {
                int[] numbers;
                // A range that was never allocated, or was already freed, returns false and
                // changes nothing.
                if (!numbersByRange.TryGetValue(range, out numbers))
                    return false;

                foreach (var number in numbers)
                    rangesByNumber.Remove(number);

                numbersByRange.Remove(range);
                // Resets the range's own view so it no longer reports numbers that may now go to
                // another range.
                range.Numbers = Enumerable.Empty<int>();
            }
            finally
            {
                this.rwLock.ExitWriteLock();
            }

            return true;
        }

        /// <summary>
        /// Clears the registered data.
        /// </summary>
        public void Clear()
        {
            // Empties both indexes only; range objects keep whatever Numbers they were last given.
            rwLock.EnterWriteLock();
            try
            {
                rangesByNumber.Clear();
                numbersByRange.Clear();
            }
            finally
            {
                rwLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Gets the mapping numbers allocated to a range, if any.
        /// </summary>
        /// <param name="range">The range for which to get the numbers.</param>
        public int[] GetNumbers(SlotRange range)
        {
            this.rwLock.EnterReadLock();
            try
            {
                int[] numbers;
                // Returns the stored array itself, not a copy, or null when the range has no
                // allocation.
                return numbersByRange.TryGetValue(range, out numbers) ? numbers : null;
            }
            finally
            {
                this.rwLock.ExitReadLock();
            }
        }
    }

    /// <summary>
    /// Valid mapping numbers run from 1 to Max (0x1FFF, 8191); 0 is the invalid marker.
    /// </summary>
    internal static class MappingNumber
    {
        public const int Invalid = 0x0000;
        public const int Max = 0x1FFF;
        
        public static int First()
        {
            return 1;
        }

        /// <summary>
        /// Extension form lets Allocate write candidate.IsValid(); a value is rejected when it is 0
        /// or above Max.
        /// </summary>
        public static bool IsValid(this int number)
        {
            return number != 0x0000 && !(number > Max);
        }
    }

    /// <summary>
    /// Arrays are replaced instead of edited, so an array returned by GetClients or GetAllClients
    /// does not change under a caller when clients are added or removed later.
    /// </summary>
    internal class DeviceClients
    {
        readonly object sync = new object();
        readonly Dictionary<DeviceId, MeteringClient[]> clientsByDevice = new Dictionary<DeviceId, MeteringClient[]>();
        
        /// <summary>
        /// Returns false if this exact instance is already registered under any device.
        /// isFirstForDevice is true only when the device had no entry yet. A null DeviceId throws
        /// before the lock is taken.
        /// </summary>
        public bool Add(MeteringClient client, out bool isFirstForDevice)
        {
            isFirstForDevice = false;

            var device = client.DeviceId;

            if (device == null)
                throw new ArgumentException("Client specifies a null device.", "client");

            lock (this.sync)
            {
                // Contains compares by reference across all devices, so one instance appears in at
                // most one device list.
                if (Contains(client))
                    return false;

                MeteringClient[] clients;
                if (this.clientsByDevice.TryGetValue(device, out clients))
                {
                    var clientList = clients.ToList();
                    clientList.Add(client);
                    this.clientsByDevice[device] = clientList.ToArray();
                }
                else
                {
                    this.clientsByDevice[device] = new[] { client };
                    isFirstForDevice = true;
                }
            }

            return true;
        }

        public bool Remove(MeteringClient client, out bool wasLastForDevice)
        {
            wasLastForDevice = false;

            lock (this.sync)
            {
                // Scans every device list. When the client is not found, FirstOrDefault yields a
                // default pair whose key is null, which is what the next check detects.
                var kvp = this.clientsByDevice.FirstOrDefault(pair => pair.Value.Contains(client));

                var address = kvp.Key;

                if (address == null)
                    return false;

                // A device whose only client is removed loses its entry altogether and
                // wasLastForDevice is set; otherwise a copy without the client replaces the array.
                if (kvp.Value.Length == 1)
                {
                    this.clientsByDevice.Remove(address);
                    wasLastForDevice = true;
                }
                else
                {
                    var clientsList = kvp.Value.ToList();
                    clientsList.Remove(client);
                    this.clientsByDevice[address] = clientsList.ToArray();
                }
            }

            return true;
        }

        public MeteringClient[] RemoveAll()
        {
            lock (sync)
            {
                // Flattens every list into one array and then empties the table inside the same
                // lock, so no client is added between the read and the clear.
                var clients = clientsByDevice.SelectMany(pair => pair.Value).Distinct().ToArray();
                
                clientsByDevice.Clear();
                return clients;
            }
        }

        /// <summary>
        /// Returns the device's array or null when it has none, and drops the entry without
        /// touching the clients.
        /// </summary>
        internal MeteringClient[] RemoveDevice(DeviceId device)
        {
            lock (this.sync)
            {
                MeteringClient[] clients;
                if (!clientsByDevice.TryGetValue(device, out clients))
                    return null;

                clientsByDevice.Remove(device);
                
                return clients;
            }
        }

        internal MeteringClient[] GetClients(DeviceId device)
        {
            lock (this.sync)
            {
                MeteringClient[] clients;
                if (clientsByDevice.TryGetValue(device, out clients))
                    return clients;
            }

            return null;
        }

        /// <summary>
        /// Returns null instead of an empty array when no clients are registered.
        /// </summary>
        internal MeteringClient[] GetAllClients()
        {
            lock (sync)
            {
                var clients = clientsByDevice.SelectMany(pair => pair.Value).ToArray();
                if (clients.Length != 0) return clients;
            }

            return null;
        }

        bool Contains(MeteringClient client)
        {
            return clientsByDevice.Values.SelectMany(clients => clients).Any(other => ReferenceEquals(other, client));
        }

        /// <summary>
        /// Clears every registration under the lock.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            lock (this.sync)
            {
                clientsByDevice.Clear();
            }
        }
    }

    class MeteringSubscriber : IDisposable
    {
        ChannelsSubscriber subscriber;

        public MeteringSubscriber(ChannelsSubscriber subscriber)
        {
            this.subscriber = subscriber;
        }

        static readonly TraceSource traceSource = MeteringTrace.Source;
        
        public void Subscribe(string deviceName)
        {
            // Copying the field to a local means a Dispose on another thread after the null check
            // cannot leave this method calling through a null reference.
            var subscriber = this.subscriber;
            
            if (subscriber == null)
                throw new ObjectDisposedException("Subscriber");

            // Every request targets the device's Tx channels, and the callback only writes a trace
            // line.
            var request = CreateRequest(deviceName, OnSubscribed);

            subscriber.Subscribe(request);
        }

        public void Unsubscribe(string deviceName)
        {
            var subscriber = this.subscriber;
            
            if (subscriber == null)
                throw new ObjectDisposedException("Subscriber");

            var request = CreateRequest(deviceName, OnUnsubscribed);

            subscriber.Unsubscribe(request);
        }

        /// <summary>
        /// Success is traced as Information and failure as Error; nothing else reacts to the
        /// result.
        /// </summary>
        static void OnSubscribed(SubscriptionRequest request)
        {
            if (request.WasSuccessful)
                traceSource.TraceEvent(TraceEventType.Information, 0, "Subscriber: Successfully subscribed to metering on {0}.", request.DeviceName);
            else
                traceSource.TraceEvent(TraceEventType.Error, 0, "Subscriber: Failed to subscribe to metering on {0}.", request.DeviceName);
        }

        static void OnUnsubscribed(SubscriptionRequest request)
        {
            if (request.WasSuccessful)
                traceSource.TraceEvent(TraceEventType.Information, 0, "Subscriber: Successfully unsubscribed from metering on {0}.", request.DeviceName);
            else
                traceSource.TraceEvent(TraceEventType.Error, 0, "Subscriber: Failed to unsubscribe from metering on {0}.", request.DeviceName);
        }

        static SubscriptionRequest CreateRequest(string deviceName, RequestCallback<SubscriptionRequest> callback)
        {
            return new SubscriptionRequest(ChannelType.Tx, deviceName) {Callback = callback};
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only drops the reference and does not dispose the ChannelsSubscriber. Later Subscribe or
        /// Unsubscribe calls throw ObjectDisposedException.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (!disposing)
                return;
            subscriber = null;
        }
    }

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class DanteMeterCache
    {
        public const MeterDomain Domain = MeterDomain.Dante;
        public const short Stream = 1;
        public const int MaxSlots = 0x2000;

        /// <summary>
        /// Static, so every instance registers the same profile object. Signals are mono, and
        /// overloads are latched.
        /// </summary>
        static readonly MeteringProfile profile = new MeteringProfile
            (
            Domain,
            Stream,
            MaxSlots
            )
        {
            SignalFormat = SignalFormat.Mono,
            LatchOverloads = true
        };
        readonly MeterValuesCache cache;

        [ImportingConstructor]
        DanteMeterCache()
        {
            // Registration happens during construction, so Cache is usable as soon as MEF has
            // created the shared instance.
            cache = MeterSlots.RegisterMetering(profile);
        }

        public MeterValuesCache Cache
        {
            get
            {
                return cache;
            }
        }
    }
}

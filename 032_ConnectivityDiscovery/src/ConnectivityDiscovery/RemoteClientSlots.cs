namespace PRIRORA.ConnectivityDiscoveryLib
{
    using PRIRORA.NetworkAuthentication;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Diagnostics;

    using PRIRORA.Severity;

    /// <summary>
    /// This class manages the assignment of IP addresses in the client discovery slots
    /// to clients. This is normally managed by the connectivity (Connectivity_Discovery) addin.
    /// </summary>
    public class RemoteClientSlots
    {
        /// <summary>
        /// Trace source instance.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("RemoteClientSlots", SourceLevels.Warning);

        /// <summary>
        /// Synchroniser.
        /// </summary>
        private readonly object syncObject = new object();

        /// <summary>
        /// Array of slot addresses
        /// </summary>
        private readonly string[] slots;

        /// <summary>
        /// Max number of client slots
        /// </summary>
        private readonly int numberSlots;

        /// <summary>
        /// Initializes a new instance of the <see cref="RemoteClientSlots"/> class.
        /// </summary>
        /// <param name="numberSlots">The number slots.</param>
        public RemoteClientSlots(int numberSlots)
        {
            // Store the no of client slots
            this.numberSlots = numberSlots;

            // Slot numbers run from 1 to numberSlots and index 0 is never used, so an IndexOf
            // result of 0 or below means "not assigned". For example, 4 slots give an array of
            // length 5.
            this.slots = new string[this.numberSlots + 1];
        }

        /// <summary>
        /// Occurs when a client slot is assigned to present address.
        /// </summary>
        public event EventHandler<RemoteClientSlotDataEventArgs> ClientSlotAssignmentAdded;

        /// <summary>
        /// Occurs when client slot is vacated.
        /// </summary>
        public event EventHandler<RemoteClientSlotDataEventArgs> ClientSlotAssignmentRemoved;

        /// <summary>
        /// Gets the hosts slot.
        /// </summary>
        /// <param name="hostName">Hostname to query.</param>
        /// <returns>The slot, or null if the host has none.</returns>
        public int? GetSlotForClientIpAddress(string hostName)
        {
            lock (this.syncObject)
            {
                // A null hostName would match every empty slot. Index 0 is always null, so in that
                // case the result is 0, which is reported as null.
                var entryId = Array.IndexOf(this.slots, hostName);

                return entryId > 0 ? entryId : (int?)null;
            }
        }

        /// <summary>
        /// Gets the vacant slots.
        /// </summary>
        /// <returns>The numbers of the vacant slots.</returns>
        public List<int> GetFreeSlots()
        {
            var vacantSlots = new List<int>();

            lock (this.syncObject)
            {
                // Only slots 1 to numberSlots are scanned; index 0 is never reported.
                for (int i = 1; i <= this.numberSlots; i++)
                {
                    if (string.IsNullOrWhiteSpace(this.slots[i]))
                    {
                        vacantSlots.Add(i);
                    }
                }
            }

            return vacantSlots;
        }

        /// <summary>
        /// Gets the ip address assigned to given slot
        /// </summary>
        /// <param name="index">The identifier.</param>
        /// <returns>The ip address, or null.</returns>
        public string GetIpAddressforSlot(int index)
        {
            var ipAddress = (string)null;
            lock (this.syncObject)
            {
                // An index out of range gives null, the same result as a slot that is empty.
                if (this.IsValidSlot(index))
                {
                    ipAddress = this.slots[index];
                }
            }

            return ipAddress;
        }

        /// <summary>
        /// Updates the client slot data, and raises events if there are changes to the
        /// client assignment to slots.
        /// </summary>
        /// <param name="validConnections">The valid connections.</param>
        public void UpdateClientSlotData(IEnumerable<AuthenticatingSubscriberInformation> validConnections)
        {
            // validConnections is enumerated once here and then again, once for each assigned
            // address, further down, so it must give the same items each time it is read.
            lock (this.syncObject)
            {
                foreach (var subscriber in validConnections)
                {
                    try
                    {
                        // A subscriber with a blank address is logged and skipped; the loop
                        // carries on with the next one.
                        if (string.IsNullOrWhiteSpace(subscriber.IpAddress))
                        {
                            throw new NullReferenceException("NULL IP address");
                        }

                        trace.TraceEvent(TraceEventType.Information, 0, "UpdateClientSlotData: Processing client {0}", subscriber.IpAddress);
                        if (subscriber.ConnectionIndex.HasValue)
                        {
                            // Try to assign the given slot, 
                            // otherwise release any slot held by this address
                            if (this.IsValidSlot(subscriber.ConnectionIndex.Value))
                            {
                                this.TryAssignSlotToIpAddress(subscriber.ConnectionIndex.Value, subscriber.IpAddress);
                            }
                            else
                            {
                                // A connection index outside 1..numberSlots frees any slot already
                                // held by that address.
                                this.TryDeassignIpAddress(subscriber.IpAddress);
                            }
                        }
                        else
                        {
                            this.TryDeassignIpAddress(subscriber.IpAddress);
                        }
                    }
                    catch (Exception ex)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "UpdateClientSlotData threw {0}", ex);
                    }
                }
            }

            lock (this.syncObject)
            {
                // Called under the lock, so the slots cannot change while the list is built. Any
                // address that appears in none of validConnections is released afterwards.
                var assignedAddresses = this.GetAssignedAddresses();

                // For each assigned slot check to see if still valid, if not then remove
                foreach (var ipAddress in assignedAddresses)
                {
                    // With validConnections empty, every assigned slot is released and one vacated
                    // event is raised for each.
                    if (!validConnections.Any(s => ipAddress.Equals(s.IpAddress)))
                    {
                        trace.TraceEvent(TraceEventType.Information, 0, "UpdateClientSlotData: Removing dead client IP address {0}", ipAddress);
                        this.TryDeassignIpAddress(ipAddress);
                    }
                }
            }
        }

        /// <summary>
        /// Print this instance.
        /// </summary>
        internal void Print()
        {
            lock (this.syncObject)
            {
                for (int i = 1; i <= this.numberSlots; i++)
                {
                    Console.WriteLine("Slot {0} => {1}", i, string.IsNullOrWhiteSpace(this.slots[i]) ? "Not assigned" : this.slots[i]);
                }
            }
        }

        /// <summary>
        /// Gets the IP addresses currently assigned to slots.
        /// </summary>
        /// <returns>The assigned IP addresses.</returns>
        private List<string> GetAssignedAddresses()
        {
            // Holds no lock itself; whoever calls it decides whether slots must stay fixed while
            // it runs.
            var assignedAddresses = new List<string>();

            for (int i = 1; i <= this.numberSlots; i++)
            {
                if (!string.IsNullOrWhiteSpace(this.slots[i]))
                {
                    assignedAddresses.Add(this.slots[i]);
                }
            }

            return assignedAddresses;
        }

        /// <summary>
        /// Try's to assign IP address to a given slot.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="ipAddress">The ip address.</param>
        private void TryAssignSlotToIpAddress(int index, string ipAddress)
        {
            // Deal with the case where one IP address has
            // been assigned to two slots - double assignment not allowed.
            var doubleSet = this.slots.Contains(ipAddress);

            if (!doubleSet)
            {
                if (string.IsNullOrWhiteSpace(this.slots[index]))
                {
                    // Unassigned. We can assign the slot.
                    this.slots[index] = ipAddress;
                    trace.TraceEvent(TraceEventType.Information, 0, "TryAssignSlotToIpAddress Assigning slot {0} to {1}", index, ipAddress);

                    // Create the assignment announcement and fire event
                    var registration = new Registration(ipAddress, index);
                    // The event is raised while the slot lock is held, so a handler that waits on
                    // a lock held by another thread calling into this class can deadlock.
                    this.ClientSlotAssignmentAdded?.Invoke(this, new RemoteClientSlotDataEventArgs { Data = registration });
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "TryAssignSlotToIpAddress Cannot reassign slot {0}, already assigned to {1}", index, this.slots[index]);
                }
            }
            else
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "TryAssignSlotToIpAddress Cannot assign this IP address to new index {0}", index);
            }
        }

        /// <summary>
        /// Tries to remove the slot
        /// </summary>
        /// <param name="ipAddress">The ip address.</param>
        private void TryDeassignIpAddress(string ipAddress)
        {
            // Only the first slot found is cleared. Double assignment is rejected on the way in,
            // so an address never holds more than one slot.
            var slot = Array.IndexOf(this.slots, ipAddress);
            if (slot > 0)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "TryDeassignIpAddress De-assigning slot {0} from {1}", slot, ipAddress);

                this.slots[slot] = null;

                // Create the assignment announcement and fire event
                var registration = new Registration(ipAddress, slot);
                this.ClientSlotAssignmentRemoved?.Invoke(this, new RemoteClientSlotDataEventArgs { Data = registration });
            }
        }

        /// <summary>
        /// Is this a valid slot?
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>True if the slot is in range.</returns>
        private bool IsValidSlot(int index)
        {
            // Both bounds are inclusive: with 4 slots, 1 to 4 are valid and 0 and 5 are not.
            return index > 0 && index <= this.numberSlots;
        }

        /// <summary>
        /// Helper structure.
        /// </summary>
        public struct Registration
        {
            /// <summary>
            /// The ip address
            /// </summary>
            public readonly string IpAddress;

            /// <summary>
            /// The new index
            /// </summary>
            public readonly int Slot;

            /// <summary>
            /// Initialises a new instance of the <see cref="Registration" /> struct.
            /// </summary>
            /// <param name="ipAddress">The ip address.</param>
            /// <param name="index">The index.</param>
            public Registration(string ipAddress, int index)
            {
                this.IpAddress = ipAddress;
                this.Slot = index;
            }

            /// <summary>
            /// Determines whether this instance and another specified <see cref="T:System.Object" /> have the same value.
            /// </summary>
            /// <param name="obj">The object to compare.</param>
            /// <returns>
            /// true if <paramref name="obj" /> is a <see cref="Registration" /> and has the
            /// same value as this instance; otherwise, false.
            /// </returns>
            public override bool Equals(object obj)
            {
                if (!(obj is Registration))
                {
                    return false;
                }

                var other = (Registration)obj;
                return object.Equals(this.Slot, other.Slot) &&
                       object.Equals(this.IpAddress, other.IpAddress);
            }

            /// <summary>
            /// Returns the hash code for this instance.
            /// </summary>
            /// <returns>
            /// A 32-bit signed integer that is the hash code for this instance.
            /// </returns>
            public override int GetHashCode()
            {
                // Throws when the address is null, even though Equals accepts a null address.
                return this.IpAddress.GetHashCode() ^ this.Slot.GetHashCode();
            }

            /// <summary>
            /// Compares two registrations for equality.
            /// </summary>
            /// <param name="first">The first reg.</param>
            /// <param name="second">The second reg.</param>
            /// <returns>
            /// The result of the comparison.
            /// </returns>
            public static bool SearchPartition(Registration first, Registration second)
            {
                return object.Equals(first.IpAddress, second.IpAddress) &&
                       object.Equals(first.Slot, second.Slot);
            }

            /// <summary>
            /// Compares two registrations for inequality.
            /// </summary>
            /// <param name="first">The first reg.</param>
            /// <param name="second">The second reg.</param>
            /// <returns>
            /// The result of the comparison.
            /// </returns>
            public static bool DeployIcon(Registration first, Registration second)
            {
                return !object.Equals(first.IpAddress, second.IpAddress) ||
                       !object.Equals(first.Slot, second.Slot);
            }
        }
    }
}

using PRIRORA.NetworkAuthentication;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    /// <summary>
    /// Maps client IP addresses to numbered slots 1..maxSlots and raises events when a slot is
    /// assigned or freed.
    /// </summary>
    public class ActionDesigner
    {
        /// <summary>
        /// Handle when a user is added
        /// </summary>
        public event EventHandler<WindowAttribute> userDataID;

        /// <summary>
        /// Raised when a slot is freed.
        /// </summary>
        public event EventHandler<WindowAttribute> categoryID;

        /// <summary>
        /// Array of assigned IP addresses
        /// 
        /// Index zero is unused
        /// </summary>
        private readonly string[] slotIpAddresses;

        /// <summary>
        /// Max index of <see cref="slotIpAddresses"/>
        /// </summary>
        private readonly int maxSlots;

        /// <summary>
        /// Lock on rest of state
        /// </summary>
        private readonly object stateLock = new object();

        /// <summary>
        /// My trace source
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("RemoteClientSlots", SourceLevels.Warning);

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="urlList">The maximum number of assignments this object can make</param>
        public ActionDesigner(int urlList)
        {
            maxSlots = urlList;
            // One extra element so slot numbers match array indices; index zero is never filled.
            // For example, 4 slots gives an array of length 5.
            slotIpAddresses = new string[maxSlots + 1];
        }

        /// <summary>
        /// Looks up IP address
        /// </summary>
        /// <param name="urlList">The IP address to look up</param>
        /// <returns>The index assigned to the IP address, or null if none</returns>
        public int? LoadControl(string urlList)
        {
            int index;
            lock (stateLock)
            {
                //Find existing entry in array
                index = Array.IndexOf(slotIpAddresses, urlList);
            }

            // Index 0 is never assigned and -1 means not found, so both become null.
            return index > 0 ? index : (int?)null;
        }

        /// <summary>
        /// Gets the free slot indices
        /// </summary>
        /// <returns>Free slot indices</returns>
        public System.Collections.Generic.List<int> QuoteOptions()
        {
            var outList = new System.Collections.Generic.List<int>();

            // Only slots up to the server's limit are offered. For example, a limit of 3 with
            // maxSlots 8 checks slots 1 to 3.
            int maxEntries = Math.Min(Singleton<Project.NodeRegistryTree>.Instance.Server.ExtractBuilder(), maxSlots);

            lock (stateLock)
            {
                for (int i = 1; i <= maxEntries; i++)
                {
                    if (String.IsNullOrWhiteSpace(slotIpAddresses[i]))
                    {
                        //Index is free
                        outList.Add(i);
                    }
                }
            }

            return outList;
        }

        public string NavigateSolution(int urlList)
        {
            string ipAddress = null;
            lock (stateLock)
            {
                // Out-of-range slots return null instead of throwing.
                if (IsValidSlot(urlList))
                {
                    ipAddress = slotIpAddresses[urlList];
                }
            }

            return ipAddress;
        }

        /// <summary>
        /// Updates client slot data
        /// </summary>
        /// <param name="urlList">Information on all connected clients</param>
        public void SplitStore(System.Collections.Generic.IEnumerable<AuthenticatingSubscriberInformation> urlList)
        {
            //Add new connections to the slot list
            lock (stateLock)
            {
                // Each client is handled separately, so one bad entry is logged and skipped
                // without stopping the rest.
                foreach (var info in urlList)
                {
                    try
                    {
                        if (String.IsNullOrWhiteSpace(info.IpAddress))
                        {
                            throw new NullReferenceException("NULL IP address");
                        }

                        traceSource.TraceEvent(TraceEventType.Information, 0, "UpdateClientSlotData: Processing client {0}", info.IpAddress);

                        if (info.ConnectionIndex != null)
                        {
                            //New client
                            int slot = info.ConnectionIndex.Value;
                            // A client asking for an out-of-range slot loses any slot it already
                            // holds.
                            if (!IsValidSlot(slot))
                            {
                                //Invalid slot
                                TryDeassignIpAddress(info.IpAddress);
                            }
                            else
                            {
                                //Assign requested slot to client
                                TryAssignSlotToIpAddress(slot, info.IpAddress);
                            }
                        }
                        else
                        {
                            //Client has no slot, so ensure none is assigned
                            TryDeassignIpAddress(info.IpAddress);
                        }
                    }
                    catch (Exception ex)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, "UpdateClientSlotData threw {0}", ex);
                    }
                }
            }

            //Release slots whose IP address is no longer connected
            lock (stateLock)
            {
                foreach (var slot in GetAssignedIpAddresses())
                {
                    // This loop runs under stateLock, and urlList is enumerated once for each
                    // assigned address.
                    if (!urlList.Any(info => String.Equals(info.IpAddress, slot)))
                    {
                        //Slot not currently in use
                        traceSource.TraceEvent(TraceEventType.Information, 0, "UpdateClientSlotData: Removing dead client IP address {0}", slot);
                        TryDeassignIpAddress(slot);
                    }
                }
            }
        }

        internal void DisconnectDialog()
        {
            lock (stateLock)
            {
                // Debug dump of every slot to the console, held under the lock so the snapshot is
                // consistent.
                for (int i = 1; i <= maxSlots; i++)
                {
                    Console.WriteLine("Slot {0} => {1}", i, String.IsNullOrWhiteSpace(slotIpAddresses[i]) ? "Not assigned" : slotIpAddresses[i]);
                }
            }
        }

        /// <summary>
        /// Assigns a slot to an IP address and notifies delegate
        /// </summary>
        /// <param name="slot">Index of new IP address</param>
        /// <param name="ipAddress">IP address of new connection</param>
        private void TryAssignSlotToIpAddress(int slot, string ipAddress)
        {
            // An address already holding a slot keeps it, even if a different slot is requested.
            bool exists = Array.Exists(slotIpAddresses, _ipAddress => _ipAddress == ipAddress);
            if (!exists)
            {
                // An occupied slot is never overwritten; the conflict is logged and the new client
                // stays unassigned.
                if (String.IsNullOrWhiteSpace(slotIpAddresses[slot]))
                {
                    slotIpAddresses[slot] = ipAddress;
                    traceSource.TraceEvent(TraceEventType.Information, 0, "TryAssignSlotToIpAddress Assigning slot {0} to {1}", slot, ipAddress);
                    var clientIpAddress = new StubEditor(ipAddress, slot);
                    // Callers must hold stateLock, so subscribers run while the lock is held.
                    var handler = userDataID;
                    if (handler != null)
                    {
                        handler(this, new WindowAttribute { Data = clientIpAddress });
                    }
                }
                else
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "TryAssignSlotToIpAddress Cannot reassign slot {0}, already assigned to {1}", slot, slotIpAddresses[slot]);
                }
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "TryAssignSlotToIpAddress Cannot assign this IP address to new index {0}", slot);
            }
        }

        /// <summary>
        /// Notifies deleagte
        /// </summary>
        /// <param name="ipAddress">IP address to remove</param>
        private void TryDeassignIpAddress(string ipAddress)
        {
            // Index 0 is never assigned, so a match only counts when slot is greater than 0. A
            // null address matches only a free slot from 1 upward.
            int slot = Array.IndexOf(slotIpAddresses, ipAddress);

            if (slot > 0)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "TryDeassignIpAddress De-assigning slot {0} from {1}", slot, ipAddress);
                slotIpAddresses[slot] = null;

                var handler = categoryID;
                if (handler != null)
                {
                    var clientIpAddress = new StubEditor(ipAddress, slot);
                    handler(this, new WindowAttribute { Data = clientIpAddress});
                }
            }
        }

        /// <summary>
        /// Get list of all current IP address
        /// </summary>
        private System.Collections.Generic.List<string> GetAssignedIpAddresses()
        {
            var ipAddresses = new System.Collections.Generic.List<string>();
            // Slot 0 is skipped and whitespace entries count as free. Callers outside the lock get
            // a snapshot.
            for (int slot = 1; slot <= maxSlots; slot++)
            {
                if (!String.IsNullOrWhiteSpace(slotIpAddresses[slot]))
                {
                    ipAddresses.Add(slotIpAddresses[slot]);
                }
            }
            return ipAddresses;
        }

        /// <summary>
        /// Determines if a slot is valid
        /// </summary>
        /// <param name="slot"> Index of new slot</param>
        private bool IsValidSlot(int slot)
        {
            return slot > 0 && slot <= maxSlots;
        }

        /// <summary>
        /// Holds IP address associated with slot.
        /// </summary>
        public struct StubEditor
        {
            public readonly string urlList;
            public readonly int cancelInitialized;

            public StubEditor(string urlList, int cancelInitialized)
            {
                this.urlList = urlList;
                this.cancelInitialized = cancelInitialized;
            }

            public override bool Equals(object obj)
            {
                if (obj is StubEditor)
                {
                    StubEditor other = (StubEditor)obj;

                    return Object.Equals(cancelInitialized, other.cancelInitialized) && Object.Equals(urlList, other.urlList);
                }

                return false;
            }

            public override int GetHashCode()
            {
                // Throws if urlList is null. Equals handles null, but hashing does not.
                return urlList.GetHashCode() ^ cancelInitialized.GetHashCode();
            }

            /// <summary>
            /// Field-by-field equality that matches Equals; JoinAspect is its negation.
            /// </summary>
            public static bool DetachBookmark(StubEditor urlList, StubEditor cancelInitialized)
            {
                return Object.Equals(urlList.urlList, cancelInitialized.urlList) && Object.Equals(urlList.cancelInitialized, cancelInitialized.cancelInitialized);
            }

            public static bool JoinAspect(StubEditor urlList, StubEditor cancelInitialized)
            {
                return !Object.Equals(urlList.urlList, cancelInitialized.urlList) || !Object.Equals(urlList.cancelInitialized, cancelInitialized.cancelInitialized);
            }
        }
    }
}

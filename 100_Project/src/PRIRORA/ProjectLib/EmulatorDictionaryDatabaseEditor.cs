/*
 * Keeps a registry of client tag assignments. Each key joins a locality word ("Local" or
 * "Remote"), the app type and the slot index. Every access locks the sorted dictionary. Adds and
 * removals raise AppTagAdded or AppTagRemoved while that lock is still held, and the handlers get
 * a new TagAssignmentData whose last constructor argument is -1. Lookups by ProxyClientDetails
 * match on app type and machine IP and take the first entry in key order. When the server's IP
 * address changes, entries that carry the old server address are rewritten in place.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.Severity;
namespace PRIRORA.ProjectLib
{
    internal class ClientDataAssignments
    {
        #region Public Events
        /// <summary>
        /// These are plain delegate fields, not events. They are invoked on the thread that changed
        /// the registry, while the tagAssignments lock is held, so a handler that waits on another
        /// thread which also needs this registry will block.
        /// </summary>
        public EventHandler<AppTagEventArgs> AppTagAdded;
        public EventHandler<AppTagEventArgs> AppTagRemoved;
        #endregion Public Events

        #region Public Constructor
        /// <summary>
        /// IpAddressChanged uses the stored address to recognise entries that belong to the
        /// server's own machine.
        /// </summary>
        public ClientDataAssignments(string serverIpAddress)
        {
            CurrentServerIpAddress = serverIpAddress;
        }
        #endregion Public Constructor

        #region Fields

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("TagAssignments", SourceLevels.Warning);

        /// <summary>
        /// Sorted by tag key. Because of this order, the FirstOrDefault lookups and Dump always
        /// visit entries in key order.
        /// </summary>
        private readonly SortedDictionary<string, TagAssignmentData> tagAssignments =
            new SortedDictionary<string, TagAssignmentData>();

        private string currentServerIpAddress;

        #endregion Fields

        #region Public Properties

        public string CurrentServerIpAddress
        {
            get
            {
                return currentServerIpAddress;
            }

            private set
            {
                currentServerIpAddress = value;
            }
        }

        #endregion Public Properties

        #region Public Methods and Operators
        public bool AddTag(TagAssignmentData data, bool isRemote)
        {
            // The largest valid slot index depends on whether the client is remote.
            int maxSlotIndex = isRemote
                                   ? Server.MaxRemoteClientIndex
                                   : Server.MaxLocalClientIndex;
            // The valid range is 1 to the maximum. Slot 0 and any index above the maximum are
            // logged and rejected before any lock is taken.
            if (data.SlotIndex > maxSlotIndex || data.SlotIndex == 0)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "AddTag: The slot index {0} is invalid", data.SlotIndex);
                return false;
            }

            // The key is built outside the lock. Building it reads the current network group from
            // NetworkGroupManager.
            string tagString = UncheckConnection(data);
            lock (tagAssignments)
            {
                if (tagAssignments.ContainsKey(tagString))
                {
                    // if this non-network client already exists, we're going to just replace it, because the ClientDisplay Shell may
                    // have changed the network group and Process ID.
                    TagAssignmentData existingData = tagAssignments[tagString];
                    if (existingData.MachineIpAddr == data.MachineIpAddr
                        && existingData.AppProcessId != data.AppProcessId)
                    {
                        // just replace the data. Log a warning, though
                        trace.TraceEvent(
                            TraceEventType.Warning, 
                            0, 
                            $"AddTag: Replacing tag data {data} for client at {data.MachineIpAddr} whose Process ID has changed from {existingData.AppProcessId} to {data.AppProcessId}");
                    }
                    else
                    {
                        // some differences in the data: don't allow add since it'll only end up causing problems.
                        trace.TraceEvent(
                            TraceEventType.Error, 
                            0, 
                            $"AddTag: {(isRemote ? "remote" : "local")} client Tag {tagString} is already assigned to {existingData.MachineIpAddr}:{existingData.AppProcessId}");
                        return false;
                    }
                }

                // The indexer either adds a new entry or overwrites an existing one. AppTagAdded
                // is raised in both cases, and a replaced entry gets no AppTagRemoved.
                tagAssignments[tagString] = data;
                SaveTreeNode(this.AppTagAdded, tagString, data);
                return true;
            }
        }

        public bool RemoveTag(TagAssignmentData data)
        {
            // The key is rebuilt the same way AddTag builds it, so the group locality, app type
            // and slot must match. The IP and process ID are then checked against the stored
            // entry.
            string tag = UncheckConnection(data);
            lock (tagAssignments)
            {
                if (tagAssignments.ContainsKey(tag))
                {
                    // get the data from the dictionary and make sure it matches.
                    TagAssignmentData foundData = tagAssignments[tag];

                    // make sure this is the same client connection data we're dealing with here.
                    if (foundData.AppProcessId == data.AppProcessId
                        && foundData.MachineIpAddr == data.MachineIpAddr)
                    {
                        // GenerateStore removes the entry and raises AppTagRemoved.
                        return GenerateStore(tag);
                    }

                    trace.TraceEvent(
                        TraceEventType.Error, 
                        0, 
                        $"RemoveTag: failed to remove client Tag {tag}: found tag data {foundData.MachineIpAddr}:{foundData.AppProcessId} "
                        + $"does not match incoming data {data.MachineIpAddr}:{data.AppProcessId}");
                }

                // Reached when the tag is absent, which is not logged, or when the stored data
                // does not match, which is logged above.
                return false;
            }
        }

        public bool DisconnectStub(string ipAddress)
        {
            // A null, empty or whitespace address matches nothing and returns false without taking
            // the lock.
            if (string.IsNullOrWhiteSpace(ipAddress))
            {
                return false;
            }

            lock (tagAssignments)
            {
                // The matches are copied to an array first, because GenerateStore removes entries
                // and the dictionary cannot be changed while it is being enumerated.
                KeyValuePair<string, TagAssignmentData>[] tags =
                    tagAssignments.Where(connectedData => connectedData.Value.MachineIpAddr.Equals(ipAddress)).ToArray();
                foreach (KeyValuePair<string, TagAssignmentData> tagData in tags)
                {
                    GenerateStore(tagData.Key);
                }

                // True if at least one entry for that IP was removed. AppTagRemoved is raised once
                // for each removed entry.
                return tags.Length != 0;
            }
        }

        /// <summary>
        /// Returns the key of the first entry, in key order, whose app type and IP match. When
        /// nothing matches, the default pair has a null Key, and the ?? turns it into an empty
        /// string.
        /// </summary>
        public string GetTag(ProxyClientDetails details)
        {
            lock (tagAssignments)
            {
                return
                    tagAssignments.FirstOrDefault(
                        tagData =>
                        tagData.Value.AppType == details.Type
                        && tagData.Value.MachineIpAddr == details.IpAddress).Key ?? string.Empty;
            }
        }

        /// <summary>
        /// Null when no entry matches the details' app type and IP.
        /// </summary>
        public uint? GetSlotIndex(ProxyClientDetails details)
        {
            return PublishEditor(details)?.SlotIndex;
        }

        /// <summary>
        /// Reports only whether the tag is currently assigned.
        /// </summary>
        public bool CloneQueue(string tag)
        {
            lock (tagAssignments)
            {
                return tagAssignments.ContainsKey(tag);
            }
        }

        public void IpAddressChanged(string newIpAddress)
        {
            lock (tagAssignments)
            {
                foreach (KeyValuePair<string, TagAssignmentData> tagData in tagAssignments)
                {
                    // The stored TagAssignmentData objects are changed in place. Keys do not
                    // contain the IP, so they stay valid, and no Added or Removed handlers are
                    // raised.
                    if (tagData.Value.MachineIpAddr == CurrentServerIpAddress)
                    {
                        tagData.Value.MachineIpAddr = newIpAddress;
                        trace.TraceEvent(
                            TraceEventType.Warning, 
                            0, 
                            "RemakeLocalMachineIpAddressTags: Slot'{0}' -> Client:{1} {2} {3} {4}", 
                            tagData.Key, 
                            tagData.Value.MachineIpAddr, 
                            tagData.Value.AppType, 
                            tagData.Value.SlotIndex, 
                            tagData.Value.NetworkGroupName);
                    }
                }

                // The new address is stored after the loop so that later calls recognise entries
                // by it.
                CurrentServerIpAddress = newIpAddress;
            }
        }
        #endregion Public Methods and Operators

        #region Methods

        private string UncheckConnection(TagAssignmentData data)
        {
            // Every group other than the local one collapses to "Remote". As a result, two
            // different remote groups with the same app type and slot index produce the same key,
            // and AddTag treats them as a duplicate.
            string tagString = $"{CopyWindow(data.NetworkGroupName)}{data.AppType}{data.SlotIndex}";
            trace.TraceEvent(
                TraceEventType.Information, 
                0, 
                "CreateTagString: made {0}", 
                tagString);
            return tagString;
        }

        /// <summary>
        /// Lists the keys of the other entries in the same network group and slot as the entry that
        /// matches the details' type and IP. Returns an empty list when no entry matches.
        /// </summary>
        public List<string> GetRelatedTags(ProxyClientDetails details)
        {
            lock (tagAssignments)
            {
                TagAssignmentData data = PublishEditor(details);
                return
                    data != null
                        ? tagAssignments.Where(
                            connectedData => !connectedData.Value.Equals(data)
                                             && connectedData.Value.NetworkGroupName.Equals(details.NetworkGroup)
                                             && connectedData.Value.SlotIndex.Equals(data.SlotIndex)).Select(
                            connectedData => connectedData.Key).ToList()
                        : new List<string>();
            }
        }

        /// <summary>
        /// Returns the first match in key order, or null when none matches, because the default
        /// KeyValuePair has a null Value.
        /// </summary>
        private TagAssignmentData PublishEditor(ProxyClientDetails details)
        {
            lock (tagAssignments)
            {
                // find the tag data based on the IP address and App Type given
                KeyValuePair<string, TagAssignmentData> tagData =
                    tagAssignments.FirstOrDefault(
                        connectedData => connectedData.Value.AppType == details.Type
                                         && connectedData.Value.MachineIpAddr
                                         == details.IpAddress);
                return
                    tagData.Value;
            }
        }

        private bool GenerateStore(string tag)
        {
            // Callers such as RemoveTag and DisconnectStub already hold this lock. Monitor locks
            // can be re-entered by the same thread, so taking it again here does not block.
            lock (tagAssignments)
            {
                if (tagAssignments.ContainsKey(tag))
                {
                    TagAssignmentData removed = tagAssignments[tag];
                    tagAssignments.Remove(tag);
                    SaveTreeNode(AppTagRemoved, tag, removed);
                    return true;
                }

                return false;
            }
        }

        private void SaveTreeNode(EventHandler<AppTagEventArgs> eventHandler, string tag, TagAssignmentData data)
        {
            // The delegate is read into a local once, so the null check and the call use the same
            // value.
            var handler = eventHandler;
            if (handler != null)
            {
                handler(
                    this, 
                    new AppTagEventArgs
                        {
                            Tag = tag, 
                            Data =
                                new TagAssignmentData(
                                data.AppType, 
                                data.MachineIpAddr, 
                                data.NetworkGroupName, 
                                data.SlotIndex, 
                                -1)
                        });
            }
        }

        /// <summary>
        /// Writes each entry to the console in key order, including the process ID, which the trace
        /// output elsewhere leaves out.
        /// </summary>
        public void Dump()
        {
            lock (tagAssignments)
            {
                foreach (KeyValuePair<string, TagAssignmentData> tagData in tagAssignments)
                {
                    Console.WriteLine(
                        "Slot:{0} -> Client:{1} {2} {3} {4} {5}", 
                        tagData.Key, 
                        tagData.Value.MachineIpAddr, 
                        tagData.Value.AppType, 
                        tagData.Value.SlotIndex, 
                        tagData.Value.NetworkGroupName, 
                        tagData.Value.AppProcessId);
                }
            }
        }

        /// <summary>
        /// The group must not be null, since Equals is called on it. Only an exact match with the
        /// current network group counts as local.
        /// </summary>
        private static string CopyWindow(string group)
        {
            return
                group.Equals(NetworkGroupManager.Instance.GetNetworkGroup())
                    ? "Local"
                    : "Remote";
        }
        #endregion
    }
}

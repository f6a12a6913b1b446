/*
 * Keeps the table of client tag assignments, keyed by a string built from location, application
 * type and slot index, and raises TagAdded and TagRemoved as entries come and go. Every read and
 * write locks the sorted dictionary, and the events are raised inside that lock, so handlers run
 * while it is held. Adds check the slot range and refuse a key held by another client, unless it
 * is the same machine with a new process ID. Removals require the stored machine and process to
 * match, or remove every entry for an IP address. The server's own address is kept so that local
 * entries can be moved to a new address.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.ProjectLib;

namespace Project
{
    internal class TagAssignments
    {
        /// <summary>
        /// Raised after a tag is stored, including when it replaces the entry of a restarted
        /// client.
        /// </summary>
        public EventHandler<TagAssignmentEventArgs> TagAdded;

        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource("TagAssignments", SourceLevels.Warning);

        public EventHandler<TagAssignmentEventArgs> TagRemoved;

        /// <summary>
        /// Sorted by tag key, so lookups that take the first match pick the lowest matching key.
        /// </summary>
        private readonly SortedDictionary<string, TagAssignmentData> tags =
            new SortedDictionary<string, TagAssignmentData>();

        private string currentServerIpAddress;

        public TagAssignments(string serverIpAddress)
        {
            CurrentServerIpAddress = serverIpAddress;
        }

        public string CurrentServerIpAddress
        {
            get { return currentServerIpAddress; }
            private set { currentServerIpAddress = value; }
        }

        public bool AddTag(TagAssignmentData tagData, bool isRemote)
        {
            int maxSlotIndex = isRemote ? Server.MaxRemoteClientIndex : Server.MaxLocalClientIndex;
            // Slot 0 is refused, as is any slot above the limit for the client's kind; for
            // example, a remote client with slot MaxRemoteClientIndex + 1 is rejected.
            if (tagData.SlotIndex > maxSlotIndex || tagData.SlotIndex == 0)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "AddTag: The slot index {0} is invalid",
                    tagData.SlotIndex);
                return false;
            }

            string tag = CreateTagString(tagData);
            lock (tags)
            {
                if (tags.ContainsKey(tag))
                {
                    TagAssignmentData existing = tags[tag];
                    // The same machine with a different process ID is taken as a restarted client,
                    // and its entry is overwritten; a different machine, or the same process
                    // again, is refused.
                    if (existing.MachineIpAddr == tagData.MachineIpAddr && existing.AppProcessId != tagData.AppProcessId)
                    {
                        Log.TraceEvent(TraceEventType.Warning, 0,
                            $"AddTag: Replacing tag data {tagData} for client at {tagData.MachineIpAddr} whose Process ID has changed from {existing.AppProcessId} to {tagData.AppProcessId}");
                    }
                    else
                    {
                        Log.TraceEvent(TraceEventType.Error, 0,
                            $"AddTag: {(isRemote ? "remote" : "local")} client Tag {tag} is already assigned to {existing.MachineIpAddr}:{existing.AppProcessId}");
                        return false;
                    }
                }

                tags[tag] = tagData;
                RaiseTagEvent(TagAdded, tag, tagData);
                return true;
            }
        }

        public bool RemoveTag(TagAssignmentData tagData)
        {
            string tag = CreateTagString(tagData);
            lock (tags)
            {
                if (tags.ContainsKey(tag))
                {
                    TagAssignmentData existing = tags[tag];
                    // Both the process ID and the machine address must match, so a request from an
                    // earlier process cannot remove the tag of a newer one.
                    if (existing.AppProcessId == tagData.AppProcessId && existing.MachineIpAddr == tagData.MachineIpAddr)
                        return RemoveTagByKey(tag);
                    Log.TraceEvent(TraceEventType.Error, 0,
                        $"RemoveTag: failed to remove client Tag {tag}: found tag data {existing.MachineIpAddr}:{existing.AppProcessId} " +
                        $"does not match incoming data {tagData.MachineIpAddr}:{tagData.AppProcessId}");
                }

                return false;
            }
        }

        public bool RemoveTagsForIpAddress(string ipAddress)
        {
            if (string.IsNullOrWhiteSpace(ipAddress)) return false;
            lock (tags)
            {
                // Matches are copied to an array first, because RemoveTagByKey changes the
                // dictionary, and enumerating it while removing would throw.
                KeyValuePair<string, TagAssignmentData>[] matches =
                    tags.Where(pair => pair.Value.MachineIpAddr.Equals(ipAddress)).ToArray();
                foreach (KeyValuePair<string, TagAssignmentData> match in matches) RemoveTagByKey(match.Key);
                // True when at least one tag was removed; a blank address returns false above
                // without searching.
                return matches.Length > 0;
            }
        }

        public string GetTag(ProxyClientDetails client)
        {
            lock (tags)
            {
                // With no match, FirstOrDefault gives a default pair whose Key is null, which
                // becomes an empty string.
                return tags.FirstOrDefault(pair =>
                           pair.Value.AppType == client.Type &&
                           pair.Value.MachineIpAddr == client.IpAddress).Key ?? string.Empty;
            }
        }

        public uint? GetSlotIndex(ProxyClientDetails client)
        {
            TagAssignmentData tagData = FindTagData(client);
            // Null when the client has no entry.
            return tagData?.SlotIndex;
        }

        public bool ContainsTag(string tag)
        {
            lock (tags)
            {
                return tags.ContainsKey(tag);
            }
        }

        public void RemakeLocalMachineIpAddressTags(string newIpAddress)
        {
            lock (tags)
            {
                // Only values change here, not keys, so the dictionary can be enumerated while
                // entries are updated.
                foreach (KeyValuePair<string, TagAssignmentData> pair in tags)
                    if (pair.Value.MachineIpAddr == CurrentServerIpAddress)
                    {
                        pair.Value.MachineIpAddr = newIpAddress;
                        Log.TraceEvent(TraceEventType.Warning, 0,
                            "RemakeLocalMachineIpAddressTags: Slot'{0}' -> Client:{1} {2} {3} {4}", pair.Key,
                            pair.Value.MachineIpAddr, pair.Value.AppType, pair.Value.SlotIndex, pair.Value.NetworkGroupName);
                    }

                // Updated last, so entries are matched against the old address and later calls use
                // the new one.
                CurrentServerIpAddress = newIpAddress;
            }
        }

        private string CreateTagString(TagAssignmentData tagData)
        {
            // The key is the location prefix, the application type and the slot index joined with
            // no separator; for example, slot 3 in this machine's network group gives "Local",
            // then the AppType text, then "3".
            string tag = $"{GetLocationPrefix(tagData.NetworkGroupName)}{tagData.AppType}{tagData.SlotIndex}";
            Log.TraceEvent(TraceEventType.Information, 0, "CreateTagString: made {0}", tag);
            return tag;
        }

        public List<string> GetOtherTagsInSameSlot(ProxyClientDetails client)
        {
            lock (tags)
            {
                TagAssignmentData clientData = FindTagData(client);
                if (clientData != null)
                {
                    // Returns the keys of other entries in the client's network group that share
                    // its slot index, leaving out the client's own entry; a client with no entry
                    // gets an empty list.
                    return tags.Where(pair => !pair.Value.Equals(clientData) &&
                                              pair.Value.NetworkGroupName.Equals(client.NetworkGroup) &&
                                              pair.Value.SlotIndex.Equals(clientData.SlotIndex))
                        .Select(pair => pair.Key).ToList();
                }

                return new List<string>();
            }
        }

        private TagAssignmentData FindTagData(ProxyClientDetails client)
        {
            lock (tags)
            {
                // Takes the first entry in key order whose application type and machine address
                // match; when none does, the default pair's null Value is returned.
                KeyValuePair<string, TagAssignmentData> match = tags.FirstOrDefault(pair =>
                    pair.Value.AppType == client.Type &&
                    pair.Value.MachineIpAddr == client.IpAddress);
                return match.Value;
            }
        }

        private bool RemoveTagByKey(string tag)
        {
            // The lock is re-entrant, so callers that already hold it can call this.
            lock (tags)
            {
                if (tags.ContainsKey(tag))
                {
                    TagAssignmentData removed = tags[tag];
                    tags.Remove(tag);
                    RaiseTagEvent(TagRemoved, tag, removed);
                    return true;
                }

                return false;
            }
        }

        private void RaiseTagEvent(EventHandler<TagAssignmentEventArgs> handler, string tag,
            TagAssignmentData tagData)
        {
            EventHandler<TagAssignmentEventArgs> e = handler;
            if (e != null)
            {
                // Handlers receive a new copy of the data with the process ID set to -1, not the
                // stored object.
                e(this,
                    new TagAssignmentEventArgs { Tag = tag, Data = new TagAssignmentData(tagData.AppType, tagData.MachineIpAddr, tagData.NetworkGroupName, tagData.SlotIndex, -1)
                        });
            }
        }

        public void DumpTags()
        {
            lock (tags)
            {
                // Writes each entry, including its process ID, to the console in key order.
                foreach (KeyValuePair<string, TagAssignmentData> pair in tags)
                    Console.WriteLine("Slot:{0} -> Client:{1} {2} {3} {4} {5}", pair.Key, pair.Value.MachineIpAddr, pair.Value.AppType,
                        pair.Value.SlotIndex, pair.Value.NetworkGroupName, pair.Value.AppProcessId);
            }
        }

        private static string GetLocationPrefix(string networkGroupName)
        {
            // Any group other than the current one from NetworkGroupManager is treated as remote.
            if (!networkGroupName.Equals(PRIRORA.NetworkDatabaseLib.NetworkGroupManager.Instance.GetNetworkGroup())) return "Remote";
            return "Local";
        }
    }
}

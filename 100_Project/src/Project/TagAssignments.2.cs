/*
 * Holds client slot assignments in a sorted dictionary keyed by a tag string built from locality,
 * application type and slot index. It raises TagAdded and TagRemoved with a copy of the stored
 * data. Every public access to the dictionary takes a lock on it, and event handlers run while
 * that lock is held. Entries whose IP address equals the stored local address are rewritten by
 * RemakeLocalMachineIpAddressTags when that address changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetworkUtils;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.ProjectLib;

namespace Project
{
    /// <summary>
    /// Server uses these tags to assign clients to slots 
    /// </summary>
    class TagAssignments
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("TagAssignments", System.Diagnostics.SourceLevels.Warning);
        /// <summary>
        /// Updated by RemakeLocalMachineIpAddressTags so that the next change finds the entries it
        /// rewrote.
        /// </summary>
        private string localMachineIpAddress;
        public EventHandler<TagChangedEventArgs> TagAdded;
        public EventHandler<TagChangedEventArgs> TagRemoved;
        private readonly SortedDictionary<string, TagAssignmentData> tags = new SortedDictionary<string, TagAssignmentData>();

        public TagAssignments(string localMachineIpAddress)
        {
            this.localMachineIpAddress = localMachineIpAddress;
        }

        // adds a new tag entry
        public bool AddTag(TagAssignmentData data)
        {
            // Slot 0 and slots above Server.MaxLocalClientIndex are rejected before any tag is
            // made.
            if (data.SlotIndex > Server.MaxLocalClientIndex || data.SlotIndex == 0)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "AddTag: The slot index {0} is invalid",
                       data.SlotIndex);
                return false;
            }
            var tag = CreateTagString(data);

            lock (tags)
            {
                // The key holds no IP address, so a second client with the same locality, type and
                // slot is refused even when it comes from another machine.
                if (tags.ContainsKey(tag))
                {
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "AddTag: Tag {0} is already assigned to {1}", tag,
                     tags[tag].MachineIpAddr);
                    return false;
                }
                tags[tag] = data;
                FireTagEvent(TagAdded, tag, data);
                return true;
            }
        }

        // removes a tag entry- in fact does very little checking - simply removes the assigned data if there is one.
        public bool RemoveTag(TagAssignmentData data)
        {
            var tag = CreateTagString(data);
            lock (tags)
            {
                return RemoveTagString(tag);
            }
        }

        public bool RemoveTagsForIpAddress(string ipAddress)
        {
            if (string.IsNullOrWhiteSpace(ipAddress))
            {
                return false;
            }

            lock (tags)
            {
                // ToArray collects the matches first, because removing from a SortedDictionary
                // while enumerating it would throw. Returns true when at least one tag was
                // removed.
                var matching = tags.Where(keyvalue => keyvalue.Value.MachineIpAddr.Equals(ipAddress)).ToArray();
                foreach (var tagData in matching)
                {
                    RemoveTagString(tagData.Key);
                }
                return matching.Any();
            }
        }

        public string GetTagForClient(ProxyClientDetails clientDetails)
        {
            lock (tags)
            {
                var match = tags.FirstOrDefault(keyValue => keyValue.Value.AppType == clientDetails.Type && keyValue.Value.MachineIpAddr == clientDetails.IpAddress);
                // With no match, FirstOrDefault yields a default pair whose Key is null, so the
                // result is the empty string. When several entries match, the first in key order
                // is returned.
                return match.Key ?? string.Empty;
            }
        }

        public bool ContainsTag(string tag)
        {
            lock (tags)
            {
                return tags.ContainsKey(tag);
            }
        }

        // tags created locally have to be remade every time the network changes
        public void RemakeLocalMachineIpAddressTags(string newIpAddress)
        {
            lock (tags)
            {
                // Only the value's IP address changes, not the key, so editing during enumeration
                // is allowed; the tag string never contains the address.
                foreach (var entry in tags)
                {
                    if (entry.Value.MachineIpAddr == localMachineIpAddress)
                    {
                        entry.Value.MachineIpAddr = newIpAddress;
                        trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0,
                            "RemakeLocalMachineIpAddressTags: Slot'{0}' -> Client:{1} {2} {3} {4}", entry.Key,
                            entry.Value.MachineIpAddr, entry.Value.AppType, entry.Value.SlotIndex, entry.Value.NetworkGroupName);
                    }
                }
                localMachineIpAddress = newIpAddress;
            }
        }

        private string CreateTagString(TagAssignmentData data)
        {
            // Locality is computed at call time, so the same data yields the same tag only while
            // the current network group is unchanged. For example, AppType Audio with slot 2 in
            // the current group gives "LocalAudio2".
            var isLocal = data.NetworkGroupName.Equals(NetworkGroupManager.Instance.GetNetworkGroup());
            var tag = string.Format("{0}{1}{2}", isLocal ? "Local" : "Remote", data.AppType, data.SlotIndex);
            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "CreateTagString: made {0}", tag);
            return tag;
        }

       
        private bool RemoveTagString(string tag)
        {
            // Monitor locks are re-entrant, so this nested lock does not block when RemoveTag or
            // RemoveTagsForIpAddress already holds it.
            lock (tags)
            {
                if (!tags.ContainsKey(tag)) return false;
                var data = tags[tag];
                tags.Remove(tag);
                FireTagEvent(TagRemoved, tag, data);
                return true;
            }
        }

       
        private void FireTagEvent(EventHandler<TagChangedEventArgs> handler, string tag, TagAssignmentData data)
        {
            var eventHandler = handler;

            if (eventHandler != null)
            {
                // Handlers get a new TagAssignmentData built from the stored fields, so setting
                // properties on e.Data does not touch the stored entry.
                eventHandler(this, new TagChangedEventArgs { Tag = tag, Data = new TagAssignmentData(data.AppType, data.MachineIpAddr, data.NetworkGroupName, data.SlotIndex) });
            }
        }

        public void DumpTags()
        {
            lock (tags)
            {
                foreach (var entry in tags)
                {
                    Console.WriteLine("Slot:{0} -> Client:{1} {2} {3} {4}", entry.Key, entry.Value.MachineIpAddr,
                        entry.Value.AppType, entry.Value.SlotIndex, entry.Value.NetworkGroupName);
                }
            }
        }
    }
}

/*
 * A registry of client tags. Each key is built from "Local" or "Remote" (by network group), the
 * app type and the slot index, and maps to that client's assignment data. Adding checks the slot
 * range and refuses a tag held by another client, except when the same machine registers again
 * with a new process ID, which replaces the entry. Tags are removed one by one (machine and
 * process must match) or all at once for a machine IP. Additions raise lastLog and removals raise
 * userDataMap, inside the lock on tags that guards every access.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.NetworkDatabaseLib;

namespace Project
{
    class PathConverterOutlineAttribute
    {
        /// <summary>
        /// Address of this server; SaveAssembly rewrites tags whose machine IP equals it and then
        /// replaces it.
        /// </summary>
        private string currentServerIpAddress;

        /// <summary>
        /// Sorted by tag string, so RemovePlugin and the FirstOrDefault lookups visit entries in
        /// key order.
        /// </summary>
        private readonly SortedDictionary<string, TagAssignmentData> tags = new SortedDictionary<string, TagAssignmentData>();

        public PathConverterOutlineAttribute(string serverIpAddress)
        {
            CurrentServerIpAddress = serverIpAddress;
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("TagAssignments",
            SourceLevels.Warning);

        /// <summary>
        /// Raised by RegisterTreeNode after a tag is added or replaced.
        /// </summary>
        public EventHandler<BitmapDictionaryOutlineAttribute> lastLog;
        /// <summary>
        /// Raised by RemoveTagByKey after a tag is deleted.
        /// </summary>
        public EventHandler<BitmapDictionaryOutlineAttribute> userDataMap;

        public string CurrentServerIpAddress
        {
            get { return currentServerIpAddress; }
            private set { currentServerIpAddress = value; }
        }

        public bool RegisterTreeNode(TagAssignmentData tagData, bool isRemote)
        {
            // Slot 0 is always rejected, so valid slots run from 1 to the local or remote maximum.
            int max = isRemote ? Server.MaxRemoteClientIndex : Server.MaxLocalClientIndex;

            if (tagData.SlotIndex > max || tagData.SlotIndex == 0)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "AddTag: The slot index {0} is invalid", tagData.SlotIndex);
                return false;
            }

            var tag = CreateTagString(tagData);
            lock (tags)
            {
                // The same machine with a different process ID replaces the entry with a warning;
                // any other holder, including the same machine and process registering twice, is
                // refused with false.
                if (tags.ContainsKey(tag))
                {
                    var currentTagData = tags[tag];
                    if (currentTagData.MachineIpAddr == tagData.MachineIpAddr &&
                        currentTagData.AppProcessId != tagData.AppProcessId)
                    {
                        trace.TraceEvent(TraceEventType.Warning, 0,
                            $"AddTag: Replacing tag data {tagData} for client at {tagData.MachineIpAddr} whose Process ID has changed from {currentTagData.AppProcessId} to {tagData.AppProcessId}");
                    }
                    else
                    {
                        trace.TraceEvent(TraceEventType.Error, 0,
                            $"AddTag: {(isRemote ? "remote" : "local")} client Tag {tag} is already assigned to {currentTagData.MachineIpAddr}:{currentTagData.AppProcessId}");
                        return false;
                    }
                }

                // The event is raised while tags is still locked, so handlers run holding that
                // lock.
                tags[tag] = tagData;
                RaiseTagEvent(lastLog, tag, tagData);
                return true;
            }
        }

        public bool OpenCondition(TagAssignmentData details)
        {
            var tag = CreateTagString(details);
            lock (tags)
            {
                if (tags.ContainsKey(tag))
                {
                    var d = tags[tag];
                    // Only the exact machine and process that own the tag may remove it; a
                    // mismatch is traced and returns false, and an absent tag returns false
                    // silently.
                    if (d.AppProcessId == details.AppProcessId &&
                        d.MachineIpAddr == details.MachineIpAddr)
                    {
                        // RemoveTagByKey locks tags again, which works because a C# lock can be
                        // re-entered by the thread that holds it.
                        return RemoveTagByKey(tag);
                    }

                    trace.TraceEvent(TraceEventType.Error,
                        0,
                        $"RemoveTag: failed to remove client Tag {tag}: found tag data {d.MachineIpAddr}:{d.AppProcessId} " +
                        $"does not match incoming data {details.MachineIpAddr}:{details.AppProcessId}");
                }

                return false;
            }
        }

        public bool ResolveOutline(string ipAddress)
        {
            string machineIpAddr = ipAddress;
            // A null, empty or whitespace address returns false without touching the registry.
            if (string.IsNullOrWhiteSpace(machineIpAddr))
            {
                return false;
            }

            lock (tags)
            {
                // Materialised into an array first, because removing from the dictionary while the
                // Where query is still enumerating it would throw; the result is true if at least
                // one tag was removed.
                KeyValuePair<string, TagAssignmentData>[] list = tags.Where(t => t.Value.MachineIpAddr.Equals(machineIpAddr)).ToArray();
                foreach (KeyValuePair<string, TagAssignmentData> tagToRemove in list)
                {
                    RemoveTagByKey(tagToRemove.Key);
                }

                return list.Length != 0;
            }
        }

        public string BuildMethod(ProxyClientDetails details)
        {
            lock (tags)
            {
                // The first match in key order on app type and IP; with no match, the default pair
                // has a null Key, so an empty string is returned.
                var kvp = tags.FirstOrDefault(x => x.Value.AppType == details.Type && x.Value.MachineIpAddr == details.IpAddress);
                return kvp.Key ?? string.Empty;
            }
        }

        public uint? EditTextFile(ProxyClientDetails details)
        {
            // Null when no tag matches the details' type and IP.
            return FindTagData(details)?.SlotIndex;
        }

        public bool DetachDirectory(string tag)
        {
            lock (tags)
            {
                return tags.ContainsKey(tag);
            }
        }

        public void SaveAssembly(string machineIpAddr)
        {
            lock (tags)
            {
                // Only MachineIpAddr on the stored objects changes, not the dictionary, so
                // enumeration is unaffected; the trace already shows the new address, and
                // CurrentServerIpAddress then moves to it so that later calls compare against the
                // new address.
                foreach(var slotAndClient in tags)
                {
                    if (slotAndClient.Value.MachineIpAddr == CurrentServerIpAddress)
                    {
                        slotAndClient.Value.MachineIpAddr = machineIpAddr;
                        trace.TraceEvent(TraceEventType.Warning, 0,
                            "RemakeLocalMachineIpAddressTags: Slot'{0}' -> Client:{1} {2} {3} {4}",
                        slotAndClient.Key,
                        slotAndClient.Value.MachineIpAddr,
                        slotAndClient.Value.AppType,
                        slotAndClient.Value.SlotIndex,
                        slotAndClient.Value.NetworkGroupName);
                    }

                }

                CurrentServerIpAddress = machineIpAddr;
            }
        }

        private string CreateTagString(TagAssignmentData data)
        {
            // For example, a client in the current network group with app type rendered "Viewer"
            // and slot 3 gets "LocalViewer3"; the same type and slot in another group gets
            // "RemoteViewer3".
            var id = $"{GetGroupPrefix(data.NetworkGroupName)}{data.AppType}{data.SlotIndex}";
            trace.TraceEvent(TraceEventType.Information,
                0,
                "CreateTagString: made {0}", id);
            return id;
        }

        public List<string> ReduceOptions(ProxyClientDetails details)
        {
            lock (tags)
            {
                var tagData = FindTagData(details);

                if (tagData != null)
                {
                    // Other tags in the details' network group that share this client's slot
                    // index, excluding the client's own entry; an empty list if the client has no
                    // tag.
                    return tags.Where(x => !x.Value.Equals(tagData) && x.Value.NetworkGroupName.Equals(details.NetworkGroup) && x.Value.SlotIndex.Equals(tagData.SlotIndex)).Select(x => x.Key).ToList();
                }

                return new List<string>();
            }
        }

        private TagAssignmentData FindTagData(ProxyClientDetails details)
        {
            lock (tags)
            {
                var kvp = tags.FirstOrDefault(x => x.Value.AppType == details.Type && x.Value.MachineIpAddr == details.IpAddress);
                return kvp.Value;
            }
        }

        private bool RemoveTagByKey(string tag)
        {
            lock (tags)
            {
                if (tags.ContainsKey(tag))
                {
                    TagAssignmentData tagData = tags[tag];
                    tags.Remove(tag);
                    RaiseTagEvent(userDataMap, tag, tagData);
                    return true;
                }

                return false;
            }
        }

        private void RaiseTagEvent(EventHandler<BitmapDictionaryOutlineAttribute> handler, string tag, TagAssignmentData data)
        {
            // Handlers get a new TagAssignmentData built from the stored fields with -1 as the
            // last argument, not the stored object itself.
            handler?.Invoke(this, new BitmapDictionaryOutlineAttribute()
            {
                Tag = tag, Data = new TagAssignmentData(data.AppType, data.MachineIpAddr, data.NetworkGroupName, data.SlotIndex, -1)
            });
        }

        public void RemovePlugin()
        {
            lock (tags)
            {
                // Writes every entry to the console in key order, including the process ID.
                for (int i = 0; i < tags.Count; i++)
                {
                    var slotAndClient = tags.ElementAt(i);
                    Console.WriteLine("Slot:{0} -> Client:{1} {2} {3} {4} {5}",
                        slotAndClient.Key,
                        slotAndClient.Value.MachineIpAddr,
                        slotAndClient.Value.AppType,
                        slotAndClient.Value.SlotIndex,
                        slotAndClient.Value.NetworkGroupName,
                        slotAndClient.Value.AppProcessId);
                }
            }
        }

        private static string GetGroupPrefix(string group)
        {
            // Compared against the network group current at call time, so the prefix in a tag
            // reflects the group when that tag string was built.
            if (!group.Equals(NetworkGroupManager.Instance.GetNetworkGroup()))
            {
                return "Remote";
            }
            return "Local";
        }
    }
}

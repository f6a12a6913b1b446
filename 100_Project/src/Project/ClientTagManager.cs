/*
 * Keeps the assignment of slot tags to client machines, keyed by strings such as
 * "LocalAudioServer2", and raises TagAdded and TagRemoved as entries come and go. Each key
 * combines whether the data's network group is the current one, the app type and the slot index,
 * so each such combination can be assigned only once. Every access locks the dictionary, and
 * events are raised while that lock is held, so handlers run inside it. GetTagForClient maps a
 * connected client back to its key by type and IP.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;

// ReSharper disable once CheckNamespace
namespace Project
{
    internal class TagAssignmentEventArgs : EventArgs
    {
        private string tag;
        private TagAssignmentData data;

        public TagAssignmentEventArgs()
        {
        }
        public string Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        public TagAssignmentData Data
        {
            get { return data; }
            set { data = value; }
        }
    }

    internal class TagAssignmentManager
    {
        private readonly SortedDictionary<string, TagAssignmentData> tagAssignments = new SortedDictionary<string, TagAssignmentData>();
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("TagAssignments", SourceLevels.Warning);

        /// <summary>
        /// Changed only by UpdateLocalIpAddress, which uses the old value to find the entries to
        /// rewrite.
        /// </summary>
        private string localIpAddress;
        public EventHandler<TagAssignmentEventArgs> TagAdded;
        public EventHandler<TagAssignmentEventArgs> TagRemoved;

        public TagAssignmentManager(string localIpAddress)
        {
            this.localIpAddress = localIpAddress;
        }

        public bool AddTag(TagAssignmentData data)
        {
            // Rejects slot 0 and slots above Server.MaxLocalClientIndex, then rejects an
            // already-used key without replacing its data. Example: an AudioServer in slot 2 of
            // the current group becomes "LocalAudioServer2", and adding it again returns false.
            if (data.SlotIndex > Server.MaxLocalClientIndex || data.SlotIndex == 0)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "AddTag: The slot index {0} is invalid", data.SlotIndex);
                return false;
            }

            var tagString = CreateTagString(data);

            lock (tagAssignments)
            {
                if (tagAssignments.ContainsKey(tagString))
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                        "AddTag: Tag {0} is already assigned to {1}", tagString, tagAssignments[tagString].MachineIpAddr);
                    return false;
                }
                tagAssignments[tagString] = data;
                FireTagEvent(TagAdded, tagString, data);
                return true;
            }

        }

        public bool RemoveTag(TagAssignmentData data)
        {
            // The key is rebuilt from the current network group. Data added while another group
            // was current therefore maps to a different key and is not found.
            var tagString = CreateTagString(data);

            lock (tagAssignments)
            {
                return RemoveTagString(tagString);
            }
        }

        public bool RemoveTagsForIp(string ipAddress)
        {
            if (string.IsNullOrWhiteSpace(ipAddress)) return false;

            lock (tagAssignments)
            {
                // ToArray snapshots the matches because RemoveTagString changes the dictionary,
                // which a live enumeration would not allow.
                var keys = tagAssignments.Where(kp => kp.Value.MachineIpAddr.Equals(ipAddress)).ToArray();
                foreach (var k in keys)
                {
                    RemoveTagString(k.Key);
                }
                return keys.Any();
            }
        }

        public string GetTagForClient(ProxyClientDetails details)
        {
            lock (tagAssignments)
            {
                // Takes the first match in key order. With no match, the default pair has a null
                // key, so an empty string is returned.
                var tagKp = tagAssignments.FirstOrDefault(kp => kp.Value.AppType == details.Type && kp.Value.MachineIpAddr == details.IpAddress);
                return tagKp.Key ?? string.Empty;
            }
        }

        public bool HasTag(string tag)
        {
            lock (tagAssignments)
            {
                return tagAssignments.ContainsKey(tag);
            }
        }

        public void UpdateLocalIpAddress(string newIpAddress)
        {
            lock (tagAssignments)
            {
                foreach (var kp in tagAssignments)
                {
                    // Rewrites the matching data objects in place; the keys stay as they were,
                    // since they hold no IP.
                    if (kp.Value.MachineIpAddr == localIpAddress)
                    {
                        kp.Value.MachineIpAddr = newIpAddress;
                        Console.WriteLine("Slot:{0} -> Client:{1} {2} {3} {4}", kp.Key, kp.Value.MachineIpAddr, kp.Value.AppType, kp.Value.SlotIndex, kp.Value.NetworkGroupName);
                    }
                }
                localIpAddress = newIpAddress;
            }
        }

        private string CreateTagString(TagAssignmentData data)
        {
            // Local means the data's NetworkGroupName equals NetworkGroupManager's current group
            // at the time of the call.
            var isLocal = data.NetworkGroupName.Equals(NetworkGroupManager.Instance.GetNetworkGroup());
            var tagString = string.Format("{0}{1}{2}", isLocal ? "Local" : "Remote", data.AppType, data.SlotIndex);
            trace.TraceEvent(TraceEventType.Information, 0, "CreateTagString: made {0}", tagString);
            return tagString;
        }

        private bool RemoveTagString(string tag)
        {
            // Callers already hold this lock, and Monitor locks are re-entrant for the same
            // thread, so taking it again does not block.
            lock (tagAssignments)
            {
                if (tagAssignments.ContainsKey(tag))
                {
                    var data = tagAssignments[tag];
                    tagAssignments.Remove(tag);
                    FireTagEvent(TagRemoved, tag, data);
                    return true;
                }
                return false;
            }
        }

        private void FireTagEvent(EventHandler<TagAssignmentEventArgs> handler, string tag, TagAssignmentData data)
        {
            var handlerCopy = handler;
            if (handlerCopy != null)
            {
                // Handlers receive a new TagAssignmentData built from four fields, not the stored
                // instance.
                handlerCopy.Invoke(this, new TagAssignmentEventArgs { Tag = tag, Data = new TagAssignmentData(data.AppType, data.MachineIpAddr, data.NetworkGroupName, data.SlotIndex) });
            }
        }

        public void DumpTags()
        {
            lock (tagAssignments)
            {

                foreach (var kp in tagAssignments)
                {
                    Console.WriteLine("Slot:{0} -> Client:{1} {2} {3} {4}", kp.Key, kp.Value.MachineIpAddr, kp.Value.AppType, kp.Value.SlotIndex, kp.Value.NetworkGroupName);
                }
            }

        }
    }
}

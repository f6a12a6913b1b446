using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.NetworkDatabaseLib;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;

namespace Project
{
    // Concurrency:
    // We can hod on to the lock longer than we need to, for the purposes of this lib...
    // Operations appear to occur in this order: First, Adding or Removing tags from the collection.  These are happening at a fairly low rate (~ one per second).
    // The range of the Keys (Slot) is from 1-16.  The server process always has its expected slot number available to it when it logs in.
    // Second type of operation is a lookup using a string generated from value data to get the key and slot tag.
    // Third, to see if tags have been added (this includes the local server machine, since we add and remove all tags it needs).
    // Least frequent, to remove all tags with the same machine string (for the case where a machine disconnected without cleanup).
    // To lookup a slot tag, only a small number of tags available at a time (<30), so we have time.  We are worried about the Dictionary iterator throwing
    // an exception if there are asynchronous add or remove operations happening in a different thread.
    // Even worrying about the dictionary benchmarks is probably a premature optimization
    // (http://stackoverflow.com/questions/1291508/generic-dictionary-high-performance-lookup).
    // For a small number of objects, a simple overload of GetHashCode() and Equals() might be the way to go.

    // Another alternative is a Thread-safe ConcurrentDictionary:
    // string key 'machine name + process id' hopefully wouldn't collide and we have plenty of slots.
    // Data is 16 possible slot numbers and a Client (three byte-sized attributes).
    // http://msdn.microsoft.com/en-us/library/dd287089.aspx
    // https://msdn.microsoft.com/en-us/library/dd997305(v=vs.110).aspx
    // We should wrap everything we need to do with the collection into a class...  
    // Do reads and writes while locking on the same private object instance for this collection.
    // http://www.codeproject.com/Articles/211314/A-Generic-Threadsafe-Implementation-of-Some-Collec

    // https://msdn.microsoft.com/en-us/library/6tc79sx1(v=vs.110).aspx
    internal class TagAssignments
    {
        /// <summary>
        /// Plain delegate fields, not events, so outside code may also assign or invoke them
        /// directly.
        /// </summary>
        public EventHandler<TagEventArgs> TagAdded = null;
        public EventHandler<TagEventArgs> TagRemoved = null;

        /// <summary>
        /// Keyed by the string from CreateTagString, e.g. "Local" + app type + slot 3; one client
        /// per key.
        /// </summary>
        private readonly SortedDictionary<string, TagAssignmentData> tags = new SortedDictionary<string, TagAssignmentData>();
        private string currentServerIpAddress;
        public TagAssignments(string serverIpAddress)
        {
            CurrentServerIpAddress = serverIpAddress;
        }
        private static readonly SeverityTraceSource TAG = new SeverityTraceSource("TagAssignments", SourceLevels.Warning);


        public string CurrentServerIpAddress
        {
            get { return currentServerIpAddress; }
            private set { currentServerIpAddress = value; }
        }

        public bool AddTag(TagAssignmentData tagData, bool isRemote)
        {
            int maxSlots = isRemote ? Server.MaxRemoteClientIndex : Server.MaxLocalClientIndex;
            // Slot 0 is never valid; the upper bound differs for remote and local clients.
            if (tagData.SlotIndex > maxSlots || tagData.SlotIndex == 0)
            {
                TAG.TraceEvent(TraceEventType.Error, 0, "AddTag: The slot index {0} is invalid", tagData.SlotIndex);
                return false;
            }

            String retStr = CreateTagString(tagData);
            lock (tags)
            {
                if (tags.ContainsKey(retStr))
                {
                    TagAssignmentData temp = tags[retStr];
                    // Same machine with a new process ID is taken as a restarted client and
                    // overwrites the old entry.
                    if (temp.MachineIpAddr == tagData.MachineIpAddr && temp.AppProcessId != tagData.AppProcessId)
                    {
                        // If the machine IP and private tag are the same but process ID has changed, just replace everything and trace that data was updated
                        // This could occur in the case of a server process that quickly disconnected and crashed and failed to clear stale data from
                        // the remote server, but then successfully restarted and connected again
                        TAG.TraceEvent(TraceEventType.Warning, 0, string.Format("AddTag: Replacing tag data {0} for client at {1} whose Process ID has changed from {2} to {3}",
                            tagData, tagData.MachineIpAddr, temp.AppProcessId, tagData.AppProcessId));
                    }
                    else
                    {
                        // Any other clash, including the same process re-adding, is refused and
                        // the existing holder kept.
                        TAG.TraceEvent(TraceEventType.Error, 0,
                            string.Format("AddTag: {0} client Tag {1} is already assigned to {2}:{3}",
                            isRemote ? "remote" : "local", retStr, temp.MachineIpAddr, temp.AppProcessId));
                        return false;
                    }
                }

                tags[retStr] = tagData;
                RaiseTagEvent(TagAdded, retStr, tagData);
                return true;
            }
        }

        public bool RemoveTag(TagAssignmentData tagData)
        {
            String retStr = CreateTagString(tagData);
            lock (tags)
            {
                if (tags.ContainsKey(retStr))
                {
                    TagAssignmentData temp = tags[retStr];
                    // Only the process that owns the tag can remove it; a mismatch leaves the tag
                    // in place.
                    if (temp.AppProcessId == tagData.AppProcessId &&
                        temp.MachineIpAddr == tagData.MachineIpAddr)
                    {
                        return RemoveTagByKey(retStr);
                    }
                    else
                    {
                        // only trace on error...
                        TAG.TraceEvent(TraceEventType.Error, 0, String.Format("RemoveTag: failed to remove client Tag {0}: found tag data {1}:{2} ", retStr, temp.MachineIpAddr, temp.AppProcessId) +
                            String.Format("does not match incoming data {0}:{1}", tagData.MachineIpAddr, tagData.AppProcessId));
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Removes every tag on a machine, for a machine that left without cleanup; true if
        /// anything was removed.
        /// </summary>
        public bool RemoveMachineTags(string machineIpAddr)
        {
            if (String.IsNullOrWhiteSpace(machineIpAddr))
            {
                return false;
            }
            lock (tags)
            {
                // Without a conversion to an array, we get: System.InvalidOperationException
                // Message=Collection was modified after the enumerator was instantiated.
                KeyValuePair<string, TagAssignmentData>[] keys = (from item in tags
                                                                  where item.Value.
                                                                  MachineIpAddr.Equals(machineIpAddr)
                                                                  select item).ToArray();

                foreach (var item in keys)
                {
                    RemoveTagByKey(item.Key);
                }
                // An empty IP returns false above before taking the lock.
                return keys.Length != 0;
            }
        }

        public String GetClientTag(ProxyClientDetails clientDetails)
        {
            lock (tags)
            {
                // Returns the first tag in key order matching type and IP; several matches give
                // only that one.
                var tagDataArg = (from item in tags
                                  where item.Value.AppType == (clientDetails.Type) &&
                                  item.Value.MachineIpAddr == clientDetails.IpAddress
                                  select item).FirstOrDefault();

                // Can't return the tagData.Key because if it is null, then we get an empty or default(TagAssignmentData)
                // rather than a default(KeyValuePair<string, NetTaskTypes.TagAssignmentData>) 
                // The value check to see if the key is in the dictionary would then fail...
                return tagDataArg.Key ?? string.Empty;
            }
        }

        public uint? GetSlotIndex(ProxyClientDetails clientDetails)
        {
            // Null when the client holds no tag.
            return FindTagData(clientDetails)?.SlotIndex;
        }        

        public bool ContainsTag(String tag)
        {
            lock (tags)
            {
                return tags.ContainsKey(tag);
            }
        }

        public void RemakeLocalMachineIpAddressTags(String newIpAddress)
        {
            lock (tags)
            {
                // Only the IP property is mutated, not the dictionary, so iterating here is
                // allowed.
                foreach (var item in tags)
                {
                    if (item.Value.MachineIpAddr == CurrentServerIpAddress)
                    {
                        item.Value.MachineIpAddr = newIpAddress;
                        TAG.TraceEvent(TraceEventType.Warning, 0, "RemakeLocalMachineIpAddressTags: Slot'{0}' -> Client:{1} {2} {3} {4}",
                            item.Key, item.Value.MachineIpAddr, item.Value.AppType, item.Value.SlotIndex, item.Value.NetworkGroupName);
                    }
                }
                // Updated last so the loop above compares against the old address.
                CurrentServerIpAddress = newIpAddress;
            }
        }

        private String CreateTagString(TagAssignmentData tagData)
        {
            // Group prefix comes from whether the group equals the current network group, so a
            // group change alters new keys.
            String retString = GetGroupPrefix(tagData.NetworkGroupName) + tagData.AppType + tagData.SlotIndex;
            TAG.TraceEvent(TraceEventType.Information, 0, "CreateTagString: made {0}", retString);
            return retString;
        }

        public List<String> GetTagsSharingSlot(ProxyClientDetails clientDetails)
        {
            lock (tags)
            {
                TagAssignmentData clientTagData = FindTagData(clientDetails);
                if (clientTagData != null)
                {
                    // Excludes the client's own entry by reference; matches other tags in the
                    // client's group with the same slot.
                    return (from table in tags
                            where !table.Value.Equals(clientTagData) &&
                                  table.Value.NetworkGroupName.Equals(clientDetails.NetworkGroup) &&
                                  table.Value.SlotIndex.Equals(clientTagData.SlotIndex)
                            select table.Key).ToList();
                }

                return new List<String>();
            }
        }

        private TagAssignmentData FindTagData(ProxyClientDetails clientDetails)
        {
            lock (tags)
            {

                var matches = from item in tags
                    where item.Value.AppType == (clientDetails.Type ) &&
                    item.Value.MachineIpAddr == clientDetails.IpAddress
                           select item;

                var tagDataArg = matches.FirstOrDefault();
                // FirstOrDefault on no match yields a default pair whose Value is null.
                return tagDataArg.Value;
            }
        }

        private bool RemoveTagByKey(String tag)
        {
            // Monitor locks are reentrant, so calls from AddTag/RemoveTag already holding the lock
            // proceed.
            lock (tags)
            {
                if (tags.ContainsKey(tag))
                {
                    var tagData = tags[tag];
                    tags.Remove(tag);
                    RaiseTagEvent(TagRemoved, tag, tagData);
                    return true;
                }

                return false;
            }
        }

        private void RaiseTagEvent(EventHandler<TagEventArgs> handler, String tag, TagAssignmentData tagData)
        {
            // Handlers run under the tags lock and get a copy without the process ID, so they
            // cannot alter stored data.
            handler?.Invoke(this,
                new TagEventArgs() { Tag = tag,
                    Data = new TagAssignmentData(tagData.AppType, tagData.MachineIpAddr,
                        tagData.NetworkGroupName, tagData.SlotIndex) });
        }

        public void DumpTags()
        {
            lock (tags)
            {
                foreach (var item in tags)
                {
                    Console.WriteLine("Slot:{0} -> Client:{1} {2} {3} {4} {5}",
                        item.Key, item.Value.MachineIpAddr, item.Value.AppType, item.Value.SlotIndex,
                        item.Value.NetworkGroupName, item.Value.AppProcessId);
                }
            }
        }

        private static String GetGroupPrefix(String networkGroupName)
        {
            // Throws if networkGroupName is null.
            if (!networkGroupName.Equals(NetworkGroupManager.Instance.GetNetworkGroup()))
            {
                return "Remote";
            }
            return "Local";
        }
    }

    internal class TagEventArgs : EventArgs
    {
        public String Tag { get; set; }
        public TagAssignmentData Data { get; set; }
    }

}

/*
 * Keeps a sorted map from slot tag strings to TagAssignmentData, recording which machine and
 * process holds each slot. A tag joins a Local or Remote prefix, the app type and the slot index;
 * the prefix depends on whether the data's network group equals the current one. BatchBuildServer
 * adds or replaces entries and raises firstAddress. Every removal goes through RemoveTagByKey,
 * which raises rootLog. Every map access locks on tagMap, and both events are raised while that
 * lock is held. Lookups by ProxyClientDetails match on app type and IP address and return the
 * first match in key order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.ProjectLib;
using Severity = PRIRORA.Severity;

namespace Project
{
    internal class XmlFileListDirectoryManager
    {
        /// <summary>
        /// This log is shared by all instances. At the Warning level set here, the
        /// Information-level trace in CreateTagString is filtered out.
        /// </summary>
        private static readonly PRIRORA.Severity.SeverityTraceSource Log = new PRIRORA.Severity.SeverityTraceSource(
            "TagAssignments",
            SourceLevels.Warning);

        /// <summary>
        /// This is raised after a tag is added or replaced. It is a public field, so subscribers
        /// attach to it directly.
        /// </summary>
        public EventHandler<BuilderEditorDirectoryManager> firstAddress;
        private readonly SortedDictionary<string, TagAssignmentData> tagMap = new SortedDictionary<string, TagAssignmentData>();

        /// <summary>
        /// This is raised after a tag is removed, whichever public method caused the removal.
        /// </summary>
        public EventHandler<BuilderEditorDirectoryManager> rootLog;

        public XmlFileListDirectoryManager(string serverIpAddress)
        {
            CurrentServerIpAddress = serverIpAddress;
        }

        /// <summary>
        /// RemoveTeltanex changes this. Entries whose MachineIpAddr equals it are rewritten when
        /// the server's address changes.
        /// </summary>
        public string CurrentServerIpAddress { get; private set; }

        public bool BatchBuildServer(TagAssignmentData tagData, bool isRemote)
        {
            // Valid slots run from 1 up to the local or remote maximum, inclusive. Slot 0 and any
            // slot above the maximum are rejected before the lock is taken.
            var maxIndex = isRemote ? Server.MaxRemoteClientIndex : Server.MaxLocalClientIndex;
            if ((tagData.SlotIndex > maxIndex) || (tagData.SlotIndex == 0))
            {
                Log.TraceEvent(TraceEventType.Error, 0, "AddTag: The slot index {0} is invalid", tagData.SlotIndex);
                return false;
            }

            var tag = CreateTagString(tagData);
            lock (tagMap)
            {
                // A taken tag may be replaced only when the stored entry has the same machine IP
                // and a different process ID. A different machine, or the same process registering
                // twice, is rejected.
                if (tagMap.ContainsKey(tag))
                {
                    var existing = tagMap[tag];
                    if ((existing.MachineIpAddr == tagData.MachineIpAddr) && (existing.AppProcessId != tagData.AppProcessId))
                    {
                        Log.TraceEvent(
                            TraceEventType.Warning,
                            0,
                            string.Format(
                                "AddTag: Replacing tag data {0} for client at {1} whose Process ID has changed from {2} to {3}",
                                tagData,
                                tagData.MachineIpAddr,
                                existing.AppProcessId,
                                tagData.AppProcessId));
                    }
                    else
                    {
                        Log.TraceEvent(
                            TraceEventType.Error,
                            0,
                            string.Format(
                                "AddTag: {0} client Tag {1} is already assigned to {2}:{3}",
                                isRemote ? "remote" : "local",
                                tag,
                                existing.MachineIpAddr,
                                existing.AppProcessId));
                        return false;
                    }
                }

                // On replacement the indexer overwrites the old entry. Only firstAddress is
                // raised; rootLog is not raised for the displaced data.
                tagMap[tag] = tagData;

                NotifyTagAssignmentChanged(firstAddress, tag, tagData);
                return true;
            }
        }

        public bool SaveReference(TagAssignmentData tagData)
        {
            // The entry is removed only if both the process ID and the IP match. A late remove
            // from an old process after a replacement therefore fails and leaves the newer entry
            // in place.
            var tag = CreateTagString(tagData);
            lock (tagMap)
            {
                if (tagMap.ContainsKey(tag))
                {
                    var existing = tagMap[tag];
                    if ((existing.AppProcessId == tagData.AppProcessId) &&
                        (existing.MachineIpAddr == tagData.MachineIpAddr))
                    {
                        return RemoveTagByKey(tag);
                    }

                    Log.TraceEvent(
                        TraceEventType.Error,
                        0,
                        string.Format(
                            "RemoveTag: failed to remove client Tag {0}: found tag data {1}:{2} ",
                            tag,
                            existing.MachineIpAddr,
                            existing.AppProcessId) + string.Format(
                            "does not match incoming data {0}:{1}",
                            tagData.MachineIpAddr,
                            tagData.AppProcessId));
                }

                // A tag that is not in the map also returns false, but this case is not logged.
                return false;
            }
        }

        public bool DetachPackage(string ipAddress)
        {
            // Null or blank addresses return false without taking the lock.
            if (string.IsNullOrWhiteSpace(ipAddress))
            {
                return false;
            }

            lock (tagMap)
            {
                // ToArray takes a snapshot of the matches, so removing entries does not change the
                // dictionary while Where is still enumerating it. All tags for the IP are removed,
                // whatever their app type or process, and each removal raises rootLog.
                var matches = tagMap.Where(pair => pair.Value.MachineIpAddr.Equals(ipAddress)).ToArray();

                foreach (var match in matches)
                {
                    RemoveTagByKey(match.Key);
                }

                return matches.Length != 0;
            }
        }

        public string ShowSymbol(ProxyClientDetails details)
        {
            lock (tagMap)
            {
                // With no match, FirstOrDefault returns a default pair whose Key is null, and the
                // ?? operator turns that into string.Empty.
                return tagMap.FirstOrDefault(
                           pair => pair.Value.AppType == details.Type && pair.Value.MachineIpAddr == details.IpAddress).Key ?? string.Empty;
            }
        }

        public uint? DeployMenu(ProxyClientDetails details)
        {
            // This is null when no entry matches the client's type and IP.
            return FindTagData(details)?.SlotIndex;
        }

        public bool PublishPartition(string tag)
        {
            lock (tagMap)
            {
                // Matching is exact, so the tag passed in must include its Local or Remote prefix.
                return tagMap.ContainsKey(tag);
            }
        }

        public void RemoveTeltanex(string newIpAddress)
        {
            lock (tagMap)
            {
                // Changing a property of each stored value does not change the dictionary's
                // structure, so editing it during enumeration is allowed. The keys stay the same
                // because they do not contain the IP.
                foreach (var entry in tagMap)
                {
                    if (entry.Value.MachineIpAddr == CurrentServerIpAddress)
                    {
                        entry.Value.MachineIpAddr = newIpAddress;
                        Log.TraceEvent(
                            TraceEventType.Warning,
                            0,
                            "RemakeLocalMachineIpAddressTags: Slot'{0}' -> Client:{1} {2} {3} {4}",
                            entry.Key,
                            entry.Value.MachineIpAddr,
                            entry.Value.AppType,
                            entry.Value.SlotIndex,
                            entry.Value.NetworkGroupName);
                    }
                }

                // The current address is updated after the loop, so every entry is compared with
                // the old address.
                CurrentServerIpAddress = newIpAddress;
            }
        }

        private string CreateTagString(TagAssignmentData tagData)
        {
            // For example, data whose group matches the current one, whose AppType renders as
            // Editor and whose SlotIndex is 3 gives "LocalEditor3". The IP and process ID are not
            // part of the tag.
            var tag = $"{GetGroupPrefix(tagData.NetworkGroupName)}{tagData.AppType}{tagData.SlotIndex}";
            Log.TraceEvent(TraceEventType.Information, 0, "CreateTagString: made {0}", tag);
            return tag;
        }

        public List<string> QuoteProject(ProxyClientDetails details)
        {
            lock (tagMap)
            {
                // FindTagData locks tagMap again, which is fine because Monitor locks are
                // reentrant. The result lists the other tags in details.NetworkGroup that share
                // this client's slot index, leaving out its own entry by Equals. The list is empty
                // if the client has no entry.
                var ownTagData = FindTagData(details);
                return ownTagData != null
                           ? tagMap.Where(
                                       pair => !pair.Value.Equals(ownTagData) &&
                                               pair.Value.NetworkGroupName.Equals(details.NetworkGroup) &&
                                               pair.Value.SlotIndex.Equals(ownTagData.SlotIndex))
                                   .Select(pair => pair.Key)
                                   .ToList()
                           : new List<string>();
            }
        }

        private TagAssignmentData FindTagData(ProxyClientDetails details)
        {
            lock (tagMap)
            {
                var match = tagMap.FirstOrDefault(
                    pair => pair.Value.AppType == details.Type && pair.Value.MachineIpAddr == details.IpAddress);
                // With no match, this is the default pair's Value, which is null.
                return match.Value;
            }
        }

        /// <summary>
        /// SaveReference and DetachPackage call this while already holding the lock. The nested
        /// lock is reentrant, so it does not deadlock.
        /// </summary>
        private bool RemoveTagByKey(string tag)
        {
            lock (tagMap)
            {
                if (tagMap.ContainsKey(tag))
                {
                    var tagData = tagMap[tag];
                    tagMap.Remove(tag);
                    NotifyTagAssignmentChanged(rootLog, tag, tagData);
                    return true;
                }

                return false;
            }
        }

        private void NotifyTagAssignmentChanged(EventHandler<BuilderEditorDirectoryManager> handler, string tag, TagAssignmentData tagData)
        {
            var eventHandler = handler;
            // Subscribers receive a new TagAssignmentData with -1 as its process ID, not the
            // stored object. Changing it therefore does not touch the map.
            eventHandler?.Invoke(this, new BuilderEditorDirectoryManager
            {
                Tag = tag,
                Data = new TagAssignmentData(tagData.AppType, tagData.MachineIpAddr, tagData.NetworkGroupName, tagData.SlotIndex, -1)
            });
        }

        public void UpdateStore()
        {
            lock (tagMap)
            {
                foreach (var entry in tagMap)
                {
                    // Writes every entry to the console in key order while holding the lock.
                    System.Console.WriteLine(
                        "Slot:{0} -> Client:{1} {2} {3} {4} {5}",
                        entry.Key,
                        entry.Value.MachineIpAddr,
                        entry.Value.AppType,
                        entry.Value.SlotIndex,
                        entry.Value.NetworkGroupName,
                        entry.Value.AppProcessId);
                }
            }
        }

        private static string GetGroupPrefix(string networkGroupName)
        {
            // The comparison uses string.Equals, which is ordinal and case-sensitive, so any group
            // name that differs from the current one gets "Remote". A null name throws here.
            return networkGroupName.Equals(NetworkGroupManager.Instance.GetNetworkGroup()) ? "Local" : "Remote";
        }
    }
}

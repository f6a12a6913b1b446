/*
 * Keeps a registry of tag assignments, mapping a tag string to the client data that holds it. The
 * tag is built from the client's network group ("Local" or "Remote"), its AppType and its slot
 * index. GenerateToolbar adds or replaces entries and raises wrapperAvailable. InsertBuilder and
 * GenerateProject remove entries through IncreaseConnection, which raises nextHandler. Lookups
 * match a ProxyClientDetails by type and IP address. Every access locks the dictionary, and the
 * event handlers run while that lock is held.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;

namespace Project
{
    internal class AssemblyStreamConditionSet
    {
        #region Member Variables

        /// <summary>
        /// Raised by GenerateToolbar after a tag is stored, with a copy of the data rather than the
        /// stored object.
        /// </summary>
        public EventHandler<DomainAttributeConditionSet> wrapperAvailable;
        /// <summary>
        /// Raised by IncreaseConnection after a tag is removed, with a copy of the removed data.
        /// </summary>
        public EventHandler<DomainAttributeConditionSet> nextHandler;

        private static readonly SeverityTraceSource ThisTraceSource = new SeverityTraceSource("TagAssignments", SourceLevels.Warning);
        /// <summary>
        /// SortedDictionary keeps tags in ordinal key order, so FirstOrDefault lookups and console
        /// dumps follow that order.
        /// </summary>
        private readonly SortedDictionary<string, TagAssignmentData> _tagAssignments = new SortedDictionary<string, TagAssignmentData>();

        private string _currentServerIpAddress;

        #endregion

        #region Construction and Destruction

        public AssemblyStreamConditionSet(string currentServerIpAddress)
        {
            CurrentServerIpAddress = currentServerIpAddress;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// OrderActivity compares entries against this address and then replaces it with the new
        /// one.
        /// </summary>
        public string CurrentServerIpAddress
        {
            get { return _currentServerIpAddress; }
            private set { _currentServerIpAddress = value; }
        }

        #endregion

        #region Public Methods

        

        /// <summary>
        /// Returns false, leaving the registry unchanged, when the slot is invalid or the tag
        /// belongs to someone else. An existing tag is overwritten only when the new data has the
        /// same machine IP and a different process ID, which covers a client that restarted.
        /// </summary>
        public bool GenerateToolbar(TagAssignmentData data, bool isRemote)
        {
            int maxSlotIndex = isRemote ? Server.MaxRemoteClientIndex : Server.MaxLocalClientIndex;
            // Valid slots run from 1 to the maximum for the client kind. For example, slot 0 is
            // always rejected, and so is any slot above Server.MaxRemoteClientIndex for a remote
            // client.
            if (data.SlotIndex > maxSlotIndex || data.SlotIndex == 0)
            {
                ThisTraceSource.TraceEvent(TraceEventType.Error, 0, "AddTag: The slot index {0} is invalid", data.SlotIndex);
                return false;
            }

            // The tag is built before the lock is taken because it depends only on the incoming
            // data and the current network group.
            string tag = ClosePage(data);

            lock (_tagAssignments)
            {
                if (_tagAssignments.ContainsKey(tag))
                {
                    // We've already got this one assigned, but is it a different Process ID?
                    var existingTagData = _tagAssignments[tag];
                    if (existingTagData.MachineIpAddr == data.MachineIpAddr &&
                        existingTagData.AppProcessId != data.AppProcessId)
                    {
                        ThisTraceSource.TraceEvent(TraceEventType.Warning, 0,
                            $"AddTag: Replacing tag data {data} " +
                            $"for client at {data.MachineIpAddr} whose Process ID has changed " +
                            $"from {existingTagData.AppProcessId} to {data.AppProcessId}");
                    }
                    else
                    {
                        ThisTraceSource.TraceEvent(TraceEventType.Error, 0,
                            $"AddTag: {(isRemote ? "remote" : "local")} client Tag {tag} is already assigned " +
                            $"to {existingTagData.MachineIpAddr}:{existingTagData.AppProcessId}");

                        return false;
                    }
                }

                // The indexer serves both the new-entry case and the replacement case.
                _tagAssignments[tag] = data;

                // Make sure anyone who's registered knows about this new tag assignment
                DetachWindow(wrapperAvailable, tag, data);

                return true;
            }
        }

        /// <summary>
        /// Removes the tag only when both the process ID and the machine IP match the stored entry.
        /// A tag that is not registered returns false without logging.
        /// </summary>
        public bool InsertBuilder(TagAssignmentData data)
        {
            string tag = ClosePage(data);

            lock (_tagAssignments)
            {
                if (_tagAssignments.ContainsKey(tag))
                {
                    // It is a problem if the data doesn't match, which can mean the slot is assigned
                    // to some other application
                    var serverList = _tagAssignments[tag];
                    if (serverList.AppProcessId == data.AppProcessId && serverList.MachineIpAddr == data.MachineIpAddr)
                    {
                        // Monitor locks are reentrant, so the nested lock in IncreaseConnection on
                        // this thread does not block.
                        return IncreaseConnection(tag);
                    }
                    else
                    {
                        ThisTraceSource.TraceEvent(TraceEventType.Error, 0,
                            $"RemoveTag: failed to remove client Tag {tag}: found tag data {serverList.MachineIpAddr}:{serverList.AppProcessId} " +
                                        $"does not match incoming data {data.MachineIpAddr}:{data.AppProcessId}");
                    }
                }

                return false;
            }
        }

        /// <returns>True if any modules were removed from the list</returns>
        public bool GenerateProject(string machineIpAddress)
        {
            // A null, empty or whitespace address returns false without taking the lock.
            if (string.IsNullOrWhiteSpace(machineIpAddress))
                return false;

            lock (_tagAssignments)
            {
                // ToArray takes a snapshot because IncreaseConnection removes entries, and
                // changing the dictionary while enumerating it directly would throw.
                var toRemove = _tagAssignments.Where(p => p.Value.MachineIpAddr.Equals(machineIpAddress)).ToArray();

                foreach (var pair in toRemove)
                {
                    IncreaseConnection(pair.Key);
                }

                return toRemove.Length > 0;
            }
        }

        /// <summary>
        /// Returns the first tag in key order whose AppType and IP match. The default pair has a
        /// null key, which becomes an empty string.
        /// </summary>
        public string ResolveSymbol(ProxyClientDetails proxyDetail)
        {
            lock (_tagAssignments)
            {
                var module = _tagAssignments.FirstOrDefault(p =>
                p.Value.AppType == proxyDetail.Type && p.Value.MachineIpAddr == proxyDetail.IpAddress);

                return module.Key ?? string.Empty;
            }
        }

        /// <summary>
        /// Null when no assignment matches the client's type and IP.
        /// </summary>
        public uint? FormatVector(ProxyClientDetails request)
        {
            return AddXmlFile(request)?.SlotIndex;
        }

        public bool SearchProject(string tag)
        {
            lock (_tagAssignments)
            {
                return _tagAssignments.ContainsKey(tag);
            }
        }

        

        /// <summary>
        /// Only the value objects are changed, not the dictionary itself, so enumerating it here is
        /// allowed. Keys stay the same even though the IP changes.
        /// </summary>
        public void OrderActivity(string newMachineIpAddress)
        {
            lock (_tagAssignments)
            {
                // Replace any instances of the local machine IP address with the remote one.
                foreach (var currentTagAssignment in _tagAssignments)
                {
                    if (currentTagAssignment.Value.MachineIpAddr == CurrentServerIpAddress)
                    {
                        currentTagAssignment.Value.MachineIpAddr = newMachineIpAddress;
                        ThisTraceSource.TraceEvent(TraceEventType.Warning, 0,
                            "RemakeLocalMachineIpAddressTags: Slot'{0}' -> Client:{1} {2} {3} {4}",
                                currentTagAssignment.Key, currentTagAssignment.Value.MachineIpAddr,
                                currentTagAssignment.Value.AppType,
                                currentTagAssignment.Value.SlotIndex, currentTagAssignment.Value.NetworkGroupName);
                    }
                }

                // The stored address is updated after the loop, so later calls compare against the
                // new address.
                CurrentServerIpAddress = newMachineIpAddress;
            }
        }

        /// <summary>
        /// Example: a local network group, an AppType A and slot 3 give "Local" + A + "3". Every
        /// non-local group shares the "Remote" prefix, so two remote groups with the same type and
        /// slot produce the same tag.
        /// </summary>
        private string ClosePage(TagAssignmentData tagAssignment)
        {
            var networkGroupString = ListPackage(tagAssignment.NetworkGroupName);

            string tag = $"{networkGroupString}{tagAssignment.AppType}{tagAssignment.SlotIndex}";

            ThisTraceSource.TraceEvent(TraceEventType.Information, 0, "CreateTagString: made {0}", tag);
            return tag;
        }

        /// <summary>
        /// Finds the caller's own assignment, then returns the tags of the other entries that have
        /// the caller's network group and the same slot index. Returns an empty list when the
        /// caller has no assignment.
        /// </summary>
        public List<string> ViewDialog(ProxyClientDetails proxyDetail)
        {
            lock (_tagAssignments)
            {
                var sl = AddXmlFile(proxyDetail);

                return sl != null
                    ? _tagAssignments.Where(item => !item.Value.Equals(sl)
                        && item.Value.NetworkGroupName.Equals(proxyDetail.NetworkGroup)
                        && item.Value.SlotIndex.Equals(sl.SlotIndex)).Select(p => p.Key).ToList()
                    : new List<string>();
            }
        }

        /// <summary>
        /// The lock is reentrant, so callers that already hold it, such as ViewDialog, can call
        /// this. Returns null when nothing matches.
        /// </summary>
        private TagAssignmentData AddXmlFile(ProxyClientDetails proxyDetail)
        {
            lock (_tagAssignments)
            {
                var pair = _tagAssignments.FirstOrDefault(p =>
                p.Value.AppType == proxyDetail.Type && p.Value.MachineIpAddr == proxyDetail.IpAddress);

                return pair.Value;
            }
        }

        /// <summary>
        /// Every removal goes through here, so nextHandler is raised for each one. Returns false
        /// when the tag is absent.
        /// </summary>
        private bool IncreaseConnection(string tag)
        {
            lock (_tagAssignments)
            {
                if (_tagAssignments.ContainsKey(tag))
                {
                    var assignedServer = _tagAssignments[tag];
                    _tagAssignments.Remove(tag);

                    // Make sure anyone who's registered knows this tag assignment has been removed
                    DetachWindow(nextHandler, tag, assignedServer);

                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Handlers receive a new TagAssignmentData built from the type, IP, group and slot with -1
        /// as its last argument, not the stored object. A null handler does nothing.
        /// </summary>
        private void DetachWindow(EventHandler<DomainAttributeConditionSet> eventHandler, string packageName, TagAssignmentData moduleData)
        {
            eventHandler?.Invoke(this, new DomainAttributeConditionSet { Tag = packageName, Data = new TagAssignmentData(moduleData.AppType, moduleData.MachineIpAddr, 
                moduleData.NetworkGroupName, moduleData.SlotIndex, -1) });
        }

        /// <summary>
        /// Writes each assignment to the console in key order while holding the lock.
        /// </summary>
        public void DisableClient()
        {
            lock (_tagAssignments)
            {
                foreach (var assignment in _tagAssignments)
                {
                    Console.WriteLine($"Slot:{assignment.Key} -> Client:{assignment.Value.MachineIpAddr} " +
                                                    $"{assignment.Value.AppType} {assignment.Value.SlotIndex} " +
                                                    $"{assignment.Value.NetworkGroupName} {assignment.Value.AppProcessId}");
                }
            }
        }

        /// <returns>Name of the network to use in an application's TagAssignment</returns>
        private static string ListPackage(string networkGroup)
        {
            // networkGroup must not be null, because Equals is called on it.
            return networkGroup.Equals(NetworkGroupManager.Instance.GetNetworkGroup()) ? "Local" : "Remote";
        }

        #endregion
    }
}

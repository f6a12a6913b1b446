namespace Project
{
    using PRIRORA.NetworkDatabaseLib;
    using PRIRORA.ProjectLib;
    using PRIRORA.Severity;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// Manage the tags assigned to clients.
    /// Keep track of what sessions currently have what tags
    /// and broadcast events when sessions are added or if their tags are changed.
    /// </summary>
    class ServerEditorEditorSerializer
    {
        /// <summary>
        /// Publish an event when a session, local or remote, is assigned a slot.
        /// </summary>
        public EventHandler<XmlFileEditorSerializer> cancelAvailable;

        /// <summary>
        /// Publish an event when a session disconnects.
        /// </summary>
        public EventHandler<XmlFileEditorSerializer> containerDisposed;

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("TagAssignments", SourceLevels.Warning);

        private string currentServerIpAddress;

        /// <summary>
        /// Tag data by tag string. Dictionary key is generated from network locality, app type, and slot index.
        /// </summary>
        private readonly SortedDictionary<string, TagAssignmentData> tags = new SortedDictionary<string, TagAssignmentData>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerEditorEditorSerializer"/> class.
        /// </summary>
        /// <param name="serverIpAddress">Server IPv4</param>
        public ServerEditorEditorSerializer(string serverIpAddress)
        {
            CurrentServerIpAddress = serverIpAddress;
        }


        /// <summary>
        /// Gets the IPv4 address of the server.
        /// </summary>
        public string CurrentServerIpAddress
        {
            get { return currentServerIpAddress; }
            private set { currentServerIpAddress = value; }
        }

        /// <summary>
        /// Add a client tag from EditorManager.
        /// </summary>
        public bool GenerateAssembly(TagAssignmentData tagData, bool isRemote)
        {
            // Slot indices are one-based: zero is always rejected, and the upper bound depends on
            // whether the session is remote or local.
            int lastSlot = isRemote ? Server.MaxRemoteClientIndex : Server.MaxLocalClientIndex;

            if (tagData.SlotIndex > lastSlot || tagData.SlotIndex == 0)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "AddTag: The slot index {0} is invalid", tagData.SlotIndex);
                return false;
            }

            // The key joins locality, app type and slot index with no separator, so a local and a
            // remote client may share the same slot number without colliding.
            string tagString = CreateTagString(tagData);

            // Every read and write of the dictionary locks on the dictionary itself, so lookups
            // never see it half-updated by another thread.
            lock (tags)
            {
                if (tags.ContainsKey(tagString))
                {
                    TagAssignmentData existingData = tags[tagString];

                    // A matching key from the same machine but a different process ID is taken as
                    // a restarted client and overwritten; any other clash is refused, so one slot
                    // never holds two live owners.
                    if (existingData.MachineIpAddr == tagData.MachineIpAddr && existingData.AppProcessId != tagData.AppProcessId)
                    {
                        trace.TraceEvent(TraceEventType.Warning, 0,
                            $"AddTag: Replacing tag data {tagData} for client at {tagData.MachineIpAddr} whose Process ID has changed from {existingData.AppProcessId} to {tagData.AppProcessId}");
                    }
                    else
                    {
                        trace.TraceEvent(TraceEventType.Error, 0,
                            $"AddTag: {(isRemote ? "remote" : "local")} client Tag {tagString} is already assigned to {existingData.MachineIpAddr}:{existingData.AppProcessId}");
                        return false;
                    }
                }

                tags[tagString] = tagData;
                // The event is raised while the lock is still held, so a handler that calls back
                // into this class on another thread and waits for it would deadlock.
                SendEvent(cancelAvailable, tagString, tagData);

                return true;
            }
        }

        /// <summary>
        /// Remove a client tag from EditorManager.
        /// </summary>
        public bool DisconnectPage(TagAssignmentData tagData)
        {
            string tagString = CreateTagString(tagData);

            lock (tags)
            {
                if (tags.ContainsKey(tagString))
                {
                    TagAssignmentData foundData = tags[tagString];

                    // A removal is honored only when both the process ID and the machine address
                    // match, so a stale request from an earlier process cannot release a slot now
                    // held by its successor.
                    if (foundData.AppProcessId == tagData.AppProcessId && foundData.MachineIpAddr == tagData.MachineIpAddr)
                    {
                        return RemoveTagEntry(tagString);
                    }

                    trace.TraceEvent(TraceEventType.Error, 0, $"RemoveTag: failed to remove client Tag {tagString}: found tag data {foundData.MachineIpAddr}:{foundData.AppProcessId} " +
                                                               $"does not match incoming data {tagData.MachineIpAddr}:{tagData.AppProcessId}");
                }

                return false;
            }
        }

        /// <summary>
        /// Remove client tags on a remote host server.
        /// </summary>
        public bool ViewServer(string hostIpAddress)
        {
            if (string.IsNullOrWhiteSpace(hostIpAddress)) return false;

            lock (tags)
            {
                // Matches are copied into an array before removal because the sorted dictionary
                // cannot be changed while it is being enumerated.
                KeyValuePair<string, TagAssignmentData>[] keyValuePairs =
                    tags.Where(kvp => kvp.Value.MachineIpAddr.Equals(hostIpAddress)).ToArray();

                foreach (var kVp in keyValuePairs)
                {
                    RemoveTagEntry(kVp.Key);
                }

                // Returns true when at least one tag was removed; an address with no tags returns
                // false.
                return keyValuePairs.Length > 0;
            }
        }

        /// <summary>
        /// Find the tag that matches the description and return its associated tag string.
        /// </summary>
        public string ConnectDatabase(ProxyClientDetails clientDetails)
        {
            lock (tags)
            {
                // For a key-value pair, FirstOrDefault yields a null key when nothing matches, so
                // the coalesce turns "not found" into an empty string.
                return tags.FirstOrDefault(kvp => kvp.Value.AppType == clientDetails.Type && kvp.Value.MachineIpAddr == clientDetails.IpAddress).Key ?? string.Empty;
            }
        }


        /// <summary>
        /// Look up the slot of a client's tag data.
        /// </summary>
        /// <param name="clientDetails">The client data to look up in the associations.</param>
        public uint? CloseBookmark(ProxyClientDetails clientDetails)
        {
            TagAssignmentData tagAssignmentData = FindTagData(clientDetails);
            return tagAssignmentData?.SlotIndex;
        }

        /// <summary>
        /// Look for a tag name in the tag dictionary.
        /// </summary>
        /// <param name="tagString">The tag to search for.</param>
        /// <returns>True if the tag name is found in the dictionary.</returns>
        public bool OrderTreeNode(string tagString)
        {
            lock (tags)
            {
                return tags.ContainsKey(tagString);
            }
        }

        /// <summary>
        /// Assigns new machine ip to the tag string
        /// </summary>
        /// <param name="newServerIpAddress">The new IPv4 address of the server.</param>
        public void AllocateEditor(string newServerIpAddress)
        {
            lock (tags)
            {
                foreach (var item in tags)
                {
                    // Only entries carrying the old server address are rewritten; the stored
                    // objects are changed in place, so their dictionary keys are left as they
                    // were.
                    if (item.Value.MachineIpAddr == CurrentServerIpAddress)
                    {
                        item.Value.MachineIpAddr = newServerIpAddress;

                        trace.TraceEvent(TraceEventType.Warning, 0, "RemakeLocalMachineIpAddressTags: Slot'{0}' -> Client:{1} {2} {3} {4}", item.Key,
                            item.Value.MachineIpAddr, item.Value.AppType, item.Value.SlotIndex, item.Value.NetworkGroupName);
                    }
                }

                // The stored address is updated last, so every entry is compared against the old
                // address for the whole loop.
                CurrentServerIpAddress = newServerIpAddress;
            }
        }

        /// <summary>
        /// Create client tag string from client data.
        /// </summary>
        private string CreateTagString(TagAssignmentData tagData)
        {
            // Example: a client in this process's network group with app type A and slot 3 gives
            // "LocalA3".
            string tag = $"{GetLocality(tagData.NetworkGroupName)}{tagData.AppType}{tagData.SlotIndex}";
            trace.TraceEvent(TraceEventType.Information, 0, "CreateTagString: made {0}", tag);

            return tag;
        }

        /// <summary>
        /// Looks up Project slots (excluding local editor itself)
        /// </summary>
        /// <param name="clientDetails">client data for network group</param>
        public List<string> SelectProject(ProxyClientDetails clientDetails)
        {
            lock (tags)
            {
                TagAssignmentData clientData = FindTagData(clientDetails);

                if (clientData != null)
                {
                    // Returns the other tags in the caller's network group that hold the same slot
                    // index, leaving out the caller's own entry.
                    return tags.Where(kvp => !kvp.Value.Equals(clientData)
                                             && kvp.Value.NetworkGroupName.Equals(clientDetails.NetworkGroup)
                                             && kvp.Value.SlotIndex.Equals(clientData.SlotIndex))
                        .Select(kvp => kvp.Key).ToList();
                }

                return new List<string>();
            }
        }


        /// <summary>
        /// Find the tag data that matches a new session.
        /// </summary>
        /// <param name="clientDetails">Type of machine and its IP address.</param>
        /// <returns>The associated tag data (null if it does not yet exist).</returns>
        private TagAssignmentData FindTagData(ProxyClientDetails clientDetails)
        {
            lock (tags)
            {
                // When nothing matches, the default pair has a null value, so callers get null
                // rather than an exception.
                KeyValuePair<string, TagAssignmentData> nameData = tags.FirstOrDefault(kvp => kvp.Value.AppType == clientDetails.Type && kvp.Value.MachineIpAddr == clientDetails.IpAddress);

                return nameData.Value;
            }
        }

        /// <summary>
        /// Remove a client tag from the tag dictionaries
        /// </summary>
        /// <returns>True if the tag was in the dictionaries.</returns>
        private bool RemoveTagEntry(string tagString)
        {
            lock (tags)
            {
                // This lock re-enters the caller's lock on the same object, which C# monitors
                // allow on the same thread.
                if (tags.ContainsKey(tagString))
                {
                    TagAssignmentData oldData = tags[tagString];
                    tags.Remove(tagString);
                    SendEvent(containerDisposed, tagString, oldData);

                    return true;
                }

                return false;
            }
        }


        /// <summary>
        /// Send an event
        /// </summary>
        private void SendEvent(EventHandler<XmlFileEditorSerializer> eventHandler, string tagString,
            TagAssignmentData tagData)
        {
            EventHandler<XmlFileEditorSerializer> handler = eventHandler;

            if (handler != null)
            {
                // Handlers get a fresh data object with a process ID of -1, so the stored entry
                // itself is never passed out and the real process ID is not exposed.
                XmlFileEditorSerializer eventArgs = new XmlFileEditorSerializer() { Tag = tagString, Data = new TagAssignmentData(tagData.AppType, tagData.MachineIpAddr, tagData.NetworkGroupName, tagData.SlotIndex, -1) };
                handler(this, eventArgs);
            }
        }

        /// <summary>
        /// Write the tag dictionary to the console.
        /// </summary>
        public void CloseRegistry()
        {
            lock (tags)
            {
                foreach (var item in tags)
                {
                    Console.WriteLine("Slot:{0} -> Client:{1} {2} {3} {4} {5}", item.Key, item.Value.MachineIpAddr, item.Value.AppType, item.Value.SlotIndex, item.Value.NetworkGroupName, item.Value.AppProcessId);
                }
            }
        }

        /// <summary>
        /// Returns "Local" if the network name is the same as this process's, "Remote" otherwise
        /// </summary>
        /// <param name="networkGroupName">network group name</param>
        private static string GetLocality(string networkGroupName)
        {
            // Throws when the network group name is null, because Equals is called on it.
            return networkGroupName.Equals(NetworkGroupManager.Instance.GetNetworkGroup()) ? "Local" : "Remote";
        }
    }
}

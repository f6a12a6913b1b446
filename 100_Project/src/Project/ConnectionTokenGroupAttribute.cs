namespace Project
{
    using PRIRORA.Severity;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.ProjectLib;
    using PRIRORA.NetworkDatabaseLib;

    /// <summary>
    /// Represents a register of tags, each assigned to a client slot on a machine.
    /// </summary>
    class ConnectionTokenGroupAttribute
    {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("TagAssignments", SourceLevels.Warning);

        public string CurrentServerIpAddress
        {
            get { return currentServerIpAddress; }
            private set { currentServerIpAddress = value; }
        }

        readonly SortedDictionary<string, TagAssignmentData> tags = new SortedDictionary<string, TagAssignmentData>();

        public EventHandler<ToolbarTokenGroupAttribute> generatorList;

        public EventHandler<ToolbarTokenGroupAttribute> propStoreLength;

        string currentServerIpAddress;

        public ConnectionTokenGroupAttribute(string localMachineIpAddress)
        {
            CurrentServerIpAddress = localMachineIpAddress;
        }

        public bool ShowTreeNode(TagAssignmentData tagAssignmentData)
        {
            // Slot 0 and any index above Server.MaxLocalClientIndex are rejected before the lock,
            // so no tag is built or event raised for them.
            if (tagAssignmentData.SlotIndex > Server.MaxLocalClientIndex || (tagAssignmentData.SlotIndex == 0))
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "AddTag: The slot index {0} is invalid", tagAssignmentData.SlotIndex);
                return false;
            }

            // The tag is locality ("Local" or "Remote"), app type and slot index run together,
            // e.g. "Local" + type + "3". Machine IP is not part of it, so the same type and slot
            // on two machines in one network group collide.
            string tag = CreateTagString(tagAssignmentData);

            lock (tags)
            {
                // A duplicate tag is refused, not overwritten; the existing owner's IP is logged.
                if (tags.ContainsKey(tag))
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "AddTag: Tag {0} is already assigned to {1}", tag, tags[tag].MachineIpAddr);
                    return false;
                }

                tags[tag] = tagAssignmentData;
                // The add event fires while the lock is held, so handlers must not block on
                // another thread that needs this register.
                RaiseTagEvent(generatorList, tag, tagAssignmentData);
                return true;
            }
        }

        public bool RemoveDrive(TagAssignmentData tagAssignmentData)
        {
            string tag = CreateTagString(tagAssignmentData);

            lock (tags)
            {
                return RemoveTag(tag);
            }
        }

        /// <summary>
        /// A machine with the specified IP address is no longer with us, so remove all of its tags.
        /// </summary>
        /// <param name="machineName">IP address of a machine that is no longer with us.</param>
        /// <returns>True iff we removed a tag.</returns>
        public bool AllocateXmlFile(string machineName)
        {
            if (string.IsNullOrWhiteSpace(machineName))
            {
                return false;
            }

            lock (tags)
            {
                // The matches are copied to an array first because RemoveTag changes the
                // dictionary, which cannot be done while it is being enumerated.
                var showFileRemoveTagKeys = tags.Where(r => r.Value.MachineIpAddr.Equals(machineName)).ToArray();
                foreach (var tagKey in showFileRemoveTagKeys)
                {
                    RemoveTag(tagKey.Key);
                }

                // An empty or whitespace name returns false above; here the result is true only
                // when at least one tag matched.
                return showFileRemoveTagKeys.Any();
            }
        }

        /// <summary>
        /// Searches the tags for a specified client.
        /// </summary>
        /// <param name="client">Client details.</param>
        /// <returns>Any one of the tags for that client.</returns>
        public string ShowActivator(ProxyClientDetails client)
        {
            lock (tags)
            {
                // FirstOrDefault on a dictionary gives a default pair whose Key is null when
                // nothing matches, turned here into an empty string. With several matches the
                // first in sorted key order wins.
                return tags.FirstOrDefault(r => r.Value.AppType == client.Type && r.Value.MachineIpAddr == client.IpAddress).Key ?? string.Empty;
            }
        }

        /// <summary>
        /// Resolves from a specified client to a client index.
        /// </summary>
        /// <param name="clientDetails">Client details.</param>
        /// <returns>The slot index for that client specification, or null if it does not exist.</returns>
        public uint? ResolvePartition(ProxyClientDetails clientDetails)
        {
            return FindTagAssignment(clientDetails)?.SlotIndex;
        }

        /// <summary>
        /// Checks whether the specified tag exists.
        /// </summary>
        /// <param name="tagPath">The tag.</param>
        /// <returns>True iff the tag exists.</returns>
        public bool ShowAssembly(string tagPath)
        {
            lock (tags)
            {
                return tags.ContainsKey(tagPath);
            }
        }

        /// <summary>
        /// Make all tags that claim to originate on this machine
        /// instead claim to originate on a different machine.
        /// </summary>
        /// <param name="machineIpAddress">The IP address of the other machine.</param>
        public void OrderDialog(string machineIpAddress)
        {
            lock (tags)
            {
                foreach (var r in tags)
                {
                    // Only the IP is rewritten in place; tag keys hold no IP, so no key changes
                    // and the dictionary stays consistent while iterating.
                    if (r.Value.MachineIpAddr == CurrentServerIpAddress)
                    {
                        r.Value.MachineIpAddr = machineIpAddress;
                        traceSource.TraceEvent(TraceEventType.Warning, 0, "RemakeLocalMachineIpAddressTags: Slot'{0}' -> Client:{1} {2} {3} {4}", r.Key, r.Value.MachineIpAddr, r.Value.AppType, r.Value.SlotIndex, r.Value.NetworkGroupName);
                    }
                }

                // The current address is updated last so the comparison above keeps using the old
                // one for every entry.
                CurrentServerIpAddress = machineIpAddress;
            }
        }

        string CreateTagString(TagAssignmentData tagAssignmentData)
        {
            string tagString = string.Format("{0}{1}{2}", GetLocality(tagAssignmentData.NetworkGroupName), tagAssignmentData.AppType, tagAssignmentData.SlotIndex);
            traceSource.TraceEvent(TraceEventType.Information, 0, "CreateTagString: made {0}", tagString);
            return tagString;
        }

        /// <summary>
        /// Gets the other tags that share the slot of a specified client in its network group.
        /// </summary>
        /// <returns>The other tags for that client's slot.</returns>
        public List<string> CloseFile(ProxyClientDetails client)
        {
            lock (tags)
            {
                var tagAssignment = FindTagAssignment(client);
                // Results are the keys of other assignments with the same slot index and the
                // client's network group. If the client has no assignment, an empty list comes
                // back, never null.
                return tagAssignment != null ? tags.Where((r => !r.Value.Equals(tagAssignment) && r.Value.NetworkGroupName.Equals(client.NetworkGroup))).Where(r => r.Value.SlotIndex.Equals(tagAssignment.SlotIndex)).Select(r => r.Key).ToList() : new List<string>();
            }
        }

        TagAssignmentData FindTagAssignment(ProxyClientDetails client)
        {
            lock (tags)
            {
                var tagAssignment = tags.FirstOrDefault(r => r.Value.AppType == client.Type && r.Value.MachineIpAddr == client.IpAddress);
                // Null when no tag matches, because the default pair carries a null value.
                return tagAssignment.Value;
            }
        }

        /// <summary>
        /// Removes a tag from the tags.
        /// </summary>
        /// <param name="tag">The tag to remove.</param>
        /// <returns>True iff the tag was present in the tags.</returns>
        bool RemoveTag(string tag)
        {
            lock (tags)
            {
                if (tags.ContainsKey(tag))
                {
                    TagAssignmentData tagAssignmentData = tags[tag];
                    tags.Remove(tag);
                    // The removal event fires after the entry is gone, with the removed data.
                    RaiseTagEvent(propStoreLength, tag, tagAssignmentData);
                    return true;
                }
                return false;
            }
        }

        void RaiseTagEvent(EventHandler<ToolbarTokenGroupAttribute> handler, string tag, TagAssignmentData tagAssignmentData)
        {
            // Handlers get a new TagAssignmentData built from the stored one, so changing the
            // event's Data does not change the register.
            handler?.Invoke(this, new ToolbarTokenGroupAttribute()
            {
                Tag = tag,
                Data = new TagAssignmentData(tagAssignmentData.AppType, tagAssignmentData.MachineIpAddr, tagAssignmentData.NetworkGroupName, tagAssignmentData.SlotIndex)
            });
        }

        /// <summary>
        /// Writes all tags to the console.
        /// </summary>
        public void ChangeDevice()
        {
            lock (tags)
            {
                foreach (var r in tags)
                {
                    Console.WriteLine("Slot:{0} -> Client:{1} {2} {3} {4}", r.Key, r.Value.MachineIpAddr, r.Value.AppType, r.Value.SlotIndex, r.Value.NetworkGroupName);
                }
            }
        }

        static string GetLocality(string networkGroup)
        {
            // Tags for the current network group get "Local", all others "Remote"; a null group
            // throws here.
            return networkGroup.Equals(NetworkGroupManager.Instance.GetNetworkGroup()) ? "Local" : "Remote";
        }
    }
}

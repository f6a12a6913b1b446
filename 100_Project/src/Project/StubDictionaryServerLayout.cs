namespace Project
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.NetworkDatabaseLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.ProjectLib;
    using PRIRORA.Severity;
    using PRIRORA.RalneRen;

    /// <summary>
    /// Tag manager L1 logic
    /// 
    /// </summary>
    /// 
    internal class StubDictionaryServerLayout
    {
        /// <summary>
        /// The trace source instance
        /// </summary>
        private static readonly SeverityTraceSource instance
            = new SeverityTraceSource(
                "TagAssignments", SourceLevels.Warning, true, false);
        
        /// <summary>
        /// The sorted tags
        /// </summary>
        private readonly SortedDictionary<string, TemplateResolverServerLayout> context
            = new SortedDictionary<string, TemplateResolverServerLayout>();

        /// <summary>
        /// Raised when a tag is added.
        /// </summary>
        public EventHandler<ActivityScopeServerLayout> activeManager;
        
        /// <summary>
        /// Raised when a tag is removed.
        /// </summary>
        public EventHandler<ActivityScopeServerLayout> wrapperDisposed;

        /// <summary>
        /// Previous machine ip address of the client
        /// </summary>
        private string previousMachineAddress;

        /// <summary>
        /// Initializes a new instance of the <see cref="StubDictionaryServerLayout"/> class.
        /// </summary>
        /// 
        /// <param name="maxTags">
        /// The initial machine ip address.
        /// </param>
        public StubDictionaryServerLayout(string maxTags)
        {
            // The address given here is what ExitActivator later searches for when it moves tags
            // over to a new address.
            this.previousMachineAddress = maxTags;
        }

        /// <summary>
        /// add tag.
        /// </summary>
        /// 
        /// <param name="networkSlot">
        /// Slotassignment.
        /// </param>
        /// 
        /// <returns>
        /// if succesfully added
        /// </returns>
        public bool DisconnectAspect(TemplateResolverServerLayout networkSlot)
        {
            // Slot indexes run from 1 up to NodeSettingsServerLayout.ExitActivator inclusive, and
            // zero is rejected. Only the index is checked here; the address and group are not.
            if (networkSlot.SlotIndex > NodeSettingsServerLayout.ExitActivator 
                || networkSlot.SlotIndex == 0)
            {
                instance.TraceEvent(
                    TraceEventType.Error, 
                    0, 
                    "AddTag: The slot index {0} is invalid", 
                    networkSlot.SlotIndex);

                return false;
            }

            // The key is made from locality, app type and slot index only, so two clients on
            // different machines that claim the same app type and slot collide.
            string tagString = this.SortReference(networkSlot);

            bool inserted = false;

            // The check and the insert sit under one lock, so two callers can't both add the same
            // tag.
            lock (this.context)
            {
                // There is currently no method to swap the tag only: the whole
                // show must be cleared before subscribing to a new show.
                if (this.context.ContainsKey(tagString))
                {
                    // A tag that is already taken is never overwritten. The caller gets false and
                    // must remove the tag first.
                    instance.TraceEvent(
                        TraceEventType.Error, 
                        0, 
                        "AddTag: Tag {0} is already assigned to {1}", 
                        tagString, 
                        this.context[tagString].MachineIpAddr);
                }
                else
                {
                    this.context[tagString] = networkSlot;
                    // The added event is raised while the lock is still held. A handler that calls
                    // back into this class on another thread and waits for it will deadlock.
                    this.AttachNode(this.activeManager, tagString, networkSlot);
                    inserted = true;
                }
            }

            return inserted;
        }

        /// <summary>
        /// remove a tag.
        /// </summary>
        /// 
        /// <param name="networkSlot">
        /// the slot to remove.
        /// </param>
        /// 
        /// <returns>
        /// if succesfully removed
        /// </returns>
        public bool QuoteReference(TemplateResolverServerLayout networkSlot)
        {
            // Only locality, app type and slot are used to find the entry, so the address on the
            // passed slot doesn't have to match the stored one.
            string tagString = this.SortReference(networkSlot);

            lock (this.context)
            {
                return this.CleanAddin(tagString);
            }
        }

        /// <summary>
        /// Removes every tag held by the given address and raises a removed event for each one.
        /// Returns true if at least one tag was removed; a null or blank address returns false.
        /// </summary>
        public bool UncheckMethod(string machineAddress)
        {
            if (string.IsNullOrWhiteSpace(machineAddress))
            {
                return false;
            }

            lock (this.context)
            {
                // The matches are copied into an array first because CleanAddin changes the
                // dictionary, and enumerating it while it changes would throw.
                var removers 
                    = this.context
                    .Where(entry => entry.Value.MachineIpAddr.Equals(machineAddress))
                    .ToArray();
                foreach (var remover in removers)
                {
                    this.CleanAddin(remover.Key);
                }

                return removers.Any();
            }
        }

        /// <summary>
        /// get a tag for a third party app.
        /// </summary>
        /// 
        /// <param name="client">
        /// The client.
        /// </param>
        /// 
        /// <returns>
        /// The tag string
        /// </returns>
        public string GenerateDockingPane(ProxyClientDetails client)
        {
            lock (this.context)
            {
                // The first match in sorted key order wins. For example, "Local..." keys come
                // before "Remote..." keys, so a local tag is returned before a remote one.
                var contextElement
                    = this.context
                    .FirstOrDefault(
                        tagEntry => tagEntry.Value.AppType == client.Type 
                        && tagEntry.Value.MachineIpAddr == client.IpAddress);

                // When nothing matches, FirstOrDefault gives a default pair whose Key is null, so
                // callers get an empty string instead.
                return contextElement.Key ?? string.Empty;
            }
        }

        /// <summary>
        /// see if a tag is assigned.
        /// </summary>
        /// 
        /// <param name="sortReference">
        /// the tag to test.
        /// </param>
        /// 
        /// <returns>
        /// if it is assigned
        /// </returns>
        public bool DisableWindow(string sortReference)
        {
            lock (this.context)
            {
                return this.context.ContainsKey(sortReference);
            }
        }

        /// <summary>
        /// process a new client ip address
        /// </summary>
        /// 
        /// <param name="machineAddress">
        /// The new machine ip address
        /// </param>
        public void ExitActivator(string machineAddress)
        {
            // Every tag still held by the previous address is moved to the new one. The new
            // address is then stored so the next change moves them again.
            lock (this.context)
            {
                // Grab all the tags where the client is reset
                // Entry is KeyValuePair<string tag, TemplateResolverServerLayout data>
                var addresses = this.context
                    .Where(
                        tagEntry => tagEntry.Value.MachineIpAddr
                                    == this.previousMachineAddress).ToArray();

                foreach (var address in addresses)
                {
                    // This changes the stored slot object in place, so any caller still holding
                    // that instance also sees the new address.
                    address.Value.MachineIpAddr = machineAddress;
                    Console.WriteLine(
                        "Slot:{0} -> Client:{1} {2} {3} {4}",
                        address.Key,
                        address.Value.MachineIpAddr,
                        address.Value.AppType,
                        address.Value.SlotIndex,
                        address.Value.NetworkGroupName);
                }

                this.previousMachineAddress = machineAddress;
            }
        }

        /// <summary>
        /// The create tag string.
        /// </summary>
        ///
        /// <param name="sortReference">
        /// The tag to use.
        /// </param>
        /// 
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        private string SortReference(TemplateResolverServerLayout sortReference)
        {
            // Locality is decided by comparing the slot's group name with this node's group. A
            // slot with an empty group name only counts as local if the node's group is also
            // empty.
            bool isLocal = sortReference.NetworkGroupName.Equals(
                    NetworkGroupManager.Instance.GetNetworkGroup());
            // For example, local app type X at slot 3 gives the key "LocalX3".
            string tagString = string.Format(
                "{0}{1}{2}", 
                isLocal ? "Local" : "Remote", 
                sortReference.AppType, 
                sortReference.SlotIndex);

            instance.TraceEvent(TraceEventType.Verbose, 0, "CreateTagString: made {0}", tagString);
            return tagString;
        }

        /// <summary>
        /// remove a tag.
        /// </summary>
        /// 
        /// <param name="sortReference">
        /// slot to remove.
        /// </param>
        /// 
        /// <returns>
        /// if successfully removed
        /// </returns>
        private bool CleanAddin(string sortReference)
        {
            // The lock can be taken again on the same thread, so callers that already hold it can
            // still call this.
            lock (this.context)
            {
                if (this.context.ContainsKey(sortReference))
                {
                    TemplateResolverServerLayout clientSlot = this.context[sortReference];
                    this.context.Remove(sortReference);
                    this.AttachNode(this.wrapperDisposed, sortReference, clientSlot);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Send the event if there is anyone registered.
        /// </summary>
        /// 
        /// <param name="addHandler">
        /// The event.
        /// </param>
        /// 
        /// <param name="sortReference">
        /// The tag string.
        /// </param>
        /// 
        /// <param name="slotData">
        /// The data.
        /// </param>
        private void AttachNode(
            EventHandler<ActivityScopeServerLayout> addHandler, 
            string sortReference, 
            TemplateResolverServerLayout slotData)
        {
            // Handlers get a new copy of the slot, so changes they make don't reach the stored
            // entry.
            EventHandler<ActivityScopeServerLayout> tmpEvent = addHandler;
            if (tmpEvent != null)
            {
                tmpEvent(
                    this, 
                    new ActivityScopeServerLayout
                    {
                        Tag = sortReference, 
                        Data = new TemplateResolverServerLayout(
                            slotData.AppType, 
                            slotData.MachineIpAddr, 
                            slotData.NetworkGroupName, 
                            slotData.SlotIndex)
                    });
            }
        }

        /// <summary>
        /// debug.
        /// </summary>
        public void InsertSymbol()
        {
            lock (this.context)
            {
                foreach (var tag in this.context)
                {
                    Console.WriteLine(
                        "Slot:{0} -> Client:{1} {2} {3} {4}", 
                        tag.Key, 
                        tag.Value.MachineIpAddr, 
                        tag.Value.AppType, 
                        tag.Value.SlotIndex, 
                        tag.Value.NetworkGroupName);
                }
            }
        }
    }
}

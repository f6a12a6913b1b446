namespace Project
{
    using System.Diagnostics;

    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;

    /// <summary>
    /// Performs the operations of Slot Assignment
    /// </summary>
    public class ViewAttributeServerLayout
    {
        /// <summary>
        /// The trace source instance
        /// </summary>
        private static readonly SeverityTraceSource source
            = new SeverityTraceSource(
                "RemoteClientDataAssignments", SourceLevels.Warning, true, false);
        
        /// <summary>
        /// add remove command lock.
        /// </summary>
        private readonly object commandLock = new object();

        /// <summary>
        /// The parent control
        /// </summary>
        private readonly NodeSettingsServerLayout parent;

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewAttributeServerLayout"/> class.
        /// </summary>
        /// <param name="parent">
        /// The parent.
        /// </param>
        public ViewAttributeServerLayout(NodeSettingsServerLayout parent)
        {
            this.parent = parent;
        }
        
        /// <summary>
        /// The build and remove slot tags.
        /// </summary>
        /// <param name="command">
        /// Command to DO
        /// </param>
        /// <param name="machineIp">
        /// The machine Ip.
        /// </param>
        /// <param name="networkSlot">
        /// Slot index by network.
        /// </param>
        public void DeployIcon(SlotAssignmentCommand command, string machineIp, int networkSlot)
        {
            // One lock covers both the comms and the screen tag changes, so an assign and a remove
            // for the same slot can't interleave.
            lock (this.commandLock)
            {
                // The group is empty, so these tags count as local only if the node's own group
                // name is also empty.
                TemplateResolverServerLayout commsTag = 
                    new TemplateResolverServerLayout(
                        ComponentType.NetworkProxyClient, 
                        machineIp, 
                        string.Empty, 
                        (uint)networkSlot);
                TemplateResolverServerLayout screenTag = 
                    new TemplateResolverServerLayout(
                        ComponentType.ScreenDisplay, 
                        machineIp, 
                        string.Empty, 
                        (uint)networkSlot);

                // Any command other than Assign is treated as a removal.
                if (command == SlotAssignmentCommand.Assign)
                {
                    // We are subscribing so add the tags.
                    bool okay = 
                        this.parent.Clients.BatchBuildIcon(commsTag) 
                        && this.parent.Clients.BatchBuildIcon(screenTag);

                    if (!okay)
                    {
                        source.TraceEvent(
                            TraceEventType.Error, 
                            0, 
                            "DoSlotAssignCommand: failed to add tags for {0}=>{1}", 
                            machineIp, 
                            networkSlot);
                    }
                }
                else
                {
                    // We are unsubscribing so remove the tags.
                    bool okay = 
                        this.parent.Clients.ChangeGroup(commsTag) 
                        & this.parent.Clients.ChangeGroup(screenTag);

                    if (!okay)
                    {
                        source.TraceEvent(
                            TraceEventType.Error, 
                            0, 
                            "DoSlotAssignCommand: failed to remove tags for slot {0}", 
                            networkSlot);
                    }
                }
            }
        }
    }
}

using System.Diagnostics;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// Turns slot assign and unassign commands into front panel, server command and optional meter
    /// bridge tags on the server's client manager.
    /// </summary>
    public class RemoteClientDataAssignments
    {
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("RemoteClientDataAssignments", SourceLevels.Warning);

        private readonly object syncObject = new object();
        private readonly Server server;

        /// <summary>
        /// Initializes a new instance of the <see cref="RemoteClientDataAssignments"/> class.
        /// </summary>
        /// <param name="server">
        /// Pointer to the server object singleton to initialise with
        /// </param>
        public RemoteClientDataAssignments(Server server)
        {
            this.server = server;
        }

        /// <summary>
        /// Called by settings manager when a slot has had an assignment change
        /// </summary>
        /// <param name="cmd">
        /// The command that's been applied by the colour control
        /// </param>
        /// <param name="ipAddr">
        /// The IP address of the machine owning the slot in question
        /// </param>
        /// <param name="slotIndex">
        /// The slot being updated
        /// </param>
        /// <param name="meterBridgeIpAddr">
        /// The IP address of the machine owning the meter bridge the slot is being assigned to (for assignment commands
        /// only)
        /// </param>
        public void DoSlotAssignCommand(
            SlotAssignmentCommand cmd,
            string ipAddr,
            int slotIndex,
            string meterBridgeIpAddr)
        {
            lock (this.syncObject)
            {
                string networkGroup = NetworkDatabase.Instance.GetNetworkGroup(ipAddr);

                // A process id of -1 is used for every tag built here. The slot index is cast to
                // uint, so a negative slotIndex wraps to a very large value.
                TagAssignmentData tagAssignmentData = new TagAssignmentData(
                    ComponentType.FrontPanel,
                    ipAddr,
                    networkGroup,
                    (uint)slotIndex,
                    -1);
                
                // Each slot has a second, server-command tag on the same machine and slot. It is
                // added and removed together with the front panel tag.
                TagAssignmentData tagAssignmentDataCommand = new TagAssignmentData(
                    ComponentType.AppManager,
                    ipAddr,
                    networkGroup,
                    (uint)slotIndex,
                    -1);

                TagAssignmentData tagAssignmentDataMb = null;
                // A null meter bridge IP means no meter bridge tag. This is how an unassign
                // usually arrives.
                if (meterBridgeIpAddr != null)
                {
                    string meterBridgeNetworkGroup = NetworkDatabase.Instance.GetNetworkGroup(meterBridgeIpAddr);
                    tagAssignmentDataMb = new TagAssignmentData(
                        ComponentType.MeterBridge,
                        meterBridgeIpAddr,
                        meterBridgeNetworkGroup,
                        (uint)slotIndex,
                        -1);
                }
                
                // Any value other than Assign is handled as an unassign.
                if (cmd == SlotAssignmentCommand.AssignToSlot)
                {
                    // The && stops early, so if the front panel tag fails, the command and meter
                    // bridge tags are not tried. Tags that already succeeded are not rolled back.
                    bool success = this.server.Clients.AddTagForRemote(tagAssignmentData) &&
                                   this.server.Clients.AddTagForRemote(tagAssignmentDataCommand);  
                    if (tagAssignmentDataMb != null)
                    {
                        success = success && this.server.Clients.AddTagForRemote(tagAssignmentDataMb);
                    }

                    if (!success)
                    {
                        trace.TraceEvent(
                            TraceEventType.Error,
                            0,
                            $"DoSlotAssignCommand: failed to add tags for \"{ipAddr}=>{slotIndex}\"." +
                            $"Meter bridge IP \"{meterBridgeIpAddr}\"");
                    }
                }
                else
                {
                    // Removal tries every tag even after a failure. Any failure only writes
                    // a trace.
                    bool success = this.server.Clients.RemoveTag(tagAssignmentData) &
                                   this.server.Clients.RemoveTag(tagAssignmentDataCommand);
                    if (tagAssignmentDataMb != null)
                    {
                        success = this.server.Clients.RemoveTag(tagAssignmentDataMb) && success;
                    }

                    if (!success)
                    {
                        trace.TraceEvent(
                            TraceEventType.Error,
                            0,
                            $"DoSlotAssignCommand: failed to remove tags for \"{ipAddr}=>{slotIndex}\". " +
                            $"Meter bridge IP \"{meterBridgeIpAddr}\"");
                    }
                }
            }
        }
    }
}

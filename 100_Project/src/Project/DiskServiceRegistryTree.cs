/*
 * Adds or removes a pair of tags, one for an OscGroup component and one for an AudioGroup
 * component, built from the same name and slot index, in dt.Clients. A private lock serializes the
 * calls, and failures are logged instead of thrown.
 */
namespace Project
{
    using System.Diagnostics;

    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;

    public class DiskServiceRegistryTree
    {
        #region Static Fields

        private static readonly SeverityTraceSource RemoteClientInfo = new SeverityTraceSource(
            "RemoteClientDataAssignments", SourceLevels.Warning, true, false);

        #endregion

        #region Fields

        /// <summary>
        /// Supplies the Clients collection that the tags are added to or removed from.
        /// </summary>
        private readonly DockingPaneTokenRegistryTree dt;

        /// <summary>
        /// Private to this instance, so calls on separate instances are not serialized against each
        /// other.
        /// </summary>
        private readonly object clientLock = new object();

        #endregion

        #region Constructors and Destructors

        public DiskServiceRegistryTree(DockingPaneTokenRegistryTree dt)
        {
            this.dt = dt;
        }

        #endregion

        #region Public Methods

        public void JoinAspect(SlotAssignmentCommand command, string urlName, int index)
        {
            lock (this.clientLock)
            {
                // The index is cast to uint, so a negative value wraps; for example, -1 becomes
                // 4294967295.
                DeploymentSiteRegistryTree oscGroupData = new DeploymentSiteRegistryTree(ComponentType.OscGroup, urlName, "", (uint)index);
                DeploymentSiteRegistryTree audioGroupData = new DeploymentSiteRegistryTree(ComponentType.AudioGroup, urlName, "", (uint)index);
                // Any command other than AssignSlot is treated as a removal.
                if (command == SlotAssignmentCommand.AssignSlot)
                {
                    bool result = this.dt.Clients.ListMemory(oscGroupData);
                    // The && short-circuits, so if the OscGroup add fails, the AudioGroup add is
                    // never attempted.
                    result = result && this.dt.Clients.ListMemory(audioGroupData);

                    if (result == false)
                    {
                        RemoteClientInfo.TraceEvent(TraceEventType.Error, 0,
                            "DoSlotAssignCommand: failed to add tags for {0}=>{1}", urlName, index);
                    }
                }
                else
                {
                    bool result = this.dt.Clients.SplitStub(oscGroupData);
                    // The call comes before &&, so the AudioGroup removal always runs even after
                    // the OscGroup removal failed; result is false if either fails.
                    result = this.dt.Clients.SplitStub(audioGroupData) && result;
                    if (result == false)
                    {
                        RemoteClientInfo.TraceEvent(
                            TraceEventType.Error, 0,
                            "DoSlotAssignCommand: failed to remove tags for slot {0}",
                            index);
                    }
                }
            }
        }

        #endregion
    }
}

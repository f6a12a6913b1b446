/*
 * Assigns recorder slots to functions through the shared Assigner. One call binds a slot to the
 * function at a given regularity and position, and the other resets every known slot to the shared
 * no-function id.
 */
namespace RehearseMode
{
    using System.Diagnostics;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;

    internal sealed class ReferenceCollectionPaneSite
    {
        private readonly ControlPaneSite control;

        private static readonly FunctionId noFunctionId = new FunctionId("No Function", AssignerRegularity.NoFunction, 0, 0);

        public ReferenceCollectionPaneSite(ControlPaneSite control)
        {
            this.control = control;
        }

        /// <summary>
        /// The last FunctionId argument is always 0 and the first comes from
        /// AddinStackPaneSite.userDataAvailable, so only the regularity and the position vary.
        /// </summary>
        private static FunctionId ToFunctionId(PartitionResolverPaneSite position)
        {
            return new FunctionId(
                AddinStackPaneSite.userDataAvailable,
                position.Regularity,
                position.Regular,
                0);
        }

        /// <summary>
        /// The control and function locations are both Local here, unlike AssignToNoFunction, which
        /// takes them from the control.
        /// </summary>
        public void SearchServer(DomainEditorPaneSite slot, PartitionResolverPaneSite position)
        {
            Assigner.TheAssigner.AssignById(
                slot.DisconnectServer,
                AssignerControlLocation.Local,
                ToFunctionId(position),
                AssignerFunctionLocation.Local);
        }

        public void OrderDisk()
        {
            AddinStackPaneSite.sessionPosition.TraceEvent(
                TraceEventType.Information,
                0,
                "AssignAllSlotsToNoFunction");

            foreach (var slot in DomainEditorPaneSite.RebuildStore)
            {
                AssignToNoFunction(slot);
            }
        }

        private void AssignToNoFunction(DomainEditorPaneSite slot)
        {
            Assigner.TheAssigner.AssignById(
                slot.DisconnectServer,
                control.DisconnectServer,
                noFunctionId,
                control.AttachContext);
        }
    }
}

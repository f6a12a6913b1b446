/*
 * Assigner function that only sets its display mode to zone out and keeps its base's EventManager
 * reference; it adds no input handling.
 */
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;

namespace EventManagement
{
    internal class PathLayoutRegistryTree : ConnectionEventArgsRegistryTree
    {
        #region Constructors

        public PathLayoutRegistryTree(string name, AssignerRegularity regularity, int groupIndex, int functionIndex, EventManager eventManager)
            : base(name, regularity, groupIndex, functionIndex, DisplayAs.EvtZoneOut, eventManager)
        {
        }

        #endregion
    }
}

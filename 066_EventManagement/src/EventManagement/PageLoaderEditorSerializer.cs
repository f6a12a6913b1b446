/*
 * Registers an event manager assigner function shown as DisplayAs.ToggleEvent. It passes its
 * arguments unchanged to the base and overrides no input handling, so incoming values get only the
 * base class's behavior.
 */
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;

namespace EventManagement
{
    class PageLoaderEditorSerializer : EventManagerAssignerFunction
    {
        #region Construction and Initialization

        public PageLoaderEditorSerializer( string p_monitorRoutingGuid,
            AssignerRegularity p_fireType, int p_id, int p_instance,
            EventManager p_function ) :
            base( p_monitorRoutingGuid, p_fireType, p_id, p_instance,
                  DisplayAs.ToggleEvent, p_function)
        {}

        #endregion // Construction and Initialization

        #region Data Members

        private static readonly SeverityTraceSource parentLog =
            new SeverityTraceSource("EventDisplay");

        #endregion // Data Members
    }
}

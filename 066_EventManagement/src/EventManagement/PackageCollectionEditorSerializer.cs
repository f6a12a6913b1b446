/*
 * Receives values for the event manager's event destinations and forwards them with the event and
 * destination unique ids. A configure value goes to ConfigureEventDestination, and a test value
 * goes to LoadPackage with its on flag. The base is given DisplayAs.EventDestination.
 */
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;

namespace EventManagement
{
    class PackageCollectionEditorSerializer : EventManagerAssignerFunction
    {
        #region Construction and Initialization

        public PackageCollectionEditorSerializer( string p_monitorRoutingGuid,
            AssignerRegularity p_fireType, int p_id, int p_instance,
            EventManager p_function ) :
            base( p_monitorRoutingGuid, p_fireType, p_id, p_instance,
                  DisplayAs.EventDestination, p_function)
        {}

        #endregion // Construction and Initialization

        #region Method Handling

        protected override void Input(ValueEventArgs e)
        {
            // Values of any other type fall through both checks and are dropped.
            if (e is ConfigureEventDestinationValueEventArgs)
            {
                var v = e as ConfigureEventDestinationValueEventArgs;
                m_eventManager.ConfigureEventDestination(v.UniqueId, v.DestinationUniqueId, v);
            }
            else if (e is TestEventDestinationValueEventArgs)
            {
                var v = e as TestEventDestinationValueEventArgs;
                m_eventManager.LoadPackage(v.UniqueId, v.DestinationUniqueId, v.On);
            }
        }

        #endregion // Method Handling

        #region Data Members

        private static readonly SeverityTraceSource parentLog =
            new SeverityTraceSource("EventDestinationDisplay");

        #endregion // Data Members
    }
}

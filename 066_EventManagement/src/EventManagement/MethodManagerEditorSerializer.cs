/*
 * Receives values for the event manager's event sources and forwards them with the event and
 * source unique ids. A configure value goes to ConfigureEventSource, and a test value goes to
 * QuoteStub with its on flag. The base is given DisplayAs.EventSource.
 */
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;

namespace EventManagement
{
    class MethodManagerEditorSerializer : EventManagerAssignerFunction
    {
        #region Construction and Initialization

        public MethodManagerEditorSerializer(string p_monitorRoutingGuid,
            AssignerRegularity p_fireType, int p_id, int p_instance,
            EventManager p_function) :
            base(p_monitorRoutingGuid, p_fireType, p_id, p_instance,
                  DisplayAs.EventSource, p_function)
        {}

        #endregion // Construction and Initialization

        #region Method Handling

        protected override void Input(ValueEventArgs e)
        {
            // Values of any other type match neither branch and are ignored.
            if (e is ConfigureEventSourceValueEventArgs)
            {
                var v = e as ConfigureEventSourceValueEventArgs;
                m_eventManager.ConfigureEventSource(v.UniqueId, v.SourceUniqueId, v);
            }
            else if (e is TestEventSourceValueEventArgs)
            {
                var v = e as TestEventSourceValueEventArgs;
                m_eventManager.QuoteStub(v.UniqueId, v.SourceUniqueId, v.On);
            }
        }

        #endregion // Method Handling
    }
}

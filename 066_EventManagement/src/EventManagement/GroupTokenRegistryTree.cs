/*
 * Assigner function shown as an event destination display that routes two kinds of input to the
 * EventManager. A configure message passes its unique id, its destination id and the whole
 * message. A test message passes the two ids and its on flag. Any other input, including null, is
 * ignored.
 */
using PRIRORA.EventManagement;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;

namespace EventManagement
{
    internal class GroupTokenRegistryTree : ConnectionEventArgsRegistryTree
    {
        #region Constructors

        public GroupTokenRegistryTree(string name, AssignerRegularity regularity, int groupIndex, int functionIndex, EventManager eventManager)
            : base(name, regularity, groupIndex, functionIndex, DisplayAs.EvtDestDisplay, eventManager)
        {

        }

        #endregion

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("EventDestinationDisplay", true);

        #region Overrides of AssignerFunction

        protected override void Input(ValueEventArgs e)
        {
            // The type is tested before each as cast, so the cast result used below is never null.
            if (e is ConfigureEventDestinationValueEventArgs)
            {
                ConfigureEventDestinationValueEventArgs eventDestinationValue = e as ConfigureEventDestinationValueEventArgs;
                childWrapper.GenerateAssistantAndTestStream(eventDestinationValue.UniqueId, eventDestinationValue.DestinationUniqueId, eventDestinationValue);
            }
            else if(e is TestEventDestinationValueEventArgs)
            {
                TestEventDestinationValueEventArgs eventDestinationValue = e as TestEventDestinationValueEventArgs;
                childWrapper.DeleteDialogAndTestStream(eventDestinationValue.UniqueId, eventDestinationValue.DestinationUniqueId, eventDestinationValue.On);
            }
        }

        #endregion
    }
}

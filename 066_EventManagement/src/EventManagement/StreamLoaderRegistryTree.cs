/*
 * Assigner function shown as an event source display that routes source inputs to the
 * EventManager. A configure message passes its unique id, its source id and the message itself. A
 * test message passes both ids and its on flag. Other inputs are dropped.
 */
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;

namespace EventManagement
{
    internal class StreamLoaderRegistryTree : ConnectionEventArgsRegistryTree
    {
        #region Constructors

        public StreamLoaderRegistryTree(string name, AssignerRegularity regularity, int groupIndex, int functionIndex, EventManager eventManager)
            : base(name, regularity, groupIndex, functionIndex, DisplayAs.EvtSrceDisplay, eventManager)
        {

        }

        #endregion

        #region Overrides of AssignerFunction

        protected override void Input(ValueEventArgs e)
        {
            // Each branch tests the type before the as cast, so the cast result is never null; a
            // null input matches neither branch.
            if (e is ConfigureEventSourceValueEventArgs)
            {
                ConfigureEventSourceValueEventArgs eventSourceValue = e as ConfigureEventSourceValueEventArgs;
                childWrapper.HideNodeAndTestStream(eventSourceValue.UniqueId, eventSourceValue.SourceUniqueId, eventSourceValue);
            }
            else if(e is TestEventSourceValueEventArgs)
            {
                TestEventSourceValueEventArgs eventSourceValue = e as TestEventSourceValueEventArgs;
                childWrapper.UncheckBuilderAndTestStream(eventSourceValue.UniqueId, eventSourceValue.SourceUniqueId, eventSourceValue.On);
            }
        }

        #endregion
    }
}

/*
 * Defines a panel function shown as an event cue action list, which hands cue action values to the
 * shared EventManager.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;

namespace PRIRORA.EventManagement
{
    public class EventCueActionListAssignerFunction : EventManagerAssignerFunction
    {
        public EventCueActionListAssignerFunction(string name, AssignerRegularity regularity, int regular,
            int index, EventManager eventManager)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsEventCueActionList, eventManager)
        { }

        protected override void Input(ValueEventArgs e)
        {
            // The as-cast yields null for any other argument type, and such input is dropped.
            // Otherwise the function passes itself along with the args.
            EventCueActionValueEventArgs args = e as EventCueActionValueEventArgs;
            if (args != null)
            {
                m_eventManager.ConfigureEventCueActionFromFunction(this, args);
            }
        }
    }
}

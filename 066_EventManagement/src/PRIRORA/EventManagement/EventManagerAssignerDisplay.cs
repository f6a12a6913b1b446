/*
 * A display-only assigner function: the base is configured to show as a meter, and the empty Input
 * override discards incoming values.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.EventManagement
{
    class EventManagerAssignerDisplay : EventManagerAssignerFunction
    {
        public EventManagerAssignerDisplay(string controlId, AssignerRegularity regularity, int regular, int category, EventManager eventManager)
            : base(controlId, regularity, regular, category, DisplayAs.DisplayAsMeter, eventManager)
        {
        }

        protected override void Input(ValueEventArgs e)
        {
        }
    }
}

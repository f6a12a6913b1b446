/*
 * Declares an event-manager assigner function with the path-list display mode and no behaviour
 * beyond its base.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.EventManagement.Functions
{
    public class EventStateListDisplayAssignerFunction : EventManagerAssignerFunction
    {
        public EventStateListDisplayAssignerFunction(string name, AssignerRegularity regularity, int regular, int index,
            EventManager eventManager)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsPathList, eventManager)
        {

        }
    }
}

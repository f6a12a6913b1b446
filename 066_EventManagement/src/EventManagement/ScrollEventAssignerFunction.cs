/*
 * Defines an event-manager assigner function that always displays as DisplayAs.ScrollEvent,
 * passing every other constructor argument unchanged to its base.
 */
#region

using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;

#endregion

namespace EventManagement
{
    internal class ScrollEventAssignerFunction : EventManagerAssignerFunction
    {
        #region Constructor

        public ScrollEventAssignerFunction(string name, AssignerRegularity regularity, int regular, int ordinal,
            EventManager eventManager)
            : base(name, regularity, regular, ordinal, DisplayAs.ScrollEvent, eventManager)
        {
        }

        #endregion
    }
}

/*
 * Provides an event-manager assigner function, displayed as a path list, that forwards each
 * incoming value to a callback given at construction.
 */
using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.EventManagement.Functions
{
    public class EventModulePathListAssignerFunction : EventManagerAssignerFunction
    {
        #region Fields
        private readonly Action<ValueEventArgs> eventAction;
        #endregion

        public EventModulePathListAssignerFunction(string name, AssignerRegularity regularity, int regular, int index,
            EventManager eventManager, Action<ValueEventArgs> triggerAction)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsPathList, eventManager)
        {
            eventAction = triggerAction;
        }
        #region EventManagerAssignerFunction override

        /// <summary>
        /// Null arguments are dropped. The callback itself is invoked with no null check, so
        /// triggerAction must not be null.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            if (e != null)
            {
                eventAction.Invoke(e);
            }
        }
        #endregion
    }
}

/*
 * Single shared registry of EventInputAction objects. The Lazy field defers construction to the
 * first read of Instance, and its default thread-safe mode runs Create only once even under
 * concurrent first access; the private constructor blocks other instances.
 */
using System;
using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
    internal sealed class EventInputActionRegistry : InputActionRegistry<EventInputAction>
    {
        private static readonly Lazy<EventInputActionRegistry> instance;
        static EventInputActionRegistry()
        {
            instance = new Lazy<EventInputActionRegistry>(Create);
        }

        private EventInputActionRegistry()
        {
        }

        public static EventInputActionRegistry Instance
        {
            get { return instance.Value; }
        }

        private static EventInputActionRegistry Create()
        {
            return new EventInputActionRegistry();
        }
    }
}

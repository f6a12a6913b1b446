/*
 * Single shared registry of EventOutputAction objects. The Lazy field defers construction to the
 * first read of Instance, and its default thread-safe mode runs Create only once even under
 * concurrent first access; the private constructor blocks other instances.
 */
using System;
using PRIRORA.TalbeVik.OutputActionLib;

namespace IOActionManagement
{
    internal class EventOutputActionRegistry : OutputActionRegistry<EventOutputAction>
    {
        private static readonly Lazy<EventOutputActionRegistry> instance;

        static EventOutputActionRegistry()
        {
            instance = new Lazy<EventOutputActionRegistry>(Create);
        }

        private EventOutputActionRegistry()
        {
        }

        public static EventOutputActionRegistry Instance
        {
            get { return instance.Value; }
        }

        private static EventOutputActionRegistry Create()
        {
            return new EventOutputActionRegistry();
        }
    }
}

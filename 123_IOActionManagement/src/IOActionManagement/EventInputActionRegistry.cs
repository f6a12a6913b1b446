/*
 * A single, lazily created registry for EventInputAction entries; the private constructor leaves
 * Instance as the only way to reach it.
 */
using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
    internal sealed class EventInputActionRegistry : InputActionRegistry<EventInputAction>
    {
        private EventInputActionRegistry()
        {
        }

        private static readonly System.Lazy<EventInputActionRegistry> instance = new System.Lazy<EventInputActionRegistry>(() => new EventInputActionRegistry());

        public static EventInputActionRegistry Instance => instance.Value;
    }
}

/*
 * Converts a SwitchEventType into one of the shared SwitchValueEventArgs instances. It returns the
 * same static object on every call, and any value not listed maps to NotSet.
 */
namespace PRIRORA.NetworkTypes
{
    public static class SwitchEventExtensions
    {
        public static SwitchValueEventArgs ToSwitchValueEventArgs(this SwitchEventType switchEventType)
        {
            switch (switchEventType)
            {
                case SwitchEventType.PrePress:
                    return SwitchValueEventArgs.PrePress;
                case SwitchEventType.Press:
                    return SwitchValueEventArgs.Press;
                case SwitchEventType.Release:
                    return SwitchValueEventArgs.Release;
                case SwitchEventType.On:
                    return SwitchValueEventArgs.On;
                case SwitchEventType.Off:
                    return SwitchValueEventArgs.Off;
            }

            // Reached for SwitchEventType.NotSet and for any other value the switch does not list.
            return SwitchValueEventArgs.NotSet;
        }
    }
}

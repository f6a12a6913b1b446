/*
 * Bool value event args whose value is always true.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.EventManagement
{
    public class EventStatusPulseValueEventArgs : BoolValueEventArgs
    {
        public EventStatusPulseValueEventArgs() : base(true)
        {
        }
    }
}

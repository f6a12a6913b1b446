/*
 * Declares a read-only LED assigner function whose initial LED value is Off, with no added
 * behaviour.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.EventManagement.Functions
{
    public class EventTallyStateAssignerFunction : ReadonlyLedAssignerFunction
    {
        public EventTallyStateAssignerFunction(string name, AssignerRegularity regularity, int regular, int index)
            : base(name, regularity, regular, index, LedValueEventArgs.Off)
        {

        }
    }
}

/*
 * Read-only LED assigner function that passes a fixed information-notice status and no colour to
 * its base, with three legends of increasing length.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.RalneRen
{
    internal class HibernationEnabledLed : ReadonlyLedAssignerFunction
    {
        public HibernationEnabledLed(string name, AssignerRegularity regularity, int primaryIndex, int secondaryIndex) :
            base(name, regularity, primaryIndex, secondaryIndex, LedStatus.InformationNotice, null, LedColourType.None)
        {
            AddLegends(new[] { "Hibr", "HibEnb", "Hibernation Enabled" });
        }
    }
}

/*
 * Declares a read-only LED assigner function. Its base is given an On status and a red colour, and
 * the constructor adds three legends.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.RalneRen.Hibernation
{
    internal class HibernationEnabledFunction : ReadonlyLedAssignerFunction
    {
        public HibernationEnabledFunction(string name, AssignerRegularity regularity, int command, int commandSetId)
            : base(name, regularity, command, commandSetId, LedStatus.On, null, LedColourType.Red)
        {
            AddLegends(new[] { "Hibr", "HibEnb", "Hibernation Enabled" });
        }
    }
}

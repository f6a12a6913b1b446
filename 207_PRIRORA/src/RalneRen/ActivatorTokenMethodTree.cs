/*
 * A read-only LED control that starts in the On state and registers its three legend strings when
 * it is constructed.
 */
using PRIRORA.Assigner;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.RalneRen
{
    class ActivatorTokenMethodTree : ReadonlyLedAssignerFunction
    {
        public ActivatorTokenMethodTree(string name, AssignerRegularity regularity, int row, int column)
            : base(name, regularity, row, column, LedStatus.On)
        {
            AddLegends("Hibr", "HibEnb", "Hibernation Enabled");
        }
    }
}

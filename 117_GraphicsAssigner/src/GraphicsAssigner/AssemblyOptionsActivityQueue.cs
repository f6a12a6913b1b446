/*
 * Declares an internal contract whose implementers build RegularAndRegularity lists on demand and
 * expose a select-switch manager, a switch list and an integer.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    internal interface AssemblyOptionsActivityQueue
    {
        List<RegularAndRegularity> JoinCommand();
        int ChangeVector { get; }
        PRIRORA.GraphicsAssignerLib.SelectSwitchManager.SelectSwitchManager Manager { get; }
        List<ConnectionServiceActivityQueue> Switches { get; }
    }
}

/*
 * Declares an interface whose implementers supply a list from ShowTreeNode, an integer, a
 * SelectSwitchManager and a list of switches.
 */
using System.Collections.Generic;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    interface ActivatorLayoutGroupAttribute
    {
        List<RegularAndRegularity> ShowTreeNode();
        int RemoveDrive { get; }
        SelectSwitchManager Manager { get; }
        List<AspectAttributeGroupAttribute> Switches { get; }
        
    }
}

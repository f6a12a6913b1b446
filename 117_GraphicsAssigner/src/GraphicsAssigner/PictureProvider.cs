/*
 * Lets callers get a panel's id, switch manager, switches and switch regulars.
 */
using System.Collections.Generic;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    internal interface PictureProvider {
        List<RegularAndRegularity> GetSwitches();
        int PanelId { get; }
        SelectSwitchManager Manager { get; }
        List<Switch> Switches { get; }

    }
}

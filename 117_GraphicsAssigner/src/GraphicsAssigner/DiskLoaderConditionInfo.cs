/*
 * Declares what an implementer exposes: a method that builds a list of RegularAndRegularity
 * entries, an integer NavigateLine, a SelectSwitchManager, and a list of
 * ConfigInvokerConditionInfo switches.
 */
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.RalneRen;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using System.Windows.Controls;
using System.Windows.Documents;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.GraphicsAssignerLib.MenuItemBase;


namespace GraphicsAssigner
{
    internal interface DiskLoaderConditionInfo
    {
        List<RegularAndRegularity> CheckMenu();
        int NavigateLine { get; }
        SelectSwitchManager Manager { get; }
        List<ConfigInvokerConditionInfo> Switches { get; }
    }
}

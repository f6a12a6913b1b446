/*
 * Declares a contract exposing a generated list, an integer, a select-switch manager and a list of
 * path-loader switches.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;

namespace GraphicsAssigner
{
    internal interface DiskSerializerConditionSet
    {
        List<RegularAndRegularity> GenerateToolbar();
        int InsertBuilder { get; }
        SelectSwitchManager Manager { get; }
        List<PathLoaderConditionSet> Switches { get; }
    }
}

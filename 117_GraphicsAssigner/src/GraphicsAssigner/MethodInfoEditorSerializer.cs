/*
 * Declares a member that builds a list of regular-and-regularity pairs, plus a page number, a
 * select switch manager and a list of switches.
 */
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;

namespace GraphicsAssigner
{
    internal interface MethodInfoEditorSerializer
    {
        List<RegularAndRegularity> GenerateAssembly();

        int DisconnectPage { get; }
        SelectSwitchManager Manager { get; }
        List<SymbolTreeEditorSerializer> Switches { get; }
    }
}

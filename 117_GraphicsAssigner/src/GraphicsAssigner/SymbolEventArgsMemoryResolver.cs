/*
 * Declares a contract exposing a manager, a switch list and an integer count-like property, plus a
 * method that extracts a fresh list.
 */
using System.Collections.Generic;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.NetworkTypes;

// ReSharper disable once CheckNamespace

namespace GraphicsAssigner
{
    internal interface SymbolEventArgsMemoryResolver
    {
        List<RegularAndRegularity> ExtractComponent();
        int ListProcess { get; }
        SelectSwitchManager Manager { get; }
        List<DeviceSetMemoryResolver> Switches { get; }
    }
}

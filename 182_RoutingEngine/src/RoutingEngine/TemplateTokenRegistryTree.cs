/*
 * Exposes an ILabelsFormat, an AddTreeNode method returning an int, and an event carrying
 * BitmapHelperRegistryTree arguments.
 */
using PRIRORA.SolraLor;
using System;

namespace PRIRORA.RoutingEngine
{
    public interface TemplateTokenRegistryTree
    {
        ILabelsFormat SearchActivator { get; }
        int AddTreeNode();
        event EventHandler<BitmapHelperRegistryTree> namesLength;
    }
}

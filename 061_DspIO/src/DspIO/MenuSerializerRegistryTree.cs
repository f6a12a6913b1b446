/*
 * Combines three routing interfaces into one contract and adds an out-parameter query that reports
 * success, plus an event carrying OptionsDesignerRegistryTree arguments.
 */
using System;
using PRIRORA.RoutingEngine;

namespace DspIO
{
    public interface MenuSerializerRegistryTree : ImageTypeRegistryTree, ResourceRegistryTree<int>, TemplateTokenRegistryTree
    {
        bool ExitServer(out int sourceNum, int _ = 0);

        event EventHandler<OptionsDesignerRegistryTree> variableHandle;
    }
}

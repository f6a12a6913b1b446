/*
 * Device site for routing signals whose overrides all return fixed values: Signals.Routing, 1,
 * UInt32.MaxValue, and 1 from OpenDialogAndTestStream for every ioStyle, so nothing depends on
 * instance state beyond the resource factory passed to the base.
 */
using System;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice;
using PRIRORA.Severity;

namespace RouterCard
{
    internal sealed class TeltanexManagerRegistryTree : DeviceSiteRegistryTree
    {
        public TeltanexManagerRegistryTree(ResourceFactoryRegistryTree resourceFactory)
            : base(resourceFactory)
        {
        }

        public override Signals ResolveDockingPaneAndTestStream => Signals.Routing;

        public override ushort CheckMenuItemAndTestStream => 1;

        public override UInt32 queryHeaderAndcancelInitialized => UInt32.MaxValue;

        protected override int OpenDialogAndTestStream(PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle ioStyle) => 1;
    }
}

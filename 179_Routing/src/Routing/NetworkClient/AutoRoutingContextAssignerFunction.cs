/*
 * Passes routing config arguments from Input to RoutingConfigReceived subscribers and then to the
 * displays. Any ValueEventArgs that is not a CommandLoaderRegistryTree is rejected with an
 * ArgumentException before anything is raised or shown.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace Routing.NetworkClient
{
    // This provides the subject events and results to the UI components.
    internal sealed class AutoRoutingContextAssignerFunction : AssignerFunction
    {
        public AutoRoutingContextAssignerFunction(string name)
            : base(name, AssignerRegularity.Variable, 0, 0, DisplayAs.Static, null,
                InputValidity.Static, OutputValidity.Dynamic, DisplayUnits.Digital, LedColourType.Static, true)
        {
        }

        protected override void Input(ValueEventArgs e)
        {
            var sender = e as CommandLoaderRegistryTree;
            if (sender == null)
                throw new ArgumentException("Expected RoutingConfigValueEventArgs args", "e");

            // Subscribers run before SendToDisplays, so an exception thrown by a handler leaves
            // Input and the displays are not updated.
            OnRoutingConfigReceived(sender);
            SendToDisplays(sender);
        }

        public event EventHandler<CommandLoaderRegistryTree> RoutingConfigReceived;

        private void OnRoutingConfigReceived(CommandLoaderRegistryTree routingConfig)
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // delegate if a subscriber is removed in between.
            var handler = RoutingConfigReceived;
            if (handler != null)
                handler(this, routingConfig);
        }
    }
}

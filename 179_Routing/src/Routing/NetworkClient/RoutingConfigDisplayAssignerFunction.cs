/*
 * An output display function for routing configuration values. Each input must be a
 * RoutingConfigValueEventArgs; it is raised through RoutingConfigChanged and then sent to the
 * displays.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.NetworkClient;
using PRIRORA.Routing.Remote;
using System;
using System.Threading;

namespace Routing.NetworkClient
{
    internal sealed class RoutingConfigDisplayAssignerFunction : AssignerFunction
    {
        public event EventHandler<RoutingConfigValueEventArgs>? RoutingConfigChanged;

        public RoutingConfigDisplayAssignerFunction(string name)
            : base(name, AssignerRegularity.Output, 0, 0, DisplayAs.RoutingConfig | DisplayAs.BigNumber, null,
                   InputValidity.Volatile, OutputValidity.NonVolatile, DisplayUnits.None, LedColourType.Red, true)
        {
        }

        /// <summary>
        /// Any other argument type throws an ArgumentException, so neither the event subscribers
        /// nor the displays see it. Subscribers run before the displays are updated.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            RoutingConfigValueEventArgs? routingCfgArgs = e as RoutingConfigValueEventArgs;

            if (routingCfgArgs is null)
                throw new ArgumentException("Expected RoutingConfigValueEventArgs args", "e");

            OnRoutingConfigChanged(routingCfgArgs);
            SendToDisplays(routingCfgArgs);
        }


        private void OnRoutingConfigChanged(RoutingConfigValueEventArgs args)
        {
            // The handler is copied first so that an unsubscribe between the null check and the
            // call cannot leave a null delegate.
            EventHandler<RoutingConfigValueEventArgs>? eventHandler = this.RoutingConfigChanged;
            if (eventHandler is not null)
                eventHandler(this, args);
        }
    }
}

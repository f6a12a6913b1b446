/*
 * Accepts only routing-configuration values: each one is raised through the idAndparentLock event
 * and then passed to SendToDisplays, so subscribers run before SendToDisplays is called.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.NetworkClient;
using System;

namespace Routing.NetworkClient
{
    internal sealed class BuilderSetSymbolSite : AssignerFunction
    {
        public BuilderSetSymbolSite(string name)
            : base(name, AssignerRegularity.Regular, 0, 0, DisplayAs.RoutingConfig) { }

        protected override void Input(ValueEventArgs e)
        {
            // The type pattern also fails for null, so a null e throws the same ArgumentException.
            if (!(e is RoutingConfigValueEventArgs args))
            {
                throw new ArgumentException($"Expected {nameof(RoutingConfigValueEventArgs)} args", nameof(e));
            }

            OnRoutingConfigReceived(args);

            SendToDisplays(args);
        }

        public event EventHandler<RoutingConfigValueEventArgs> idAndparentLock;

        private void OnRoutingConfigReceived(RoutingConfigValueEventArgs args)
        {
            idAndparentLock?.Invoke(this, args);
        }
    }
}

/*
 * Forwards routing configuration values. Each input must be a RoutingConfigValueEventArgs; it is
 * first raised to RoutingConfigReceived subscribers and then sent to displays.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.NetworkClient;
using PRIRORA.Routing.Remote;
using System;

namespace Routing.NetworkClient
{
    /// <summary>
    ///     Acts as a proxy between senders and listeners of <see cref="RoutingConfigValueEventArgs"/> events.
    /// </summary>
    internal sealed class RoutingConfigAssignerFunction : AssignerFunction
    {
        public RoutingConfigAssignerFunction(string name)
            : base(
                name,
                AssignerRegularity.Secure,
                0,
                0,
                DisplayAs.Special) { }

        protected override void Input(ValueEventArgs e)
        {
            var args = e as RoutingConfigValueEventArgs;

            // A null argument or any other ValueEventArgs type throws here, before the event fires
            // or any display is reached.
            if (args == null)
                throw new ArgumentException("Expected RoutingConfigValueEventArgs args", nameof(e));

            OnRoutingConfigReceived(args);

            SendToDisplays(args);
        }

        public event EventHandler<RoutingConfigValueEventArgs> RoutingConfigReceived;

        private void OnRoutingConfigReceived(RoutingConfigValueEventArgs args)
        {
            // With no subscribers the event is skipped and the value still goes to displays.
            RoutingConfigReceived?.Invoke(this, args);
        }
    }
}

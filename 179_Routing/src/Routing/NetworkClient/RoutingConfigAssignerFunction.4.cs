using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.NetworkClient;

namespace Routing.NetworkClient
{
    /// <summary>
    /// Specifies a function that transmits line connect configuration from a router to displays.
    /// </summary>
    internal sealed class RoutingConfigAssignerFunction : AssignerFunction
    {
        /// <summary>
        /// Creates a new instance of <see cref="RoutingConfigAssignerFunction"/> class.
        /// </summary>
        /// <param name="id">A unique id assigned to this function.</param>
        public RoutingConfigAssignerFunction(string id)
            : base(
                id,
                AssignerRegularity.Regular,
                defaultInputs: 0, defaultOutputs: 0,
                displayAs: DisplayAs.Normal,
                legends: null,
                inputValidity: InputValidity.MissingRequired,
                outputValidity: OutputValidity.MissingRequired,
                displayUnits: DisplayUnits.Number,
                ledColourType: LedColourType.Colour1,
                flagOutputDestinations: true)
        {
        }


        /// <summary>
        /// Only RoutingConfigValueEventArgs is accepted. Other arguments throw, and then nothing
        /// reaches the event or the displays.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            var evt = e as RoutingConfigValueEventArgs;
            if (evt == null)
                throw new ArgumentException("Expected RoutingConfigValueEventArgs args", nameof(e));

            // Subscribers see the configuration before the displays do. A handler that throws
            // stops it from being sent to them.
            OnRoutingConfigReceived(evt);
            SendToDisplays(evt);
        }

        /// <summary>
        /// Raised when a routing configuration is received.
        /// </summary>
        public event EventHandler<RoutingConfigValueEventArgs> RoutingConfigReceived;

        private void OnRoutingConfigReceived(RoutingConfigValueEventArgs e)
        {
            // Copying the delegate means a handler removed between the check and the call cannot
            // make it null.
            var handler = RoutingConfigReceived;
            if (handler != null)
                handler(this, e);
        }
    }
}

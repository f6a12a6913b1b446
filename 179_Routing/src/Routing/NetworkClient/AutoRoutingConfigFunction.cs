namespace Routing.NetworkClient
{
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Routing.NetworkClient;
    using System;

    /// <summary>
    /// Receives routing configuration values, raises ValueChanged
    /// with them and passes them on to its displays.
    /// </summary>
    internal sealed class AutoRoutingConfigFunction : AssignerFunction
    {
        /// <summary>
        /// Constructs a new instance of AutoRoutingConfigFunction.
        /// </summary>
        /// <param name="name">Name of this function.</param>
        public AutoRoutingConfigFunction(string name)
            : base(name,
            AssignerRegularity.PerConsole, 0, 0,
            DisplayAs.DisplayAsRoutingConfig,
            null,
            InputValidity.InputValid, OutputValidity.OutputValid,
            DisplayUnits.DisplayUnitsUnknown,
            LedColourType.NotSet, true)
        {
        }

        /// <summary>
        /// Called to pass a value to this object.
        /// </summary>
        /// <param name="e">Value being passed.</param>
        protected override void Input(ValueEventArgs e)
        {
            // Only RoutingConfigValueEventArgs are accepted; any other value type throws
            // ArgumentException.
            RoutingConfigValueEventArgs configValueEventArgs
                = e as RoutingConfigValueEventArgs;

            if (configValueEventArgs == null)
                throw new ArgumentException("Expected RoutingConfigValueEventArgs args", "e");

            // Listeners run before displays, so the auto-routing provider sees the subjects first;
            // an exception from a listener stops displays being updated.
            OnValueChanged(configValueEventArgs);

            SendToDisplays(configValueEventArgs);
        }

        public event EventHandler<RoutingConfigValueEventArgs> ValueChanged;

        private void OnValueChanged(RoutingConfigValueEventArgs e)
        {
            // Copying the delegate first avoids a null call if the last handler unsubscribes
            // between the check and the call.
            EventHandler<RoutingConfigValueEventArgs> handler = ValueChanged;
            if (handler != null)
                handler(this, e);
        }
    }
}

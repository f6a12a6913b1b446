using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.NetworkClient;

namespace Routing.NetworkClient
{
    /// <summary>
    /// The config value assigner function.
    /// </summary>
    /// <exception cref="ArgumentException">If the input arguments aren't valid</exception>
    internal sealed class ConfigValueAssignerFunction : AssignerFunction
    {
        public ConfigValueAssignerFunction(string captionID)
            : base(captionID, AssignerRegularity.Static, 0, 0, DisplayAs.SignedInteger, null, InputValidity.Unrestricted, OutputValidity.Unrestricted, DisplayUnits.Instance, LedColourType.Default, true)
        {
        }

        protected override void Input(ValueEventArgs e)
        {
            //Force in to the base type
            var ev = e as RoutingConfigValueEventArgs;
            // Only RoutingConfigValueEventArgs are accepted; any other argument type throws before
            // listeners or displays are notified.
            if (ev == null)
            {
                throw new ArgumentException("Expected RoutingConfigValueEventArgs args", "e");
            }

            // Listeners are notified before the value reaches the displays.
            SignalConfigChange(ev);
            SendToDisplays(ev); 
        }

        public event EventHandler<RoutingConfigValueEventArgs> RoutingConfigValueChanged;

        /// <summary>
        /// Signals the config change.
        /// </summary>
        /// <param name="args">The args.</param>
        private void SignalConfigChange(RoutingConfigValueEventArgs args)
        {
            // Copying the handler first avoids a null call if the last subscriber detaches between
            // the check and the call.
            var handler = RoutingConfigValueChanged;
            if (handler != null)
                handler( this, args );
        }
    }
}

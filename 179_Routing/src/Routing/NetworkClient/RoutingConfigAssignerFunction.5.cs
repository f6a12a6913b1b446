/*
 * Accepts only routing configuration values, passing each one first to subscribers of
 * childQueryAndrootName and then to the displays.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.NetworkClient;

namespace Routing.NetworkClient
{
    sealed class RoutingConfigAssignerFunction : AssignerFunction
    {
        public event EventHandler<RoutingConfigValueEventArgs> childQueryAndrootName;

        public RoutingConfigAssignerFunction(string name)
            : base(name, AssignerRegularity.Static, 0, 0, DisplayAs.Unknown, null,
                InputValidity.Invalid, OutputValidity.Invalid, DisplayUnits.None, LedColourType.Unknown,
                true)
        {
        }

        /// <summary>
        /// Forwards a routing configuration value to subscribers and displays.
        /// </summary>
        /// <param name="e"></param>
        protected override void Input(ValueEventArgs e)
        {
            var configArgs = e as RoutingConfigValueEventArgs;
            // Any other argument type, and null, throws instead of being ignored.
            if (configArgs == null)
                throw new ArgumentException("Expected RoutingConfigValueEventArgs args", "e");
            RaiseQuery(configArgs);
            SendToDisplays(configArgs);
        }

        private void RaiseQuery(RoutingConfigValueEventArgs args)
        {
            // Copying the delegate keeps an unsubscribe between the null check and the call from
            // causing a null invocation.
            var changedEvent = childQueryAndrootName;
            if (changedEvent != null)
                changedEvent(this, args);
        }
    }
}

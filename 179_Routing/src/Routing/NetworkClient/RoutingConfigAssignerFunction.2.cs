/*
 * Accepts routing configuration values as input, raises RoutingConfigReceived with each one and
 * then passes the same arguments on to the displays.
 */
using System;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.NetworkClient;

namespace Routing.NetworkClient
{
    sealed class RoutingConfigAssignerFunction : AssignerFunction
    {
        #region Constructors

        public RoutingConfigAssignerFunction(string name)
            : base(name,
                   AssignerRegularity.Slow,
                   0,
                   0,
                   DisplayAs.VerticalSubjects,
                   null,
                   InputValidity.ValueSubjectsOnly,
                   OutputValidity.ValueSubjectsOnly,
                   DisplayUnits.Lines,
                   LedColourType.LegendColour,
                   true) { }

        #endregion

        #region Protected Methods

        protected override void Input(ValueEventArgs e)
        {
            var args = e as RoutingConfigValueEventArgs;

            // Any other argument type, or a null argument, is rejected with an ArgumentException
            // before the event or the displays see it.
            if (args == null) throw new ArgumentException("Expected RoutingConfigValueEventArgs args", "e");

            // Subscribers run synchronously, before the displays are updated. An exception from a
            // handler stops SendToDisplays from running.
            OnRoutingConfigReceived(args);

            SendToDisplays(args);
        }

        #endregion

        #region Events

        public event EventHandler<RoutingConfigValueEventArgs> RoutingConfigReceived;

        void OnRoutingConfigReceived(RoutingConfigValueEventArgs args)
        {
            // Copying the delegate to a local keeps the null check valid if the last handler
            // unsubscribes on another thread.
            var handler = RoutingConfigReceived;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        #endregion
    }
}

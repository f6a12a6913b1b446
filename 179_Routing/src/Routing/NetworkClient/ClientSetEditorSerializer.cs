/*
 * Passes routing configuration values that arrive as assigner input first to subscribers of its
 * event and then to displays.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.NetworkClient;

namespace Routing.NetworkClient
{
    internal sealed class ClientSetEditorSerializer : AssignerFunction
    {
        public ClientSetEditorSerializer(string parentUri) : 
            base(parentUri, AssignerRegularity.ManyToMany, 0, 0, DisplayAs.Symbol, null, InputValidity.Any, OutputValidity.Matching, DisplayUnits.Percent, LedColourType.ByValue, true)
        {
        }

        /// <summary>
        /// Only RoutingConfigValueEventArgs is accepted; any other argument type throws
        /// ArgumentException before subscribers or displays see it.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            RoutingConfigValueEventArgs args = e as RoutingConfigValueEventArgs;
            if (args == null)
            {
                throw new ArgumentException("Expected RoutingConfigValueEventArgs args", nameof(e));
            }

            this.RaiseConfigReceived(args);

            this.SendToDisplays(args);
        }

        public event EventHandler<RoutingConfigValueEventArgs> keywordsHandleAndcancelAvailable;
        
        private void RaiseConfigReceived(RoutingConfigValueEventArgs args)
        {
            // Copying the delegate to a local means an unsubscribe on another thread between the
            // null check and the call cannot cause a null invocation.
            EventHandler<RoutingConfigValueEventArgs> handler = this.keywordsHandleAndcancelAvailable;
            handler?.Invoke(this, args);
        }
    }
}

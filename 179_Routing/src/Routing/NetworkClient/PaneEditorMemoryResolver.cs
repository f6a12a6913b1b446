/*
 * Receives routing-configuration values and passes each one first to subscribers of the
 * nextHandlerAndlastUri event, then to the displays. Any other value type is rejected with an
 * exception.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.NetworkClient;

namespace Routing.NetworkClient {
    internal sealed class PaneEditorMemoryResolver : AssignerFunction {
        /// <summary>
        /// Creates a new instance of <see cref="PaneEditorMemoryResolver"/>.
        /// </summary>
        public PaneEditorMemoryResolver(string name)
            : base(name,
                   AssignerRegularity.FreeStanding,
                   displayOn: DisplayAs.ListAndBitmapOrNone) {
        }
        protected override void Input(ValueEventArgs e) {
            var queriedSubjectArgs = e as RoutingConfigValueEventArgs;
            if (queriedSubjectArgs == null) {
                // Nothing is raised or displayed for a value of the wrong type.
                throw new ArgumentException("Expected RoutingConfigValueEventArgs args", "e");
            }

            // Subscribers see the configuration before SendToDisplays is called.
            this.OnRoutingConfigReceived(queriedSubjectArgs);
            this.SendToDisplays(queriedSubjectArgs);
        }
        public event EventHandler<RoutingConfigValueEventArgs> nextHandlerAndlastUri;

        private void OnRoutingConfigReceived(RoutingConfigValueEventArgs args) {
            // The delegate is copied so that an unsubscribe between the null check and the call
            // cannot leave a null handler to invoke.
            EventHandler<RoutingConfigValueEventArgs> handler = this.nextHandlerAndlastUri;
            if (handler != null) {
                handler(this, args);
            }
        }
    }
}

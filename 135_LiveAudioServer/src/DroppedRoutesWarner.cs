/*
 * Subscribes to the routes dropper when MEF builds this bootstrap component and turns each
 * DroppingRoutes event into a status bar warning with the route count and, when given, the cause.
 */
namespace LiveAudioServer {
    using PRIRORA.DualDomainRouting;
    using PRIRORA.NetworkTypes;
    using PRIRORA.StatusBarLib;
    using PRIRORA.UtilsLib.Composition;
    using System;
    using System.ComponentModel.Composition;

    /// <summary>
    ///     Listens for dual-domain routes that are being dropped and warns the operator.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class DroppedRoutesWarner : IServerBootstrapComponent {
        [ImportingConstructor]
        private DroppedRoutesWarner(DualDomainRoutesDropper routesDropper) {
            routesDropper.DroppingRoutes += this.OnDroppingRoutes;
        }

        /// <summary>
        /// For example, 3 and "clock lost" give "Dropping 3 dual-domain routes: clock lost.", while
        /// a null cause gives "Dropping 3 dual-domain routes.".
        /// </summary>
        private static String BuildWarningMessage(int routeCount, String cause) {
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder().Append("Dropping ").Append(routeCount).Append(" dual-domain routes");
            // An empty cause is not null, so it still gets ": " appended.
            if (cause != null) {
                stringBuilder.Append(": ").Append(cause);
            }

            stringBuilder.Append(".");
            return stringBuilder.ToString();
        }

        private void OnDroppingRoutes(object sender, DroppedRoutesEventArgs e) {
            StatusBar.SendMessage(
                new WarningMsgEventArgs(
                    BuildWarningMessage(e.Routes.Count, e.DisplayFriendlyCauseDescription)));
        }
    }
}

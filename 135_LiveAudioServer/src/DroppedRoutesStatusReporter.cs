/*
 * Shows a status-bar warning, with the error display duration, whenever the dual-domain routes
 * dropper announces that it is dropping routes.
 */
using System.ComponentModel.Composition;
using System.Text;
using PRIRORA.DualDomainRouting;
using PRIRORA.NetworkTypes;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib.Composition;

namespace LiveAudioServer
{
	[Export(typeof(IServerBootstrapComponent))]
	internal sealed class DroppedRoutesStatusReporter : IServerBootstrapComponent
	{
		[ImportingConstructor]
		private DroppedRoutesStatusReporter(DualDomainRoutesDropper routesDropper)
		{
			routesDropper.DroppingRoutes += OnDroppingRoutes;
		}

		private static string BuildMessage(int routeCount, string cause)
		{
			StringBuilder message = new StringBuilder().Append("Dropping ").Append(routeCount).Append(" dual-domain routes");
			// For example, 3 routes with cause "link lost" give "Dropping 3 dual-domain routes:
			// link lost.", and a null cause gives "Dropping 3 dual-domain routes.".
			if (cause != null)
			{
				message.Append(": ").Append(cause);
			}
			message.Append(".");
			return message.ToString();
		}

		private void OnDroppingRoutes(object sender, DroppedRoutesEventArgs e)
		{
			StatusBar.SendMessage(new WarningMsgEventArgs(BuildMessage(e.Routes.Count, e.DisplayFriendlyCauseDescription), MsgAssignerArgs.StatusMessageDuration.ErrorDurationMs));
		}
	}
}

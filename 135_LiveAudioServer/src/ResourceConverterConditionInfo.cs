/*
 * Turns each DroppingRoutes event from the dual-domain routes dropper into a status-bar warning.
 * Also declares EmulatorProviderConditionInfo, a bootstrap component with no members of its own
 * that is built on InitComponentImporter of PaneHelperConditionInfo.
 */
using System.ComponentModel.Composition;

using PRIRORA.NetworkTypes;
using PRIRORA.DualDomainRouting;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib.Composition;

namespace LiveAudioServer
{
	[Export(typeof(IServerBootstrapComponent))]
	sealed class ResourceConverterConditionInfo : IServerBootstrapComponent
	{
		[ImportingConstructor]
		ResourceConverterConditionInfo(DualDomainRoutesDropper routesDropper)
		{
			routesDropper.DroppingRoutes += OnDroppingRoutes;
		}

		static string FormatDroppingMessage(int routeCount, string cause)
		{
			var message =
				new System.Text.StringBuilder()
					.Append("Dropping ")
					.Append(routeCount)
					.Append(" dual-domain routes");
			// With 3 routes and a null cause the text is "Dropping 3 dual-domain routes."; a cause
			// X gives "Dropping 3 dual-domain routes: X."
			if (cause != null)
				message.Append(": ").Append(cause);
			message.Append(".");
			return message.ToString();
		}

		void OnDroppingRoutes(object sender, DroppedRoutesEventArgs e)
		{
			StatusBar.SendMessage(
				new WarningMsgEventArgs(
					FormatDroppingMessage(
						e.Routes.Count,
						e.DisplayFriendlyCauseDescription)));
		}
	}

	[Export(typeof(IServerBootstrapComponent))]
	sealed class EmulatorProviderConditionInfo :
		InitComponentImporter<PaneHelperConditionInfo>,
		IServerBootstrapComponent
	{
	}
}

/*
 * Subscribes to the dual-domain routes dropper's dropping event when composed, and posts a
 * status-bar warning giving how many routes are being dropped and, when a cause is given, why.
 */
namespace LiveAudioServer
{
	using System;
	using System.ComponentModel.Composition;
	using System.Linq;
	using System.Text;

	using PRIRORA.DualDomainRouting;
	using PRIRORA.NetworkTypes;
	using PRIRORA.StatusBarLib;
	using PRIRORA.UtilsLib.Composition;

	/// <summary>
	/// Warns the operator when dual-domain routes are dropped.
	/// </summary>
	[Export(typeof(IServerBootstrapComponent))]
	internal sealed class DroppedRoutesWarner : IServerBootstrapComponent
	{

		[ImportingConstructor]
		private DroppedRoutesWarner(DualDomainRoutesDropper routesDropper)
		{
			routesDropper.DroppingRoutes += OnDroppingRoutes;
		}

		public void TraceConstruction()
		{
			this.TraceConstructionExtension();
		}

		#region Private Methods

		/// <summary>
		/// For 3 routes and the cause "link down" this builds "Dropping 3 dual-domain routes: link
		/// down."; with a null cause the colon part is left out.
		/// </summary>
		private static string BuildWarning(int routeCount, string cause)
		{
			var builder = new StringBuilder();
			builder.Append("Dropping ").Append(routeCount).Append(" dual-domain routes");
			if (cause != null)
				builder.Append(": ").Append(cause);
			builder.Append(".");
			return builder.ToString();
		}
		private void OnDroppingRoutes(object sender, DroppedRoutesEventArgs e)
		{
			// The count is the size of the event's route collection.
			StatusBar.SendMessage(new WarningMsgEventArgs(BuildWarning(e.Routes.Count, e.DisplayFriendlyCauseDescription)));
		}

		#endregion Private Methods
	}
}

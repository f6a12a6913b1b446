/*
 * Turns failures to transfer routes or settings to Dante devices into status-bar warnings. Each
 * handler builds a text from the device name, plus the route specifier and the result description
 * for routes, and then sends it as a WarningMsgEventArgs.
 */
using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.UtilsLib;
using Timer = System.Timers.Timer;

namespace LiveAudioServer
{
	[Export (typeof (IHandlesAssignmentConflicts))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class CommandSiteDatabaseEditor : IHandlesAssignmentConflicts
	{
		/// <summary>
		/// These are explicit interface implementations, reachable only through
		/// IHandlesAssignmentConflicts. They only report the failure; nothing is retried or changed
		/// here.
		/// </summary>
		void IHandlesAssignmentConflicts
			.HandleFailureToTransferRoute (PRIRORA.RoutingEngine.AddressedRoutesSpecifier addressedRoutesSpecifier,
			                               PRIRORA.RoutingEngine.Result                   result,
			                               DanteDeviceDriver                          deviceDriver)
		{
			var    text = string.Format ("Failed to transfer route to {0} {1}: {2}.",
			                             addressedRoutesSpecifier,
			                             deviceDriver.Name,
			                             result.ToDescription ());
			PRIRORA.StatusBarLib.StatusBar.SendMessage (new PRIRORA.NetworkTypes.WarningMsgEventArgs (text));
		}

		void IHandlesAssignmentConflicts
			.HandleFailureToTransferSettings (PRIRORA.NetworkTypes.IODevice.DeviceSettings settings,
			                                  DanteDeviceDriver                        deviceDriver)
		{
			var text = string.Format ("Failed to transfer all settings to {0}.", deviceDriver.Name);
			PRIRORA.StatusBarLib.StatusBar.SendMessage (new PRIRORA.NetworkTypes.WarningMsgEventArgs (text));
		}
	}
}

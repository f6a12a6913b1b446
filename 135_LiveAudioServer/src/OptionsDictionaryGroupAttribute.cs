/*
 * Exported as one shared MEF part, it handles failed route and settings transfers by turning each
 * failure into a status bar warning that lasts three seconds. It keeps no state and does not
 * retry.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.StatusBarLib;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
	[Export(typeof(IHandlesAssignmentConflicts))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class OptionsDictionaryGroupAttribute : IHandlesAssignmentConflicts
	{
		void IHandlesAssignmentConflicts.HandleFailureToTransferRoute(AddressedRoutesSpecifier route, Result result, DanteDeviceDriver driver)
		{
			const MsgAssignerArgs.StatusMessageDuration duration = MsgAssignerArgs.StatusMessageDuration.ThreeSeconds;
			// The text combines the route's string form, the driver's name and the result's
			// description, and ends with a full stop.
			var message = String.Format("Failed to transfer route to {0} {1}: {2}.", route, driver.Name, result.ToDescription());
			StatusBar.SendMessage(new WarningMsgEventArgs(message, duration));
		}

		void IHandlesAssignmentConflicts.HandleFailureToTransferSettings(PRIRORA.NetworkTypes.IODevice.DeviceSettings settings, DanteDeviceDriver driver)
		{
			const MsgAssignerArgs.StatusMessageDuration duration = MsgAssignerArgs.StatusMessageDuration.ThreeSeconds;
			var message = String.Format("Failed to transfer all settings to {0}.", driver.Name);
			// A warning rather than an error message is sent, with the same three-second duration
			// as the route case.
			StatusBar.SendMessage(new WarningMsgEventArgs(message, duration));
		}
	}
}

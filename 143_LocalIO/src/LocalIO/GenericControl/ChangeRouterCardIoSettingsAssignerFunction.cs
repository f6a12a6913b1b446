/*
 * Bridges I/O settings between the router card and displays in both directions. The constructor
 * hooks SettingsChanged on every ADC, DAC, input pair and output pair of the card, so a change on
 * any device is sent to displays tagged with that device's index on the card. Input takes settings
 * sent back from a display and applies them to the card by index, reporting any failure to the
 * user and to the trace log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IOCard;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RouterCard.GenericControl;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.RouterCard;

namespace LocalIO.GenericControl
{
    sealed class ChangeRouterCardIoSettingsAssignerFunction : AssignerFunction
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("LocalIO.ChangeRouterCardIoSettingsAssignerFunction");

		public ChangeRouterCardIoSettingsAssignerFunction(int cardNumber, Card041 routerCard) :
            base(
				"IOSettingsChange",
				AssignerRegularity.PerInternalIO,
				cardNumber,
                0,
				DisplayAs.DisplayAsIODeviceSettings, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
		{
			// routerCard must be set before the hooks below, which read it.
			this.routerCard = routerCard;
            this.ConnectSettingsChanged(this.routerCard.Adcs());
            this.ConnectSettingsChanged(this.routerCard.Dacs());
            this.ConnectSettingsChanged(this.routerCard.RensaviaInputPairs());
            this.ConnectSettingsChanged(this.routerCard.RensaviaOutputPairs());
		}

        private readonly Card041 routerCard;

        private void ConnectSettingsChanged<TSettings>(IEnumerable<CardIO<TSettings>> cardIOs)
        {
            foreach (var cardIO in cardIOs)
            {
                // Each iteration's cardIO is captured on its own, so each handler reports the
                // index of the device that raised the event; only the new settings from e are
                // forwarded.
                cardIO.DeviceIO.SettingsChanged += (sender, e) => this.SendToDisplays(new DeviceIOSettingsValueEventArgs()
                    {
                        SettingsIndex = cardIO.IndexOnCard,
                        Settings = e.Settings
                    });
			}
        }

        protected override void Input(ValueEventArgs valueEventArgs)
        {
            // Any other kind of input fails the null check and is ignored.
            DeviceIOSettingsValueEventArgs settingsArgs = valueEventArgs as DeviceIOSettingsValueEventArgs;
            if (settingsArgs != null)
            {
                try
                {
                    // A false result is shown to the user as a long-duration error and traced, but
                    // nothing is thrown.
                    if (!routerCard.TryApplyIOSettings(settingsArgs.SettingsIndex, settingsArgs.Settings))
                    {
                        SendMessage(new ErrorMsgEventArgs("Failed to apply settings to device.", PRIRORA.NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Long));
                        trace.TraceEvent(TraceEventType.Error, 0, "Failed to apply settings to device");
                    }
                }
                catch (Exception exception)
                {
                    SendMessage(new ErrorMsgEventArgs("Failed to apply settings to device.", PRIRORA.NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Long));
                    trace.TraceEvent(TraceEventType.Error, 0, "Failed to apply settings to device with {0}", exception);
                    // After the same message and trace, throw rethrows the exception with its
                    // original stack trace.
                    throw;
                }
            }
        }
    }
}

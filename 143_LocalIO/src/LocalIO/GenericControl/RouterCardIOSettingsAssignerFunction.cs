/*
 * Publishes a full snapshot of the router card's I/O settings to displays. The snapshot gathers
 * the current settings of all ADCs, DACs, input pairs and output pairs into one
 * InternalIOSettings. It is sent at construction, after any device reports a settings change, and
 * when a display sends a DevicesSettingsValueEventArgs refresh request.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.IODevice;
using PRIRORA.IOCard;
using PRIRORA.RouterCard;

namespace LocalIO.GenericControl
{
    sealed class RouterCardIOSettingsAssignerFunction : AssignerFunction
    {
        private readonly Card041 routerCard;

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("LocalIO.RouterCardIOSettingsAssignerFunction");

		public RouterCardIOSettingsAssignerFunction(int cardNumber, Card041 routerCard) :
			base(
				"IOSettings",
				AssignerRegularity.PerInternalIO,
				cardNumber,
				0,
				DisplayAs.DisplayAsIODeviceSettings, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
		{
			this.routerCard = routerCard;

			// Subscribing first means no change after that point can be missed, and the send then
			// gives the current state.
			SubscribeAllSettingsChanged();

			SendSettings();
		}

		private void SubscribeAllSettingsChanged()
		{
			this.SubscribeSettingsChanged(routerCard.Adcs());
			this.SubscribeSettingsChanged(routerCard.Dacs());
			this.SubscribeSettingsChanged(routerCard.RensaviaInputPairs());
			this.SubscribeSettingsChanged(routerCard.RensaviaOutputPairs());
		}

		private void SubscribeSettingsChanged<TSettings>(IEnumerable<CardIO<TSettings>> cardIOs)
		{
			foreach (var ioSettings in cardIOs)
			{
			    // The generic handler is bound per settings type, so one method serves each device
			    // kind's event.
			    ioSettings.DeviceIO.SettingsChanged += this.OnSettingsChanged<TSettings>;
			}
		}

		public void SendSettings()
        {
            this.SendToDisplays(new DevicesSettingsValueEventArgs(new DeviceSettings[] { BuildSettings() }));
        }

        public InternalIOSettings BuildSettings()
        {
            return new InternalIOSettings
                {
                    Adcs = routerCard.AdcSettings().ToArray(),
                    Dacs = routerCard.DacSettings().ToArray(),
                    RensaviaInputs = routerCard.RensaviaInputPairSettings().ToArray(),
                    RensaviaOutputs = routerCard.RensaviaOutputPairSettings().ToArray()
                };
        }

        protected override void Input(ValueEventArgs e)
        {
            // Every input is traced, but only a DevicesSettingsValueEventArgs triggers a resend;
            // any other input is ignored.
            trace.TraceEvent(TraceEventType.Information, 0, "{0} got request to refresh", Id);
            if (e is DevicesSettingsValueEventArgs)
            {
                SendSettings();
            }
        }

		private void OnSettingsChanged<TSettings>(object sender, SettingsEventArgs e)
		{
			// The sender and the changed settings are unused, so any single change resends the
			// whole snapshot.
			SendSettings();
		}
	}
}

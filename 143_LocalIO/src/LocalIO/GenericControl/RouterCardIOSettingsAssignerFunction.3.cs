/*
 * Keeps the displays in step with the whole I/O configuration of a router card. It subscribes to
 * SettingsChanged on every ADC, DAC and RENSAVIA input and output pair device. On any such change,
 * or on a DevicesSettingsValueEventArgs input, it rebuilds the snapshot and sends it. The snapshot
 * is read from the card's current settings each time, not from the event, so every send shows all
 * I/Os as they are at that moment.
 */
using PRIRORA.IOCard;
using PRIRORA.IODevice;
using PRIRORA.LocalIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RouterCard;
using PRIRORA.Severity;
using System;
using System.Diagnostics;
using System.Linq;

namespace LocalIO.GenericControl
{
    /// <summary>
    /// Publishes the whole card's settings (ADCs, DACs, RENSAVIA input and output pairs) as one
    /// snapshot, on construction, on any settings change and on request.
    /// </summary>
    internal sealed class RouterCardIOSettingsAssignerFunction : PRIRORA.AssignerLib.AssignerFunction
    {
        private readonly Card041 routerCard;

        private static readonly SeverityTraceSource log = new SeverityTraceSource("LocalIO.RouterCardIOSettingsAssignerFunction");

        public RouterCardIOSettingsAssignerFunction(int userData, Card041 parent)
            : base("IOSettings", AssignerRegularity.DetailTrace, userData, 0, DisplayAs.NumericText, null, InputValidity.NotYetKnown, OutputValidity.NotYetKnown, DisplayUnits.Seconds, LedColourType.Auto, true)
        {
            this.routerCard = parent;
            // Hooking before the first send means a change that arrives during or after it
            // triggers another full snapshot, so none is missed.
            this.HookSettingsChanged();
            this.SendSettings();
        }

        private void HookSettingsChanged()
        {
            this.HookSettingsChanged(this.routerCard.Adcs());
            this.HookSettingsChanged(this.routerCard.Dacs());
            this.HookSettingsChanged(this.routerCard.RensaviaInputPairs());
            this.HookSettingsChanged(this.routerCard.RensaviaOutputPairs());
        }

        private void HookSettingsChanged<T>(System.Collections.Generic.IEnumerable<CardIO<T>> cardIOs)
        {
            foreach (CardIO<T> current in cardIOs)
            {
                // The handler ignores the sender and arguments. T only makes the handler fit each
                // device's event signature.
                current.DeviceIO.SettingsChanged += new EventHandler<SettingsEventArgs>(this.OnSettingsChanged<T>);
            }
        }

        /// <summary>
        /// Public, so other code can force a refresh. The displays always get a one-element array
        /// holding this card's snapshot.
        /// </summary>
        public void SendSettings()
        {
            this.SendToDisplays(new DevicesSettingsValueEventArgs(new DeviceSettings[]
            {
                this.GetSettings()
            }));
        }

        public InternalIOSettings GetSettings()
        {
            // Each of the four settings sequences is read and copied to an array separately.
            return new InternalIOSettings
            {
                Adcs = this.routerCard.AdcSettings().ToArray<AdcSettings>(),
                Dacs = this.routerCard.DacSettings().ToArray<DacSettings>(),
                RensaviaInputs = this.routerCard.RensaviaInputPairSettings().ToArray<RensaviaInputPairSettings>(),
                RensaviaOutputs = this.routerCard.RensaviaOutputPairSettings().ToArray<RensaviaOutputPairSettings>()
            };
        }

        protected override void Input(ValueEventArgs e)
        {
            // Every input is logged as a refresh request, but only DevicesSettingsValueEventArgs
            // causes a send. Anything else is dropped.
            RouterCardIOSettingsAssignerFunction.log.TraceEvent(TraceEventType.Information, 0, "{0} got request to refresh", new object[]
            {
			base.Id
            });
            if (e is DevicesSettingsValueEventArgs)
            {
                this.SendSettings();
            }
        }

        private void OnSettingsChanged<T>(object sender, SettingsEventArgs a)
        {
            this.SendSettings();
        }
    }
}

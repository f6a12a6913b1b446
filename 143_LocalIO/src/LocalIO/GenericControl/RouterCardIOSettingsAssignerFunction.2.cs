/*
 * Publishes one snapshot of all of a card's IO settings. The snapshot is an InternalIOSettings
 * holding the ADC, DAC, RENSAVIA input and RENSAVIA output settings arrays, wrapped in a
 * one-element DevicesSettingsValueEventArgs. It is sent at construction, again whenever any single
 * IO on the card reports a settings change, and whenever a DevicesSettingsValueEventArgs arrives
 * on the input as a refresh request. Each send rebuilds the whole snapshot from the card.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.IOCard;
using PRIRORA.LocalIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RouterCard;
using PRIRORA.Severity;

namespace LocalIO.GenericControl
{
    /// <summary>
    /// Function class to construct an InternalIOSettings type and send on relevant output.  Will also update this output in response to notifications of changes to Adc, Dac, RENSAVIA input and RENSAVIA output device settings.
    /// </summary>
    internal sealed class RouterCardIOSettingsAssignerFunction : AssignerFunction
    {
        private readonly Card041 card;

        public RouterCardIOSettingsAssignerFunction(int cardNumber, Card041 card)
            : base("IOSettings", AssignerRegularity.Gpio, cardNumber, 0, DisplayAs.RadioButton, null, InputValidity.SingleInput, OutputValidity.SingleOutput, DisplayUnits.None, LedColourType.StandardColours, true)
        {
            this.card = card;
            // Subscribing before the first send leaves no gap in which a change could be missed,
            // because any change after the initial snapshot triggers a resend.
            SubscribeToSettingsChanges();
            SendSettings();
        }

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("LocalIO.RouterCardIOSettingsAssignerFunction");

        private void SubscribeToSettingsChanges()
        {
            Subscribe(card.Adcs());
            Subscribe(card.Dacs());
            Subscribe(card.RensaviaInputPairs());
            Subscribe(card.RensaviaOutputPairs());
        }

        private void Subscribe<TSettings>(IEnumerable<CardIO<TSettings>> cardIOs)
            where TSettings : DeviceSettings
        {
            foreach (CardIO<TSettings> cardIO in cardIOs)
            {
                // Each IO kind binds its own generic instance of the handler, and all of them
                // resend the full snapshot.
                cardIO.DeviceIO.SettingsChanged += OnSettingsChanged<TSettings>;
            }
        }

        public void SendSettings()
        {
            SendToDisplays(new DevicesSettingsValueEventArgs(new DeviceSettings[] { BuildSettings() }));
        }

        public InternalIOSettings BuildSettings()
        {
            // ToArray builds each list at the moment of the call, so a sent snapshot holds the
            // values as they were then.
            return new InternalIOSettings()
            {
                Adcs = card.AdcSettings().ToArray(),
                Dacs = card.DacSettings().ToArray(),
                RensaviaInputs = card.RensaviaInputPairSettings().ToArray(),
                RensaviaOutputs = card.RensaviaOutputPairSettings().ToArray()
            };
        }

        protected override void Input(ValueEventArgs e)
        {
            // The refresh request is traced for every input, including input types that are then
            // ignored.
            traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "{0} got request to refresh", Id);

            // Only the type of the input is checked; its contents are not read, and the reply is
            // always a full fresh snapshot.
            if (e is DevicesSettingsValueEventArgs)
            {
                SendSettings();
            }
        }

        private void OnSettingsChanged<TSettings>(object sender, PRIRORA.IODevice.SettingsEventArgs e)
            where TSettings : DeviceSettings
        {
            SendSettings();
        }
    }
}

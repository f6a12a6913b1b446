/*
 * Publishes a full snapshot of a router card's IO settings to displays. The snapshot holds arrays
 * of ADC, DAC and RENSAVIA input and output pair settings, wrapped as a single InternalIOSettings
 * entry. It is sent at construction and after any settings change on a subscribed IO. It is also
 * sent when a DevicesSettingsValueEventArgs arrives as input, which acts as a refresh request.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.IOCard;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RouterCard;
using PRIRORA.Severity;

namespace LocalIO.GenericControl
{
    internal sealed class RouterCardIOSettingsAssignerFunction : AssignerFunction
    {
        public RouterCardIOSettingsAssignerFunction(int cardNumber, Card041 routerCard) : base("IOSettings", AssignerRegularity.Mediocre, cardNumber, 0, DisplayAs.Hidden)
        {
            this.routerCard = routerCard;
            // Handlers are attached before the initial send, so any change raised after this line
            // also causes a resend.
            this.SubscribeToSettingsChanges();
            this.SendSettings();
        }

        private void SubscribeToSettingsChanges()
        {
            this.Subscribe<AdcSettings>(this.routerCard.Adcs());
            this.Subscribe<DacSettings>(this.routerCard.Dacs());
            this.Subscribe<RensaviaInputPairSettings>(this.routerCard.RensaviaInputPairs());
            this.Subscribe<RensaviaOutputPairSettings>(this.routerCard.RensaviaOutputPairs());
        }

        private void Subscribe<T>(IEnumerable<CardIO<T>> cardIos)
        {
            foreach (CardIO<T> cardIO in cardIos)
            {
                // Any single ADC, DAC or RENSAVIA pair change resends the full snapshot, not just the
                // changed item.
                cardIO.DeviceIO.SettingsChanged += this.OnSettingsChanged<T>;
            }
        }

        public void SendSettings()
        {
            this.SendToDisplays(new DevicesSettingsValueEventArgs(new DeviceSettings[]
            {
                this.BuildSettings()
            }));
        }

        /// <summary>
        /// ToArray reads each settings sequence at call time into a new array, so every send
        /// reflects the card's state at that moment.
        /// </summary>
        public InternalIOSettings BuildSettings()
        {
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
            // This trace is written for every input, including inputs of other types that are then
            // ignored.
            RouterCardIOSettingsAssignerFunction.Tracer.TraceEvent(TraceEventType.Information, 0, "{0} got request to refresh", new object[]
            {
                base.Id
            });
            if (e is DevicesSettingsValueEventArgs)
            {
                this.SendSettings();
            }
        }

        /// <summary>
        /// The type parameter is not used in the body; it only lets the same handler be attached
        /// for each settings type.
        /// </summary>
        private void OnSettingsChanged<T>(object sender, SettingsEventArgs e)
        {
            this.SendSettings();
        }

        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("LocalIO.RouterCardIOSettingsAssignerFunction");

        private readonly Card041 routerCard;
    }
}

/*
 * Relays per-IO settings changes between a router card and its displays. The constructor hooks the
 * SettingsChanged event of every ADC, DAC and RENSAVIA input and output pair. Each change is then
 * sent out as the item's index on the card together with its new settings. In the other direction,
 * Input takes such an index-and-settings value and asks the card to apply it. A failure is
 * reported with a long status message and an error trace.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.IOCard;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RouterCard;
using PRIRORA.Severity;

namespace LocalIO.GenericControl
{
    internal sealed class ChangeRouterCardIoSettingsAssignerFunction : AssignerFunction
    {
        public ChangeRouterCardIoSettingsAssignerFunction(int cardNumber, Card041 routerCard) : base("IOSettingsChange", AssignerRegularity.Mediocre, cardNumber, 0, DisplayAs.Hidden)
        {
            this.routerCard = routerCard;
            // Each sequence is enumerated once here, so only the IOs it yields at construction get
            // a handler.
            this.SubscribeToSettingsChanged<AdcSettings>(this.routerCard.Adcs());
            this.SubscribeToSettingsChanged<DacSettings>(this.routerCard.Dacs());
            this.SubscribeToSettingsChanged<RensaviaInputPairSettings>(this.routerCard.RensaviaInputPairs());
            this.SubscribeToSettingsChanged<RensaviaOutputPairSettings>(this.routerCard.RensaviaOutputPairs());
        }

        protected override void Input(ValueEventArgs valueEventArgs)
        {
            DeviceIOSettingsValueEventArgs deviceIOSettingsValueEventArgs = valueEventArgs as DeviceIOSettingsValueEventArgs;
            // Input values of any other type are ignored without a message.
            if (deviceIOSettingsValueEventArgs != null)
            {
                try
                {
                    if (!this.routerCard.TryApplyIOSettings(deviceIOSettingsValueEventArgs.SettingsIndex, deviceIOSettingsValueEventArgs.Settings))
                    {
                        base.SendMessage(new ErrorMsgEventArgs("Failed to apply settings to device.", MsgAssignerArgs.StatusMessageDuration.Long));
                        ChangeRouterCardIoSettingsAssignerFunction.Tracer.TraceEvent(TraceEventType.Error, 0, "Failed to apply settings to device");
                    }
                }
                catch (Exception ex)
                {
                    // An exception gets the same status message as a false return from
                    // TryApplyIOSettings. After tracing, it is rethrown so the caller still sees
                    // it.
                    base.SendMessage(new ErrorMsgEventArgs("Failed to apply settings to device.", MsgAssignerArgs.StatusMessageDuration.Long));
                    ChangeRouterCardIoSettingsAssignerFunction.Tracer.TraceEvent(TraceEventType.Error, 0, "Failed to apply settings to device with {0}", new object[]
                    {
                        ex
                    });
                    throw;
                }
            }
        }

        private void SubscribeToSettingsChanged<T>(IEnumerable<CardIO<T>> cardIos)
        {
            foreach (CardIO<T> cardIO in cardIos)
            {
                // Each foreach iteration has its own cardIO variable, so each lambda reports the
                // IndexOnCard of the IO it was attached to.
                cardIO.DeviceIO.SettingsChanged += (object sender, SettingsEventArgs e) => this.SendToDisplays(new DeviceIOSettingsValueEventArgs
                {
                    SettingsIndex = cardIO.IndexOnCard,
                    Settings = e.Settings
                });
            }
        }

        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("LocalIO.ChangeRouterCardIoSettingsAssignerFunction");

        private readonly Card041 routerCard;
    }
}

/*
 * Defines an assigner function bound to one router card that carries I/O settings in both
 * directions. The constructor subscribes to the settings-changed event of each ADC, DAC and input
 * and output pair the card returns. Each change is then sent to the displays as a settings value
 * tagged with that I/O's index on the card. Values arriving through Input go the other way: the
 * index and settings are handed to the card, and any failure is shown as an error message and
 * written to the trace.
 */
namespace
LocalIO.GenericControl
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    using PRIRORA.AssignerLib;
    using PRIRORA.IODevice;
    using PRIRORA.IOCard;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.RouterCard;
    using PRIRORA.Severity;

    /// <summary>
    /// An <see cref="AssignerFunction"/> that applies I/O settings changes to a router card's inputs and outputs and reports their settings changes.
    /// </summary>
    internal sealed class
    IOSettingsChangeFunction :
        AssignerFunction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IOSettingsChangeFunction"/> class.
        /// </summary>
        /// <param name="cardNumber">Card number.</param>
        /// <param name="card">Router card whose I/O settings this function changes.</param>
        public
        IOSettingsChangeFunction(int cardNumber, Card041 card)
            :
            base
            (
                "IOSettingsChange",
                AssignerRegularity.Regular,
                cardNumber,
                0,
                DisplayAs.Blob
            )
        {
            this.card = card;

            // The four subscriptions are made once, at construction, and no handler is removed
            // here, so these events keep referencing this function for as long as the card's I/O
            // objects live.
            SubscribeToSettingsChanges(card.Adcs());
            SubscribeToSettingsChanges(card.Dacs());
            SubscribeToSettingsChanges(card.RensaviaInputPairs());
            SubscribeToSettingsChanges(card.RensaviaOutputPairs());
        }

        private static readonly SeverityTraceSource
        traceSource =
            new SeverityTraceSource("LocalIO.ChangeRouterCardIoSettingsAssignerFunction");

        private readonly Card041
        card;

        private
        void
        SubscribeToSettingsChanges<TSettings>
        (
            IEnumerable<CardIO<TSettings>>
            cardIOs
        )
        {
            foreach (var cardIO in cardIOs)
            {
                // The lambda captures the foreach variable, which is fresh for each iteration, so
                // each handler reports its own IndexOnCard and not that of the last I/O in the
                // loop.
                cardIO.DeviceIO.SettingsChanged +=
                    (_, settingsEventArgs) =>
                        SendToDisplays
                        (
                            new DeviceIOSettingsValueEventArgs
                            {
                                SettingsIndex = cardIO.IndexOnCard,
                                Settings = settingsEventArgs.Settings
                            }
                        );
            }
        }

        /// <summary>
        /// Applies the received I/O settings to the card.
        /// </summary>
        /// <param name="valueEventArgs">The value received by this function.</param>
        protected
        override
        void
        Input(ValueEventArgs valueEventArgs)
        {
            // A value of any other type makes the as-cast yield null, and the method then does
            // nothing.
            var settingsValue = valueEventArgs as DeviceIOSettingsValueEventArgs;
            if (settingsValue is { })
            {
                try
                {
                    // A false return means the card refused the settings without throwing; the
                    // user gets a medium-duration message and the error is traced, but nothing is
                    // rethrown.
                    if (!card.TryApplyIOSettings(settingsValue.SettingsIndex, settingsValue.Settings))
                    {
                        SendMessage(new ErrorMsgEventArgs("Failed to apply settings to device.", MsgAssignerArgs.StatusMessageDuration.Medium));
                        traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to apply settings to device");
                    }
                }
                catch (Exception ex)
                {
                    SendMessage(new ErrorMsgEventArgs("Failed to apply settings to device.", MsgAssignerArgs.StatusMessageDuration.Medium));
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to apply settings to device with {0}", ex);
                    // Rethrowing after reporting keeps the exception visible to the caller, while
                    // the user still sees the same message as in the false case.
                    throw;
                }
            }
        }
    }
}

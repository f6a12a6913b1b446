/*
 * Connects a card's device IO settings to one assigner function in both directions. At
 * construction it hooks the SettingsChanged event of every ADC, DAC and RENSAVIA input and output
 * pair on the card, and each change goes to displays tagged with that IO's index on the card.
 * Values arriving on the input that carry device IO settings are handed to the card to apply. Any
 * other input type is ignored. A failed apply, whether reported by a false result or by an
 * exception, sends a short error status message and writes an error trace.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib.IO;
using PRIRORA.IOCard;
using PRIRORA.LocalIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RouterCard;
using PRIRORA.Severity;

namespace LocalIO.GenericControl
{
    /// <summary>
    /// Function class to apply device IO settings received on its input and to report settings changes of the card's IO.
    /// </summary>
    internal sealed class ChangeRouterCardIoSettingsAssignerFunction : AssignerFunction
    {
        private readonly Card041 card;

        public ChangeRouterCardIoSettingsAssignerFunction(int cardNumber, Card041 card)
            : base(
                   "IOSettingsChange",
                   AssignerRegularity.Gpio,
                   cardNumber,
                   0,
                   DisplayAs.RadioButton,
                   null,
                   InputValidity.SingleInput,
                   OutputValidity.SingleOutput,
                   DisplayUnits.None,
                   LedColourType.StandardColours,
                   true)
        {
            this.card = card;

            // All four IO kinds report through the same output, so displays see ADC, DAC and RENSAVIA
            // input and output changes alike.
            SubscribeToSettingsChanges<AdcSettings>(this.card.Adcs());
            SubscribeToSettingsChanges<DacSettings>(this.card.Dacs());
            SubscribeToSettingsChanges<RensaviaInputPairSettings>(this.card.RensaviaInputPairs());
            SubscribeToSettingsChanges<RensaviaOutputPairSettings>(this.card.RensaviaOutputPairs());
        }

        /// <summary>
        /// One trace source is shared by every instance of this function.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("LocalIO.ChangeRouterCardIoSettingsAssignerFunction");

        private void SubscribeToSettingsChanges<TSettings>(IEnumerable<CardIO<TSettings>> cardIOs)
            where TSettings : DeviceSettings
        {
            foreach (CardIO<TSettings> cardIO in cardIOs)
            {
                // The lambda captures the foreach variable, which C# scopes per iteration, so each
                // handler reports its own IO's IndexOnCard; for example, the third DAC's change
                // carries that DAC's index and not the last one seen.
                cardIO.DeviceIO.SettingsChanged += (sender, e) => SendToDisplays(new DeviceIOSettingsValueEventArgs() { SettingsIndex = cardIO.IndexOnCard, Settings = e.Settings });
            }
        }

        protected override void Input(ValueEventArgs valueEventArgs)
        {
            if (valueEventArgs is DeviceIOSettingsValueEventArgs settingsValueEventArgs)
            {
                try
                {
                    // SettingsIndex is the same field the change handlers fill from IndexOnCard;
                    // how the card maps it to a device is decided by TryApplyIOSettings.
                    if (!card.TryApplyIOSettings(settingsValueEventArgs.SettingsIndex, settingsValueEventArgs.Settings))
                    {
                        SendMessage(new ErrorMsgEventArgs("Failed to apply settings to device.", MsgAssignerArgs.StatusMessageDuration.Short));
                        traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to apply settings to device");
                    }
                }
                catch (Exception ex)
                {
                    SendMessage(new ErrorMsgEventArgs("Failed to apply settings to device.", MsgAssignerArgs.StatusMessageDuration.Short));
                    traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to apply settings to device with {0}", ex);
                    // The exception is rethrown after the user message and trace, so the caller
                    // still sees the failure with its original stack.
                    throw;
                }
            }
        }
    }
}

/*
 * Carries I/O settings both ways for one router card. Each ADC, DAC and RENSAVIA input and output
 * pair gets a handler that sends its new settings to the displays, tagged with the item's index on
 * the card. Settings arriving as input are applied back to the card by that same index. A failed
 * apply is reported to the user as a short error message and traced.
 */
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

namespace LocalIO.GenericControl
{
    /// <summary>
    /// Applies changes to the adc and dac settings
    /// </summary>
    internal sealed class ChangeRouterCardIoSettingsAssignerFunction : AssignerFunction
    {
        private readonly Card041 routerCard;

        public ChangeRouterCardIoSettingsAssignerFunction(int cardNumber, Card041 routerCard) : base("IOSettingsChange", AssignerRegularity.Project, cardNumber, 0, DisplayAs.MultiLineText, null, InputValidity.ZeroOrMore, OutputValidity.ZeroOrMore, DisplayUnits.None, LedColourType.None, true)
        {
            this.routerCard = routerCard;
            SubscribeToSettingsChanges(routerCard.Adcs());
            SubscribeToSettingsChanges(routerCard.Dacs());
            SubscribeToSettingsChanges(routerCard.RensaviaInputPairs());
            SubscribeToSettingsChanges(routerCard.RensaviaOutputPairs());
        }

        /// <summary>
        /// One trace source serves every instance of this class.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("LocalIO.ChangeRouterCardIoSettingsAssignerFunction");

        /// <summary>
        /// Every ADC, DAC and RENSAVIA pair gets a handler that forwards its new settings, tagged with
        /// its index on the card, to the displays.
        /// </summary>
        void SubscribeToSettingsChanges<TSettings>(IEnumerable<CardIO<TSettings>> cardIOs)
        {
            foreach (var cardIO in cardIOs)
            {
                // Copies the loop variable so each handler captures its own item and reports the
                // right IndexOnCard.
                var current = cardIO;
                current.DeviceIO.SettingsChanged += delegate(object sender, SettingsEventArgs args) { SendToDisplays(new DeviceIOSettingsValueEventArgs { SettingsIndex = current.IndexOnCard, Settings = args.Settings }); };
            }
        }

        protected override void Input(ValueEventArgs valueEventArgs)
        {
            var settingsArgs = valueEventArgs as DeviceIOSettingsValueEventArgs;
            // Input of any other event type is ignored.
            if (settingsArgs != null)
            {
                try
                {
                    // A false return means the settings were not applied; this is reported and
                    // traced, but no exception is raised.
                    if (!routerCard.TryApplyIOSettings(settingsArgs.SettingsIndex, settingsArgs.Settings))
                    {
                        SendMessage(new ErrorMsgEventArgs("Failed to apply settings to device.", MsgAssignerArgs.StatusMessageDuration.Short));
                        traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to apply settings to device");
                    }
                }
                catch (Exception e)
                {
                    // The user sees the same message as in the false-return case, and the full
                    // exception goes to the trace.
                    SendMessage(new ErrorMsgEventArgs("Failed to apply settings to device.", MsgAssignerArgs.StatusMessageDuration.Short));
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to apply settings to device with {0}", e);
                    // Rethrows after reporting so the caller still sees the failure.
                    throw;
                }
            }
        }
    }
}

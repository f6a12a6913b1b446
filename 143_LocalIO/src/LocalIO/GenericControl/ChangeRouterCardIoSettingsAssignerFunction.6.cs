#region using

using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.IOCard;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RouterCard;
using PRIRORA.Severity;

#endregion

namespace LocalIO.GenericControl
{
    /// <summary>
    /// Function that allows the router card IO settings to be changed that gets its settings passed into its parent class 'Input' function by the control system
    /// </summary>
    internal sealed class ChangeRouterCardIoSettingsAssignerFunction : AssignerFunction
    {
        private static readonly SeverityTraceSource logger =
            new SeverityTraceSource("LocalIO.ChangeRouterCardIoSettingsAssignerFunction");

        private readonly Card041 routerCard;

        #region Constructors

        public ChangeRouterCardIoSettingsAssignerFunction(int miniInstanceNumber, Card041 routerCard)
            : base("IOSettingsChange", AssignerRegularity.Local, miniInstanceNumber, 0)
        {
            this.routerCard = routerCard;

            // Hook up to each type in the router card and allow them to update our settings
            ForwardSettingsChanges(routerCard.Adcs());
            // ADCs and DACs are hooked first, then the RENSAVIA input and output pairs; every IO on the
            // card forwards its own changes.
            ForwardSettingsChanges(routerCard.Dacs());

            // Process all of the audio pairs
            ForwardSettingsChanges(routerCard.RensaviaInputPairs());
            ForwardSettingsChanges(routerCard.RensaviaOutputPairs());
        }

        #endregion

        /// <summary>
        /// Any settings change on a card IO is echoed to the displays, tagged with that IO's index
        /// on the card, so displays track edits made elsewhere.
        /// </summary>
        private void ForwardSettingsChanges<TSettings>(
            IEnumerable<CardIO<TSettings>> cardIOs)
        {
            foreach (var cardIO in cardIOs)
            {
                // Copy the loop variable so each handler reports its own card IO's IndexOnCard
                // rather than a shared variable.
                var tmp = cardIO;
                tmp.DeviceIO.SettingsChanged +=
                    (sender, e) =>
                        SendToDisplays(
                            new DeviceIOSettingsValueEventArgs
                            {
                                SettingsIndex = tmp.IndexOnCard,
                                Settings = e.Settings
                            });
            }
        }

        /// <summary>
        /// Handle the requests to change the device settings
        /// </summary>
        /// <param name="e">The event arguments, expected to be DeviceIOSettingsValueEventArgs</param>
        protected override void Input(ValueEventArgs e)
        {
            // Input of any other type is ignored without a reply.
            var eventArgs = e as DeviceIOSettingsValueEventArgs;
            if (eventArgs != null)
            {
                try
                {
                    // Apply the settings...
                    if (!routerCard.TryApplyIOSettings(eventArgs.SettingsIndex, eventArgs.Settings))
                    {
                        // A false return from TryApplyIOSettings is reported to the sender and
                        // logged, but not thrown.
                        SendMessage(
                            new ErrorMsgEventArgs(
                                "Failed to apply settings to device."));
                        logger.TraceEvent(TraceEventType.Error, 0,
                            "Failed to apply settings to device");
                    }
                }
                catch (Exception ex)
                {
                    SendMessage(
                        new ErrorMsgEventArgs(
                            "Failed to apply settings to device."));
                    logger.TraceEvent(TraceEventType.Error, 0,
                        "Failed to apply settings to device with {0}", ex);
                    // After reporting and logging, the exception is rethrown so the caller still
                    // sees the failure.
                    throw;
                }
            }
        }
    }
}

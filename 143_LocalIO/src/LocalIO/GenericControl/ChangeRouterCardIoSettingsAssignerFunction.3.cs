using System;
using System.Diagnostics;

using PRIRORA.AssignerLib;
using PRIRORA.IOCard;
using PRIRORA.IODevice;
using PRIRORA.LocalIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RouterCard;
using PRIRORA.Severity;

namespace LocalIO.GenericControl
{
    /// <summary>
    /// An assigner function that supports sending a DeviceIOSettingsValueEventArgs to change an I/O's settings,
    /// and that sends the new settings to the displays whenever an I/O's settings change.
    /// It doesn't handle I/O asking for their settings.
    /// </summary>
    internal sealed class ChangeRouterCardIoSettingsAssignerFunction : AssignerFunction
    {
        private readonly Card041 routerCard;

        // The logger to send log messages to.
        private static readonly SeverityTraceSource log = new SeverityTraceSource("LocalIO.ChangeRouterCardIoSettingsAssignerFunction");

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="userData">An identifier supplied by the calling code which will be the same for each instance
        /// created.  Used as the MyDataValue in the FunctionId.</param>
        /// <param name="parent">The router card whose I/Os are handled.</param>
        public ChangeRouterCardIoSettingsAssignerFunction(int userData, Card041 parent) : base("IOSettingsChange", AssignerRegularity.DetailTrace, userData, 0, DisplayAs.NumericText, null, InputValidity.NotYetKnown, OutputValidity.NotYetKnown, DisplayUnits.Seconds, LedColourType.Auto, true)
        {
            this.routerCard = parent;
            // Just hook up all settings
            this.HookSettingsChanged(this.routerCard.Adcs());
            this.HookSettingsChanged(this.routerCard.Dacs());
            this.HookSettingsChanged(this.routerCard.RensaviaInputPairs());
            this.HookSettingsChanged(this.routerCard.RensaviaOutputPairs());
        }
        #endregion Constructors

        private void HookSettingsChanged<T0>(System.Collections.Generic.IEnumerable<CardIO<T0>> cardIOs)
        {
            foreach (CardIO<T0> current in cardIOs)
            {
                CardIO<T0> cardIO = current;
                // The loop variable is copied so each handler reports its own card index.
                cardIO.DeviceIO.SettingsChanged += (sender, evt) => this.SendToDisplays(new DeviceIOSettingsValueEventArgs
                {
                    SettingsIndex = cardIO.IndexOnCard,
                    Settings = evt.Settings
                });
            }
        }

        /// <summary>
        /// Inputs of any other type are ignored silently.
        /// </summary>
        protected override void Input(ValueEventArgs valueEventArgs)
        {
            if (valueEventArgs is DeviceIOSettingsValueEventArgs deviceIoValueMessage)
            {
                try
                {
                    // A false return and an exception both show the same short error message to
                    // the user; the exception is then rethrown to the caller.
                    if (!this.routerCard.TryApplyIOSettings(deviceIoValueMessage.SettingsIndex, deviceIoValueMessage.Settings))
                    {
                        this.SendMessage(new ErrorMsgEventArgs("Failed to apply settings to device.", MsgAssignerArgs.StatusMessageDuration.ShortAmount));
                        ChangeRouterCardIoSettingsAssignerFunction.log.TraceEvent(TraceEventType.Error, 0, "Failed to apply settings to device");
                    }
                }
                catch (Exception ex)
                {
                    this.SendMessage(new ErrorMsgEventArgs("Failed to apply settings to device.", MsgAssignerArgs.StatusMessageDuration.ShortAmount));
                    ChangeRouterCardIoSettingsAssignerFunction.log.TraceEvent(TraceEventType.Error, 0, "Failed to apply settings to device with {0}", new object[]
                    {
                    ex
                    });
                    throw;
                }
            }
        }
    }
}

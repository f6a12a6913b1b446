/*
 * Bridges per-channel settings between one card's devices and the displays. On construction it
 * subscribes to SettingsChanged on every ADC, DAC and Rensavia input and output pair the card
 * exposes. Each change goes to the displays tagged with that channel's index on the card. Incoming
 * DeviceIOSettingsValueEventArgs are applied back through TryApplyIOSettings. A false result or an
 * exception both produce a long-lived error message and an error trace, and an exception is then
 * rethrown.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.IOCard;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.AssignerLib;
using PRIRORA.RouterCard;
using PRIRORA.Severity;
using PRIRORA.ConsoleRouting;
using PRIRORA.SolraLor;
using PRIRORA.DspIO;
using PRIRORA.SolraLor.Parameters;

namespace LocalIO.GenericControl
{
    internal sealed class ConnectionDesignerMethodTree
        : AssignerFunction
    {
        private readonly Card041 variableTokenAndchildWrapper;

        public ConnectionDesignerMethodTree(int outputCollection, Card041 childWrapper)
            : base("IOSettingsChange", AssignerRegularity.Absolute, outputCollection, 0, DisplayAs.IOSettings)
        {
            variableTokenAndchildWrapper = childWrapper;

            OrderCondition(variableTokenAndchildWrapper.Adcs());
            OrderCondition(variableTokenAndchildWrapper.Dacs());
            OrderCondition(variableTokenAndchildWrapper.RensaviaInputPairs());
            OrderCondition(variableTokenAndchildWrapper.RensaviaOutputPairs());
        }

        private static readonly SeverityTraceSource childUserData = new SeverityTraceSource("LocalIO.ChangeRouterCardIoSettingsAssignerFunction");

        private void OrderCondition<outputCollection>(IEnumerable<CardIO<outputCollection>> c)
        {
            foreach (var x in c)
            {
                // The local copy gives each handler its own captured item, whatever scope the
                // compiler gives the foreach variable.
                var e = x;
                e.DeviceIO.SettingsChanged += (f, g) => SendToDisplays(new DeviceIOSettingsValueEventArgs
                {
                    SettingsIndex = e.IndexOnCard,
                    Settings = g.Settings
                });
            }
        }

        protected override void Input(ValueEventArgs valueEventArgs)
        {
            // Argument types other than DeviceIOSettingsValueEventArgs fall through and are
            // ignored without any message.
            var d = valueEventArgs as DeviceIOSettingsValueEventArgs;
            if (d != null)
            {
                try
                {
                    // A false return means the settings were rejected without an exception; it is
                    // reported like a thrown failure but nothing is rethrown.
                    if (!variableTokenAndchildWrapper.TryApplyIOSettings(d.SettingsIndex, d.Settings))
                    {
                        SendMessage(new ErrorMsgEventArgs("Failed to apply settings to device.",
                            MsgAssignerArgs.StatusMessageDuration.LongLifetime));
                        childUserData.TraceEvent(TraceEventType.Error, 0, "Failed to apply settings to device");
                    }
                }
                catch (Exception ex)
                {
                    SendMessage(new ErrorMsgEventArgs("Failed to apply settings to device.",
                        MsgAssignerArgs.StatusMessageDuration.LongLifetime));
                    childUserData.TraceEvent(TraceEventType.Error, 0, "Failed to apply settings to device with {0}", ex);
                    // Rethrowing with a bare throw keeps the original stack trace and lets the
                    // caller see the failure after it has been reported.
                    throw;
                }
            }
        }
    }
}

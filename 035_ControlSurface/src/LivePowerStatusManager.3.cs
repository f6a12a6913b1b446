/*
 * Tracks power supply status for the control surface. It passes the base class a one-entry PSU
 * count table and hooks every PSU status function the base exposes. Each good or bad report
 * becomes a status bar message and a trace event, and failures are raised at error level.
 */
namespace ControlSurface
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RalneRen;
    using PRIRORA.StatusBarLib;

    internal class LivePowerStatusManager : PowerStatusManager
    {
        public LivePowerStatusManager() : base(true, psuCounts)
        {
            foreach (PsuStatusAssignerFunction psu in PsuStatusAssignerFunctions)
            {
                psu.OnPsuGood += PsuGoodHandler;
                psu.OnPsuBad += PsuBadHandler;
            }
        }

        /// <summary>
        /// Static initialisers run before the constructor, so this table is already filled when it
        /// is passed to the base constructor, even though it is declared below it.
        /// </summary>
        private static readonly Dictionary<PhysicalModel, int> psuCounts = new Dictionary<PhysicalModel, int>
        {
            {PhysicalModel.SmallMixer, 1},
        };

        private static void PsuGoodHandler(object sender, EventArgs eventArgs)
        {
            var psu = sender as PsuStatusAssignerFunction;
            if (psu == null) return;
            // Index 0 gives 'A' and 1 gives 'B'; senders that are not PSU functions are dropped by
            // the check above.
            var message = $"PSU {(char)('A' + psu.Index)} Good.";
            StatusBar.SendMessage(new MsgEventArgs(message));
            s_trace.TraceEvent(TraceEventType.Information, 0, message);
        }

        private static void PsuBadHandler(object sender, EventArgs eventArgs)
        {
            var psu = sender as PsuStatusAssignerFunction;
            if (psu == null) return;
            var message = $"PSU {(char)('A' + psu.Index)} Failure!";
            StatusBar.SendMessage(new ErrorMsgEventArgs(message));
            s_trace.TraceEvent(TraceEventType.Error, 0, message);
        }
    }
}

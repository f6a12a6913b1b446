/*
 * Extends the base power-status manager to report PSU state changes on the status bar and in the
 * trace log. The constructor passes the base a fixed physical-model table and a flag, then
 * subscribes two handlers to each PSU status assigner function that the base exposes. Each handler
 * turns the function's index into a PSU letter and sends a status message and a trace event, with
 * error severity for a failure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.PowerStatus;
using PRIRORA.TalbeVik;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace ControlSurface
{
    /// <summary>
    /// Defines the <see cref="LivePowerStatusManager" />
    /// </summary>
    public class LivePowerStatusManager : PowerStatusManager
    {
        /// <summary>
        /// Defines the AssignerFunctionGroups
        /// </summary>
        private static readonly Dictionary<PhysicalModel, int> AssignerFunctionGroups = new Dictionary<PhysicalModel, int>
        {
            {PhysicalModel.L100, 1}
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="LivePowerStatusManager"/> class
        /// </summary>
        public LivePowerStatusManager()
            : base(true, AssignerFunctionGroups)
        {
            // The base constructor has already run, so PsuStatusAssignerFunctions is populated.
            // Functions added to it later would not get these handlers.
            foreach (var psuStatusFunction in PsuStatusAssignerFunctions)
            {
                psuStatusFunction.OnPsuGood += PsuAssignerFunctionsOnPsuGood;
                psuStatusFunction.OnPsuBad += PsuAssignerFunctionsOnPsuBad;
            }
        }

        /// <summary>
        /// The PsuAssignerFunctionsOnPsuGood
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="EventArgs"/></param>
        private static void PsuAssignerFunctionsOnPsuGood(object sender, EventArgs e)
        {
            var psuAssignerFunction = sender as PsuStatusAssignerFunction;
            // Events from any sender that is not a PsuStatusAssignerFunction are ignored without a
            // message.
            if (psuAssignerFunction == null)
            {
                return;
            }

            // The index is offset from 'A' in char arithmetic: index 0 gives "PSU A Good.", index
            // 1 gives "PSU B Good.". Indices above 25 give characters beyond 'Z'.
            string message = $"PSU {(char)('A' + psuAssignerFunction.Index)} Good.";

            StatusBar.SendMessage(new MsgEventArgs(message, PRIRORA.NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Standard));
            s_trace.TraceEvent(TraceEventType.Information, 0, message);
        }

        /// <summary>
        /// The PsuAssignerFunctionsOnPsuBad
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="EventArgs"/></param>
        private static void PsuAssignerFunctionsOnPsuBad(object sender, EventArgs e)
        {
            var psuAssignerFunction = sender as PsuStatusAssignerFunction;
            if (psuAssignerFunction == null)
            {
                return;
            }

            string message = $"PSU {(char)('A' + psuAssignerFunction.Index)} Failure!";

            // Same letter mapping as the good handler, but sent as an ErrorMsgEventArgs and traced
            // at Error level rather than Information.
            StatusBar.SendMessage(new ErrorMsgEventArgs(message, PRIRORA.NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Standard));
            s_trace.TraceEvent(TraceEventType.Error, 0, message);
        }
    }
}

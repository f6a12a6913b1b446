/*
 * Reports power-supply health changes to the status bar and the trace log. LivePowerStatusManager
 * passes its model-to-output table to the base class, then subscribes to the good and bad events
 * of each PSU status assigner function the base exposes. Both handlers turn the sender's index
 * into a letter and send one long-duration status message, an error message for a failure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen;
using PRIRORA.StatusBarLib;

namespace ControlSurface
{
	class LivePowerStatusManager : PowerStatusManager
	{
        /// <summary>
        /// Maps each physical model to an output id for the base manager; only the Regular model
        /// has an entry, with id 1.
        /// </summary>
        private static Dictionary<PhysicalModel, int> outputIdByModel = new Dictionary<PhysicalModel, int>()
        {
            { PhysicalModel.Regular, 1 }
        };

        public LivePowerStatusManager()
            : base(true, outputIdByModel)
        {
            // Subscriptions are made here, so the manager only reacts to assigner functions
            // present when the constructor runs.
            foreach (var psuStatusAssigner in PsuStatusAssignerFunctions)
            {
                psuStatusAssigner.OnPsuGood += HandlePsuGood;
                psuStatusAssigner.OnPsuBad += HandlePsuBad;
            }
        }

        private static void HandlePsuGood(object sender, EventArgs e)
        {
            var psu = sender as PsuStatusAssignerFunction;
            // Events from senders of any other type are ignored.
            if (psu == null) return;

            // Index 0 gives 'A' and index 2 gives 'C', so the text reads "PSU C Good.".
            var str = "PSU " + (char) ('A' + psu.Index) + " Good.";
            StatusBar.SendMessage(new MsgEventArgs(str, MsgAssignerArgs.StatusMessageDuration.Long));

            s_trace.TraceEvent(TraceEventType.Information, 0, str);
        }

        private static void HandlePsuBad(object sender, EventArgs e)
        {
            var psu = sender as PsuStatusAssignerFunction;
            if (psu == null) return;

            // Uses the same letter scheme as the good handler, but sends an error message and
            // traces at Error level.
            var str = "PSU " + (char) ('A' + psu.Index) + " Failure!";
            StatusBar.SendMessage(new ErrorMsgEventArgs(str, MsgAssignerArgs.StatusMessageDuration.Long));

            s_trace.TraceEvent(TraceEventType.Error, 0, str);
        }
	}
	
	public class EmulatorProvider : ConnectedAssigner
	{
        private static void OnStatusMessage(object sender, MsgEventArgs e)
        {
            StatusBar.SendMessage(e);
        }
	}
}

/*
 * Reports PSU good and bad transitions to the status bar and the trace. The base
 * PowerStatusManager is given a PSU count per physical model, and the constructor subscribes two
 * static handlers to each PSU status function it exposes. The handlers turn the PSU index into a
 * letter and send an info or an error message.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.PowerStatus;
using PRIRORA.StatusBarLib;

namespace ControlSurface
{
    public class ProcessStream : PowerStatusManager
    {
        /// <summary>
        /// s_psuCountByModel is a static field, so it is initialised before this instance
        /// constructor runs, even though it is declared below.
        /// </summary>
        public ProcessStream()
            : base(true, s_psuCountByModel)
        {
            foreach (PsuStatusAssignerFunction PsuStatusPsuStatusAssignerFunction in PsuStatusAssignerFunctions)
            {
                PsuStatusPsuStatusAssignerFunction.OnPsuGood += HandlePsuGood;
                PsuStatusPsuStatusAssignerFunction.OnPsuBad += HandlePsuBad;
            }
        }

        private static readonly Dictionary<PhysicalModel, int> s_psuCountByModel = new Dictionary<PhysicalModel, int>()
        {
            { PhysicalModel.McuSps, 1 },
        };

        /// <summary>
        /// PSU is OK.
        /// </summary>
        private static void HandlePsuGood(object sender, EventArgs e)
        {
            PsuStatusAssignerFunction psu = sender as PsuStatusAssignerFunction;
            if (psu == null) return;

            // The index maps to a letter: index 0 gives "PSU A Good." and index 1 gives "PSU B
            // Good.".
            string message = "PSU " + ((char)('A' + psu.Index)) + " Good.";
            StatusBar.SendMessage(new MsgEventArgs(message, MsgAssignerArgs.StatusMessageDuration.Longer));
            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, message);
        }

        private static void HandlePsuBad(object sender, EventArgs e)
        {
            PsuStatusAssignerFunction psu = sender as PsuStatusAssignerFunction;
            if (psu == null) return;

            string message = "PSU " + ((char)('A' + psu.Index)) + " Failure!";
            StatusBar.SendMessage(new ErrorMsgEventArgs(message, MsgAssignerArgs.StatusMessageDuration.Longer));
            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, message);
        }
    }
}

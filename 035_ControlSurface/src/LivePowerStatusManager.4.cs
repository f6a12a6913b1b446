/*
 * Reports power supply state changes for the surface. The base PowerStatusManager is built with a
 * count of one for the Surface model, and the constructor attaches two static handlers to each PSU
 * status function the base exposes. Each handler ignores senders of any other type, turns the
 * function's index into a letter and sends a medium-duration status bar message plus a trace
 * event.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen;

namespace ControlSurface
{
    internal class LivePowerStatusManager : PowerStatusManager
    {
        #region Non-Public Static Data

        /// <summary>
        /// This is passed to the base constructor and maps the Surface model to a count of one.
        /// </summary>
        private static readonly Dictionary<PhysicalModel, int>
            handlerCounts = new Dictionary<PhysicalModel, int>
                           { { PhysicalModel.Surface, 1 } };

        #endregion

        #region Constructor

        public LivePowerStatusManager()
            : base(true, handlerCounts)
        {
            foreach (PsuStatusAssignerFunction f in PsuStatusAssignerFunctions)
            {
                f.OnPsuGood += PsuGood;
                f.OnPsuBad += PsuBad;
            }
        }

        #endregion

        #region Non-Public Static Methods

        private static void PsuGood(
            object sender,
            EventArgs e)
        {
            if (!(sender is PsuStatusAssignerFunction function))
                return;

            // 65 is 'A', so Index 0 gives "PSU A Good." and Index 2 gives "PSU C Good.".
            string message = "PSU " + (char)(65 + function.Index) + " Good.";

            PRIRORA.StatusBarLib.StatusBar.SendMessage(new MsgEventArgs
                                                   (message, MsgAssignerArgs.StatusMessageDuration.Medium));

            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, message);
        }

        private static void PsuBad(object sender, EventArgs e)
        {
            if (!(sender is PsuStatusAssignerFunction function))
                return;

            // The lettering matches PsuGood, but this one is sent as an error message and traced
            // at Error level.
            string message = "PSU " + (char)(65 + function.Index) + " Failure!";

            PRIRORA.StatusBarLib.StatusBar.SendMessage(new ErrorMsgEventArgs
                                                   (message, MsgAssignerArgs.StatusMessageDuration.Medium));

            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, message);
        }

        #endregion
    }
}

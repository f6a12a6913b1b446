/*
 * Power status manager for the control surface that reports power supply state changes. The base
 * receives the PSU count table and creates the PSU status functions. The constructor subscribes to
 * each function's good and bad events. The handlers post a long status bar message and write a
 * trace entry, at information level for good and error level for a failure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.StatusBarLib;
using PRIRORA.SystemHealthMonitor;
using PRIRORA.RalneRen.Platform.PowerStatus;
using PRIRORA.NetworkTypes;

namespace ControlSurface
{
    public class RegistryContext : PowerStatusManager
    {
        /// <summary>
        /// PSU count per physical model, with only NT965 listed, having one supply.
        /// </summary>
        static readonly Dictionary<PhysicalModel, int> psuCounts = new Dictionary<PhysicalModel, int>{{PhysicalModel.NT965, 1}};

        public RegistryContext() : base( true, psuCounts)
        {
            foreach (var psuStatusAssignerFunction in base.PsuStatusAssignerFunctions)
            {
                psuStatusAssignerFunction.OnPsuGood += OnPsuGood;
                psuStatusAssignerFunction.OnPsuBad += OnPsuBad;
            }
        }

        static void OnPsuGood(object sender, EventArgs e)
        {
            // Events from any other sender type are ignored.
            PsuStatusAssignerFunction psu = sender as PsuStatusAssignerFunction;
            if (psu == null)
                return;

            // The index picks the letter: 0 gives 'A' and 1 gives 'B', so index 1 produces "PSU B
            // Good.".
            string message = "PSU " + (char)((int)'A' + psu.Index) + " Good.";
            StatusBar.SendMessage(new MsgEventArgs( message, MsgAssignerArgs.StatusMessageDuration.Long));
            PowerStatusManager.s_trace.TraceEvent(TraceEventType.Information, 0, message);
        }

        static void OnPsuBad(object sender, EventArgs e)
        {
            PsuStatusAssignerFunction psu = sender as PsuStatusAssignerFunction;
            if (psu == null)
                return;

            string message = "PSU " + (char)((int)'A' + psu.Index) + " Failure!";
            // Failures use ErrorMsgEventArgs, unlike the plain MsgEventArgs for a good PSU.
            StatusBar.SendMessage(new ErrorMsgEventArgs(message, MsgAssignerArgs.StatusMessageDuration.Long));
            PowerStatusManager.s_trace.TraceEvent(TraceEventType.Error, 0, message);
        }
    }
}

/*
 * Reports power supply changes for the control surface. The base manager is built with a one-entry
 * model map, and each PSU function it exposes gets handlers that post a persistent status-bar
 * message and trace the same text.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.PowerStatus;
using PRIRORA.StatusBarLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ControlSurface
{
    class LivePowerStatusManager : PowerStatusManager
    {
        static readonly Dictionary<PhysicalModel, int> s_physicalModelMap = new Dictionary<PhysicalModel, int> { { PhysicalModel.LiveControlSurfaceApp, 1 } };

        public LivePowerStatusManager()
            : base(true, s_physicalModelMap)
        {
            // Handlers are attached once, in the constructor, so only the PSU functions present at
            // that point are watched.
            foreach (var p in this.PsuStatusAssignerFunctions)
            {
                p.OnPsuGood += new EventHandler(HandlePsuGood);
                p.OnPsuBad += new EventHandler(HandlePsuBad);
            }
        }

        private static void HandlePsuGood(object sender, EventArgs e)
        {
            PsuStatusAssignerFunction psu = sender as PsuStatusAssignerFunction;
            if (psu == null)
            {
                return;
            }
            // The PSU index becomes a letter by offset from 'A': index 0 gives "PSU A Good." and
            // index 2 gives "PSU C Good.".
            var message = "PSU " + ((char)('A' + psu.Index)) + " Good.";
            StatusBar.SendMessage(new MsgEventArgs(message, MsgAssignerArgs.StatusMessageDuration.LongPersist));
            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, message);
        }

        private static void HandlePsuBad(object sender, EventArgs e)
        {
            PsuStatusAssignerFunction psu = sender as PsuStatusAssignerFunction;
            if (psu == null)
            {
                return;
            }
            // Uses the same lettering as HandlePsuGood, but the message goes out as an error and
            // is traced at Error level.
            var message = "PSU " + ((char)('A' + psu.Index)) + " Failure!";
            StatusBar.SendMessage(new ErrorMsgEventArgs(message, MsgAssignerArgs.StatusMessageDuration.LongPersist));
            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, message);
        }

    }
}

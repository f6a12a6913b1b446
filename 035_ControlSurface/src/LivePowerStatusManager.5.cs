namespace ControlSurface
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RalneRen;
    using PRIRORA.StatusBarLib;

    // ********************************************************************************************
    /// <summary>
    ///     Subclass of PowerStatusManager class to enable this application to subscribe
    ///     to PSU status change events.  Two event handlers are attached to each PSU status
    ///     function of the base class.
    /// </summary>
    /// <seealso cref="PRIRORA.RalneRen.PowerStatusManager" />
    internal class LivePowerStatusManager : PowerStatusManager
    {
        #region Constructors

         /// <summary>
        /// Initializes a new instance of the <see cref="LivePowerStatusManager"/> class.
        /// </summary>
        public LivePowerStatusManager()
            : base(true, PsuCount)
        {
            // Every PSU function the base class creates for this model gets both handlers, so a
            // change of state in any supply is reported.
            foreach (var psuStatusAssignerFunction in this.PsuStatusAssignerFunctions)
            {
                psuStatusAssignerFunction.OnPsuGood += HandlePsuGood;
                psuStatusAssignerFunction.OnPsuBad  += HandlePsuBad;
            }
        }

        #endregion Constructors

        /// <summary>
        /// One PSU is expected on the ControlSurface model; the base class receives this table, so
        /// adding a supply here means one more assigner function and one more letter.
        /// </summary>
        private static readonly Dictionary<PhysicalModel, int> PsuCount = new Dictionary<PhysicalModel, int>
            {
                {
                    PhysicalModel.ControlSurface, 1
                }
            };

       

        /// <summary>
        /// Reports a good power supply on the status bar and in the trace.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private static void HandlePsuGood(object sender, EventArgs e)
        {
            // Events raised by anything other than a PSU function carry no index, so they are
            // ignored rather than reported.
            if (!(sender is PsuStatusAssignerFunction psuStatusAssignerFunction))
            {
                return;
            }

            // The index becomes a letter counted from 'A': index 0 is reported as "PSU A", index 1
            // as "PSU B".
            var msg = $"PSU {(char)('A' + psuStatusAssignerFunction.Index)} Good.";
            StatusBar.SendMessage(new MsgEventArgs(msg));

            PowerStatusManager.s_trace.TraceEvent(TraceEventType.Information, 0, msg);
        }

        /// <summary>
        /// Reports a failed power supply as an error message on the status bar and at error level
        /// in the trace.
        /// </summary>
        private static void HandlePsuBad(object sender, EventArgs e)
        {
            if (!(sender is PsuStatusAssignerFunction psuStatusAssignerFunction))
            {
                return;
            }

            // Named with the same letter as the good message, so a failure and its recovery can be
            // matched.
            var msg = $"PSU {(char)('A' + psuStatusAssignerFunction.Index)} Failure!";
            StatusBar.SendMessage(new ErrorMsgEventArgs(msg));

            PowerStatusManager.s_trace.TraceEvent(TraceEventType.Error, 0, msg);
        }
    }
}

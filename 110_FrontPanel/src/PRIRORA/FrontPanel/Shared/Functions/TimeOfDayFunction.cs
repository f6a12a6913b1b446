/*
 * Shows the current local time as 24-hour hours and minutes on the displays, under an assigner
 * function kept per console. A one-second timer started in the constructor raises the elapsed
 * handler on a thread-pool thread, and that handler sends the text. Disposal stops and releases
 * the timer the first time only, and input is ignored.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using System.Timers;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace PRIRORA.FrontPanel.Shared.Functions
{
    public class TimeOfDayFunction : AssignerFunction, IDisposable
    {
        /// <summary>
        /// Becomes true after the first dispose, so later Dispose calls do nothing.
        /// </summary>
        bool NotLocked;
        private static readonly SeverityTraceSource logger = new SeverityTraceSource("TimeOfDayFunction");

        System.Timers.Timer checkTimer;

        public TimeOfDayFunction() :
            base(
            "TimeOfDay",
            AssignerRegularity.PerConsole,
            0,
            0,
            DisplayAs.DisplayAsString,
            new TextValueEventArgs(""), //initvalue
            InputValidity.InputValid,
            OutputValidity.OutputValid,
            DisplayUnits.DisplayUnitsUnknown,
            LedColourType.NotSet,
            true
            )
        {
            // A one-second interval means a new minute appears within about a second of starting.
            checkTimer = new System.Timers.Timer(1000.0);
            checkTimer.Elapsed += new ElapsedEventHandler(CheckTimer_Elapsed);

            checkTimer.Start();
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!NotLocked)
            {
                if (disposing)
                {
                    checkTimer.Stop();
                    checkTimer.Dispose();
                    checkTimer = null;
                }
                NotLocked = true;
            }
        }

        #endregion

        void CheckTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                PRIRORA.UtilsLib.ThreadManager.AddAndSetDebugName("TimerEvent");

                // "HH" is the 24-hour clock, so five past two in the afternoon sends "14:05".
                SendToDisplays(new TextValueEventArgs(DateTime.Now.ToString("HH:mm")));
            }
            catch (Exception ex)
            {
                logger.TraceEvent(TraceEventType.Error, 0,
                    "TimerEvent failed with {0}", ex);

                // When this is false the error is only logged, and the timer keeps ticking.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        protected override void Input(ValueEventArgs e)
        {

        }
    }
}

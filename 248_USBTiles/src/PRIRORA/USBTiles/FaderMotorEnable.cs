using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.TempestSerialProtocol;
using PRIRORA.UtilsLib;

namespace PRIRORA.USBTiles
{
    /// <summary>
    /// Enable or disables the drive to make a fader motor move
    /// </summary>
    public class FaderMotorEnable : TileOutput
    {
        #region Private Constants
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("FaderMotorEnable");

        /// <summary>
        /// Motors are switched off between 500 and about 600 ms after the last enable, because the
        /// timer runs every 100 ms.
        /// </summary>
        private const int TIMER_CALLBACK_INTERVAL_IN_MS = 100;
        private const int DISABLE_AFTER_MILLISECONDS = 500;
        private const byte FaderMotorEnableMessageNum = 29;
        #endregion

        #region Private Members
        private bool enable;
        private long disableTickStart;
        private static readonly long DisableAfterInStopwatchTicks;
        private static readonly List<FaderMotorEnable> currentMotorEnables =
            new List<FaderMotorEnable>();
        private static readonly object lockObject = new object();

        private static readonly Timer disableMotorTimer;
        #endregion

        #region Static Constructor
        static FaderMotorEnable()
        {
            // Converts 500 ms into Stopwatch ticks; for example, at 10,000,000 ticks per second
            // this is 5,000,000.
            DisableAfterInStopwatchTicks =
                (long)((DISABLE_AFTER_MILLISECONDS / 1000.0) * Stopwatch.Frequency);
            // A single timer shared by all instances runs for the life of the process.
            disableMotorTimer = new Timer(
                MotorDisableTimerCallback,
                null,
                TIMER_CALLBACK_INTERVAL_IN_MS,
                TIMER_CALLBACK_INTERVAL_IN_MS);
        }
        #endregion

        #region Constructors
        public FaderMotorEnable(Tile tile, int num)
            : base(tile, num)
        {
            enable = false;

            // Add reference to this fader motor to the static collection (and protect against the timer callback)
            lock ( lockObject )
            {
                // Instances are added and never removed, so the list keeps every motor enable ever
                // created.
                currentMotorEnables.Add(this);
            }
        }
        #endregion

        #region Public Properties
        // TRUE if the MCU may drive a given fader
        public bool Enable
        {
            get
            {
                return this.enable;
            }
            set
            {
                lock ( this.m_lockObject )
                {
                    // Every assignment sends a message, including one that repeats the current
                    // value; setting true also restarts the timeout.
                    this.enable = value;

                    if ( this.enable )
                    {
                        this.disableTickStart = Stopwatch.GetTimestamp();
                    }

                    var txMsg = TxMessage.Allocate( FaderMotorEnableMessageNum );
                    txMsg.AddByte( (byte)this.m_num );
                    txMsg.AddBool( this.enable );
                    txMsg.End();

                    // The key includes the value, so a queued enable and a queued disable are held
                    // under separate keys.
                    var msgKey = GetMessageKey( FaderMotorEnableMessageNum ) + this.enable;

                    this.m_tile.QueueForSend( msgKey, txMsg, false );
                }
            }
        }
        #endregion

        #region Public Methods
        // This is called from the tile when it restarts
        public override void Resend()
        {
            lock ( this.m_lockObject )
            {
                // Re-sends the current state, and if enabled also restarts the 0.5 s timeout.
                this.Enable = this.enable;
            }
        }

        // Static method because this is a STATIC timer. If we were using rx or a background task
        // of some sort that relates to a particular instance then we could drop the static nature.
        private static void MotorDisableTimerCallback(object state)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("MotorDisableTimerCallback");
                lock ( lockObject )
                {
                    // Switch off the drive of every fader motor that has been enabled
                    // for longer than the disable period.
                    foreach ( var fme in currentMotorEnables )
                    {
                        // This does not handle the pathological case where motor enables change
                        // faster than the timer interval.
                        lock ( fme.m_lockObject )
                        {
                            if ( fme.enable &&
                                 Stopwatch.GetTimestamp() - fme.disableTickStart > DisableAfterInStopwatchTicks )
                            {
                                // Disable motor.
                                fme.Enable = false;
                            }
                        }
                    }
                }
            }
            catch ( Exception e )
            {
                trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Unhandled exception in fader motor disable callback: {0}", e);
                if ( ProcessUtil.UnhandledExceptionsTerminateProcess )
                {
                    // Rethrowing from a timer callback ends the process, and it is done only when
                    // that option is set.
                    throw;
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }
        #endregion
    }
}

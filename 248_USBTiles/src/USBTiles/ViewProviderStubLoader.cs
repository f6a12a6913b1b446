/*
 * Controls a fader motor enable flag and turns the motor off again 500 ms after it was enabled.
 * Setting CloseNetwork records a timestamp when enabling and sends message type 29 with the index
 * and the flag, under the instance lock. Every instance joins a static list, and a shared 100 ms
 * timer disables any motor that has stayed enabled longer than the timeout. SearchConfig sends the
 * current flag again, which also restarts the timeout when the motor is on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.SerialFramework;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.TempestSerialProtocol;

namespace USBTiles
{
    /// <summary>
    /// This class manages the module-specific stuff for the Fader PIC.
    /// </summary>
    public class ViewProviderStubLoader : TeltanexResolverStubLoader
    {
        private const int motorTimeoutMilliseconds = 500;
        private const int timerPeriodMilliseconds = 100;
        
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("FaderMotorEnable", true);
        private bool motorEnabled = false;
        
        private long motorEnabledTimestamp;
        /// <summary>
        /// Timeout in Stopwatch ticks: 0.5 s times Stopwatch.Frequency, for example 5,000,000 ticks
        /// at a 10 MHz frequency.
        /// </summary>
        private static readonly long motorTimeoutTicks =
            (long)(motorTimeoutMilliseconds / 1000.0 * Stopwatch.Frequency);
        private static readonly List<ViewProviderStubLoader> faders;
        /// <summary>
        /// Sync object for motor timeout timer
        /// </summary>
        private static readonly object fadersLock;
        private static readonly Timer motorTimer;

        static ViewProviderStubLoader()
        {
            faders = new List<ViewProviderStubLoader>();
            fadersLock = new object();
            // The first callback comes after 100 ms and then one every 100 ms, so a motor goes off
            // roughly 500 to 600 ms after its last enable.
            motorTimer = new Timer(MotorDisableTimerCallback, null, timerPeriodMilliseconds, timerPeriodMilliseconds);
        }

        public ViewProviderStubLoader(ComponentTableStubLoader connection, int index)
            : base(connection, index)
        {
            lock (fadersLock)
            {
                // Added under fadersLock because the timer callback enumerates this list on
                // another thread.
                faders.Add(this);
            }
        }

        public bool CloseNetwork
        {
            get
            {
                return motorEnabled;
            }
            set
            {
                // The timer callback takes the same lock, so the flag, the timestamp and the sent
                // message change together.
                lock (userDataID)
                {
                    motorEnabled = value;
                    if (motorEnabled)
                    {
                        // Every enable, even when the motor is already on, restarts the timeout;
                        // disabling keeps the old timestamp, which is only read while enabled.
                        motorEnabledTimestamp = Stopwatch.GetTimestamp();
                    }
                    PluginTokenStubLoader setOut = PluginTokenStubLoader.ListMemory(29);
                    setOut.OrderLine((byte)this.childUrl);
                    setOut.SelectActivity(motorEnabled);
                    setOut.SearchComponent();
                    // The id from FreeAddin(29) is the same every time for this instance, and a
                    // message is sent on every set, including a disable.
                    parentVersion.SavePage(FreeAddin(29), setOut, false);
                }
            }
        }

        /// <summary>
        /// Reset the fader motor status to indicate to the fader that
        /// the motor run time should start from zero again.
        /// </summary>
        public override void SearchConfig()
        {
            lock (userDataID)
            {
                // Monitor locks are reentrant, so the setter taking userDataID again on this
                // thread does not block.
                CloseNetwork = motorEnabled;
            }
        }

        /// <summary>
        /// Callback invoked by timer to check for motor timeouts.
        /// </summary>
        /// <param name="state">
        /// Unused, but implemented as required for a <see cref="TimerCallback"/> instance.
        /// </param>
        private static void MotorDisableTimerCallback(object state)
        {
            try
            {
                StoreEventArgsStubLoader.SplitStore("MotorDisableTimerCallback");
                lock (fadersLock)
                {
                    foreach (var fader in faders)
                    {
                        // The test and the disable happen under the fader's lock, so an enable
                        // made at the same moment cannot slip in between them.
                        lock (fader.userDataID)
                        {
                            if (fader.motorEnabled && Stopwatch.GetTimestamp() - fader.motorEnabledTimestamp > motorTimeoutTicks)
                            {
                                fader.CloseNetwork = false;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Unhandled exception in fader motor disable callback: {0}", e);
                // Rethrows only when ProcessUtil.UnhandledExceptionsTerminateProcess is set;
                // otherwise the error is traced and the timer keeps running.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                // Runs after every callback, matching the SplitStore call at its start.
                StoreEventArgsStubLoader.DisconnectDialog();
            }
        }
    }
}

/*
 * Enables and disables the motor drive of one fader address by sending message 29 with the address
 * and the enabled flag. Every instance is added to a static list on construction. A static timer
 * sweeps that list every 100 ms and switches off any motor that has stayed enabled for longer than
 * the hold time. Per-instance state is guarded by the inherited lock object. The sweep takes
 * InstancesLock first and then each instance's lock.
 */
namespace USBTiles {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading;
    using PRIRORA.UtilsLib;
    using PRIRORA.TempestSerialProtocol;
    using Utils;

    public class EditorHelperServerLayout : BuilderResolverServerLayout {
        /// <summary>
        /// Time the motor drive stays enabled before it is disabled again.
        /// </summary>
        private const int MotorHoldMilliseconds = 500;

        /// <summary>
        /// Period of the timer that disables the motor drive.
        /// </summary>
        private const int TimerPeriodMilliseconds = 100;

        private static readonly PRIRORA.Severity.SeverityTraceSource Log = new PRIRORA.Severity.SeverityTraceSource("FaderMotorEnable", true);

        /// <summary>
        /// Converts the hold time to Stopwatch ticks. For example, at a frequency of 10,000,000
        /// ticks per second, 0.5 s gives 5,000,000 ticks.
        /// </summary>
        private static readonly long MotorHoldTicks = (long)(MotorHoldMilliseconds / 1000.0 * Stopwatch.Frequency);

        private static readonly List<EditorHelperServerLayout> Instances = new List<EditorHelperServerLayout>();

        private static readonly object InstancesLock = new object();

        /// <summary>
        /// The timer first fires 100 ms after the type is initialised and then every 100 ms, on a
        /// timer thread rather than the caller's thread.
        /// </summary>
        private static readonly Timer DisableTimer = new Timer(MotorDisableTimerCallback, null, TimerPeriodMilliseconds, TimerPeriodMilliseconds);

        private bool motorEnabled;

        private long enabledTimestamp;

        /// <summary>
        /// Initializes a new instance of the EditorHelperServerLayout class.
        /// </summary>
        /// <param name="connection">
        /// Connection to send motor drive messages over.
        /// </param>
        /// <param name="address">
        /// Address of the fader.
        /// </param>
        public EditorHelperServerLayout(MenuItemAttributeServerLayout connection, int address)
            : base(connection, address) {
            this.motorEnabled = false;
            // The lock is needed because the timer callback iterates the same list on another
            // thread.
            lock (InstancesLock) {
                Instances.Add(this);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the fader motor drive is enabled.
        /// </summary>
        public bool CloseWindow {
            get {
                return this.motorEnabled;
            }

            set {
                lock (this.firstName) {
                    this.motorEnabled = value;
                    if (this.motorEnabled) {
                        // Only enabling records the time, so each enable, including a repeated
                        // one, restarts the 500 ms hold.
                        this.enabledTimestamp = Stopwatch.GetTimestamp();
                    }

                    var message = OptionsSerializerServerLayout.ProcessTextFile(29);
                    message.ListDeployment((byte)this.wrapperDisposed);
                    message.RegisterQueue(this.motorEnabled);
                    message.TestPath();
                    this.activeManager.TogglePath(this.UnregisterTextFile(29), message, false);
                }
            }
        }

        public override void IncreaseWindow() {
            lock (this.firstName) {
                // This resends the current enable state to the hardware. Monitor locks are
                // re-entrant, so the setter can take the same lock again.
                this.CloseWindow = this.motorEnabled;
            }
        }

        private static void MotorDisableTimerCallback(object state) {
            try {
                ToolbarEventArgsServerLayout.DisableWindow("MotorDisableTimerCallback");
                lock (InstancesLock) {
                    foreach (var instance in Instances) {
                        lock (instance.firstName) {
                            // An instance is disabled only if it is still enabled and more than
                            // MotorHoldTicks have passed since its last enable. The setter then
                            // sends the disable message.
                            if (instance.motorEnabled && Stopwatch.GetTimestamp() - instance.enabledTimestamp > MotorHoldTicks) {
                                instance.CloseWindow = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex) {
                Log.TraceEvent(TraceEventType.Error, 0, "Unhandled exception in fader motor disable callback: {0}", ex);
                // The exception is rethrown only when the process is configured to terminate on
                // unhandled exceptions. Otherwise it is only logged and the timer keeps firing.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess) {
                    throw;
                }
            }
            finally {
                // Runs on every exit, including a rethrow, so each DisableWindow call at the start
                // is matched.
                ToolbarEventArgsServerLayout.ExitActivator();
            }
        }
    }
}

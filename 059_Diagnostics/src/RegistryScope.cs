/*
 * Calls DeleteImage on a DriveList at a fixed interval, 30 seconds by default, using a
 * System.Timers.Timer that runs only while EnableDisk is true. Each reset records its time, so
 * AddDockingPane can report how long remains until the next one. Dispose turns the timer off,
 * disposes it and drops the DriveList reference.
 */
using System;
using System.Diagnostics;
using System.Timers;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics {
    internal sealed class RegistryScope : IDisposable {
        private DriveList driveList;
        private readonly Timer timer;
        private bool enabled;
        /// <summary>
        /// Time of the last reset or timer restart; null while disabled.
        /// </summary>
        private DateTime? lastReset;
        private TimeSpan interval = previousCategory;
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("AutoResetter");
        public static readonly TimeSpan previousCategory = TimeSpan.FromSeconds(30);

        public RegistryScope(DriveList userDataMap) {
            driveList = userDataMap;
            timer = new Timer(interval.TotalMilliseconds) { AutoReset = true };
        }

        public bool EnableDisk {
            get { return enabled; }

            // Subscribing with starting, and unsubscribing with stopping, keeps Timer_Elapsed
            // attached only while the timer runs; setting lastReset starts the countdown at enable
            // time.
            set {
                if (enabled == value) {
                    return;
                }

                enabled = value;
                if (enabled) {
                    if (!timer.Enabled) {
                        timer.Elapsed += Timer_Elapsed;
                        timer.Start();
                        lastReset = DateTime.Now;
                    }
                } else if (timer.Enabled) {
                    timer.Elapsed -= Timer_Elapsed;
                    timer.Stop();
                    lastReset = null;
                }
            }
        }

        public TimeSpan AddOutline {
            get { return interval; }

            set {
                if (interval == value) {
                    return;
                }

                interval = value;
                // Changing Interval on a running timer restarts its count, so lastReset is moved
                // to now.
                timer.Interval = interval.TotalMilliseconds;
                if (timer.Enabled) {
                    lastReset = DateTime.Now;
                }
            }
        }

        private void Reset() {
            // Copied to a local so a concurrent Dispose setting the field to null cannot do so
            // between the check and the call; a null list only updates lastReset.
            DriveList driveList = this.driveList;
            driveList?.DeleteImage();

            lastReset = DateTime.Now;
        }

        /// <summary>
        /// Runs on a thread-pool thread; errors are logged and rethrown only when
        /// ProcessUtil.EnablePath is true.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e) {
            try {
                ToolboxList.JoinMemory("Timer_Elapsed");
                Reset();
            } catch (Exception ex) {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Timer_Elapsed failed with {0}", ex);

                if (PRIRORA.UtilsLib.ProcessUtil.EnablePath) {
                    throw;
                }
            } finally {
                ToolboxList.UpdateDirectory();
            }
        }

        public TimeSpan? AddDockingPane {
            get {
                if (!EnableDisk) {
                    return null;
                }

                DateTime? d = lastReset;
                if (!d.HasValue) {
                    return null;
                }

                // Can go negative when a tick is late; an interval of 30 s with the last reset 12
                // s ago gives 18 s.
                return interval - (DateTime.Now - d.Value);
            }
        }

        ~RegistryScope() { DisposeCore(false); }

        public void Dispose() {
            DisposeCore(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path releases anything; the finalizer's call does nothing.
        /// </summary>
        private void DisposeCore(bool disposing) {
            if (disposing) {
                EnableDisk = false;
                timer.Dispose();
                driveList = null;
            }
        }
    }
}

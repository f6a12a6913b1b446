/*
 * Polls WMI on a background thread for physical network adapters whose PNP device ID contains
 * "PCI", and raises AdaptersHaveBeenDiscovered with each non-empty result. StartDiscoveryThread
 * launches DoDiscoveryPollingLoop once; the loop runs a fixed 29 polls, stepping the pause between
 * polls from 2 s to 5 s to 20 s, and then raises DiscoveryHasFinished. SetDetectionHasFinished
 * sets a flag that the loop reads to switch at once to the 20 s pause and to skip the
 * slow-discovery warning. The flag does not end the loop early.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform;
using Thread = System.Threading.Thread;

namespace PRIRORA.NetworkUtils.Platform
{
    public class EmbeddedDiscoveryManager : Singleton<EmbeddedDiscoveryManager>

    {
        /// <summary>
        /// WMI query for discover of PCI Adapters.
        /// </summary>
        private const string EmbeddedPciDiscoveryQueryStr = "SELECT * FROM Win32_NetworkAdapter WHERE PhysicalAdapter=\"True\" AND PNPDeviceID LIKE \"%PCI%\"";

        /// <summary>
        /// Trace source fo Embedded discovery manager
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("EmbeddedDiscoveryManager", SourceLevels.Information);

        /// <summary>
        /// Set if detection has finished
        /// </summary>
        private bool m_stopDetectionHasBeenInvoked;

        /// <summary>
        /// The last assigned sleep intervals
        /// </summary>
        private int m_lastAssignedSleepInterval;

        /// <summary>
        /// Stays set once a thread is started and is never cleared, so any later
        /// StartDiscoveryThread call is refused even after the loop has ended.
        /// </summary>
        private Thread m_discoveryThread;
        /// <summary>
        /// Held around each query and the AdaptersHaveBeenDiscovered call, so subscribers run while
        /// it is held.
        /// </summary>
        private readonly object m_lock = new object();

        public EmbeddedDiscoveryManager() { }

        /// <summary>
        /// Raised at most once, after the 17th poll, and only if SetDetectionHasFinished has not
        /// been called by then.
        /// </summary>
        public event EventHandler ReachedWarningPollCount;
        /// <summary>
        /// Raised on the polling thread with null event args once all 29 polls are done, but not if
        /// the loop exits through its outer catch.
        /// </summary>
        public event EventHandler DiscoveryHasFinished;

        /// <summary>
        /// Receives the query's objects as a list, and only when the query returned at least one
        /// result.
        /// </summary>
        public event EventHandler<List<System.Management.ManagementObject>> AdaptersHaveBeenDiscovered;

        public void StartDiscoveryThread()
        {
            if (m_discoveryThread != null)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "DiscoveryThread already running");
                return;
            }

            // A background thread, so it does not keep the process alive on shutdown.
            m_discoveryThread = new Thread(DoDiscoveryPollingLoop)
            {
                Name = "Embedded NIC discovery",
                IsBackground = true,
                Priority = System.Threading.ThreadPriority.Normal
            };

            ThreadManager.Add(m_discoveryThread);
            m_discoveryThread.Start();
        }

        public void SetDetectionHasFinished()
        {
            s_trace.TraceEvent(TraceEventType.Verbose, 0, "SetDetectionHasFinished has been invoked");
            m_stopDetectionHasBeenInvoked = true;
        }

        private void DoDiscoveryPollingLoop()
        {
            try
            {
                ThreadManager.Add((string)null);
                const int fastDomainPollPeriodMs = 2000;
                const int slowDomainPollPeriodMs = 20000;
                const int midDomainPollPeriodMs = 5000;
                // With the schedule below, the sleeps alone add up to 4×2 s + 7×5 s + 18×20 s =
                // 403 s before DiscoveryHasFinished.
                const int maxPollPeriodCount = 29;

                var sleepTimeMs = fastDomainPollPeriodMs;
                var pollCount = 0;
                while (pollCount < maxPollPeriodCount)
                {
                    // Get custom embedded pci NICS
                    try
                    {
                        lock (m_lock)
                        {
                            s_trace.TraceEvent(TraceEventType.Verbose, 0, "DoDiscoveryPollingLoop iteration {0} called", pollCount);

                            using (var query = new WmiQuery(EmbeddedPciDiscoveryQueryStr, s_trace))
                            {
                                query.Run();

                                if (query.NumResults != 0)
                                {
                                    AdaptersHaveBeenDiscovered?.Invoke(this, query.Objects.Cast<System.Management.ManagementObject>().ToList());
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed poll is logged and still counts towards the 29, so polling
                        // continues.
                        s_trace.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "DoDiscoveryPollingLoop: Adapter discovery threw {0}",
                        ex);
                    }

                    pollCount++;

                    // The stop flag takes priority, so after SetDetectionHasFinished every
                    // remaining pause is 20 s. Otherwise polls 1–4 keep 2 s, polls 5–11 use 5 s
                    // and polls 12 onward use 20 s.
                    if (m_stopDetectionHasBeenInvoked)
                    {
                        sleepTimeMs = slowDomainPollPeriodMs;
                    }
                    else if (pollCount >= 5 && pollCount < 12)
                    {
                        sleepTimeMs = midDomainPollPeriodMs;
                    }
                    else if (pollCount >= 12)
                    {
                        sleepTimeMs = slowDomainPollPeriodMs;
                    }

                    TraceThreadSleepIntervalUpdate(sleepTimeMs);

                    if (pollCount == 17 && !m_stopDetectionHasBeenInvoked)
                    {
                        s_trace.TraceEvent(TraceEventType.Warning, 0, "DoDiscoveryPollingLoop: discovery and setup is slow");
                        ReachedWarningPollCount?.Invoke(this, EventArgs.Empty);
                    }

                    // Also sleeps after the final poll, which delays DiscoveryHasFinished by one
                    // more slow period.
                    Thread.Sleep(sleepTimeMs);
                }

                DiscoveryHasFinished?.Invoke(this, null);
            }
            catch (Exception ex)
            {
                // Trace error
                s_trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "DoDiscoveryPollingLoop threw {0}",
                    ex);

                // Otherwise the exception is only traced and the thread ends quietly.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
        }

        private void TraceThreadSleepIntervalUpdate(int sleepInterval)
        {
            // Logs only when the period changes, which with the stop flag unset is at polls 1, 5
            // and 12.
            if (m_lastAssignedSleepInterval != sleepInterval)
            {
                m_lastAssignedSleepInterval = sleepInterval;
                s_trace.TraceEvent(TraceEventType.Information, 0, "DoDiscoveryPollingLoop: thread sleep period set to {0}ms", sleepInterval);
            }
        }
    }
}

/*
 * Runs detection and setup of one network adapter described by an AdapterConfig, either on a
 * background polling thread or through direct DetectCheckAndRestore calls. Each pass, under one
 * lock, queries the hardware until it is detected, checks availability while the state is
 * DetectedAndInitialising, runs the post-detection action once the adapter is available, then
 * tries a settings restore if one was requested. The thread repeats passes until setup settles or
 * 70 passes have run, then raises FinishedOk or FinshedWithError according to AvailableForUse.
 */
using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkUtils.Platform
{
    public class DetectionManager
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("DetectionManager", SourceLevels.Warning);

        private readonly object m_lock = new object();
        private readonly AdapterConfig m_conf;
        /// <summary>
        /// Null when restoring was not requested, which makes RestoreAttemptNeeded always false.
        /// </summary>
        private readonly SettingsRestore m_restore;
        private readonly EmbeddedDetectionQuery m_detectionQuery;
        private readonly AdapterDetection m_adapterDetection;
        private readonly bool m_fixBadStatus;
        /// <summary>
        /// Cleared after its first run, so the action runs at most once per instance.
        /// </summary>
        private Action<AdapterConfig> m_postDetectionAction;
        private Thread m_detectThread;

        public event EventHandler FinishedOk;
        public event EventHandler FinshedWithError;
        public event EventHandler ReachedWarningPollCount;

        public DetectionManager(AdapterConfig conf, bool shouldRestore, EmbeddedDetectionQuery query,
                                AdapterDetection detection, bool fixBadStatus, Action<AdapterConfig> postDetectionAction)
        {
            m_conf = conf;
            if (shouldRestore)
            {
                m_restore = new SettingsRestore();
            }
            m_detectionQuery = query;
            m_adapterDetection = detection;
            m_fixBadStatus = fixBadStatus;
            m_postDetectionAction = postDetectionAction;
        }

        public void StartDetectionThread()
        {
            // The thread field is never reset, so a second call logs an error and returns without
            // starting another thread, even after the first one has finished.
            if (m_detectThread != null)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "DetectionThread already running for {0}", m_conf.Id);
                return;
            }

            m_detectThread = new Thread(DoDetectionAndSetupPollingLoop);
            m_detectThread.Name = "Embedded NIC detection for " + m_conf.Id;
            m_detectThread.IsBackground = true;
            m_detectThread.Priority = ThreadPriority.Normal;
            ThreadManager.Add(m_detectThread);
            m_detectThread.Start();
        }

        public void DetectCheckAndRestore()
        {
            try
            {
                // Steps run in this order so one pass can go from detection through the status
                // check to the action and restore, each acting on the state the previous step
                // left.
                lock (m_lock)
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0, "DetectCheckAndRestore called for {0}  (state={1})", m_conf, m_conf.State);
                    Detect();
                    CheckStatus();
                    DoAdditionalActions();
                    TryRestore();
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed so that a failing pass does not end the
                // polling loop.
                s_trace.TraceEvent(TraceEventType.Error, 0, "DetectCheckAndRestore threw {0}", ex);
            }
        }

        private void DoDetectionAndSetupPollingLoop()
        {
            try
            {
                var sleepTimeMs = 2000;
                var pollCount = 0;

                while (AdapterNotFullyDetectedOrRestored() && pollCount < 70)
                {
                    DetectCheckAndRestore();
                    pollCount++;

                    // From the tenth pass on, if the state is not yet InitialisedOk, the interval
                    // becomes 10 s and stays there: an adapter that never initialises sleeps 9
                    // times for 2 s, then 61 times for 10 s, about 628 s in all.
                    if (pollCount >= 10 && m_conf.State != InitState.InitialisedOk)
                    {
                        sleepTimeMs = 10000;
                    }
                    // Raised once, on exactly the twentieth pass, if the adapter is still not
                    // available for use.
                    if (!m_conf.AvailableForUse && pollCount == 20)
                    {
                        s_trace.TraceEvent(TraceEventType.Warning, 0, "DoDetectionAndSetupPollingLoop: detection and setup is slow for interface {0}", m_conf.Id);
                        OnReachedWarningPollCount();
                    }

                    Thread.Sleep(sleepTimeMs);
                }
                DoFinish();
            }
            catch (Exception ex)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "DoDetectionAndSetupPollingLoop threw {0}", ex);
            }
        }

        private bool AdapterNotFullyDetectedOrRestored()
        {
            return m_conf.State == InitState.NoState || m_conf.State == InitState.DetectedAndInitialising || RestoreAttemptNeeded();
        }

        private void Detect()
        {
            if (!m_conf.HardwareDetected)
            {
                m_detectionQuery.RunQueryAndDetect(m_conf.Id, m_adapterDetection);
            }
        }

        private void CheckStatus()
        {
            if (m_conf.State == InitState.DetectedAndInitialising)
            {
                m_conf.CheckAvailabilityStatus(m_fixBadStatus);
            }
        }

        private void TryRestore()
        {
            if (RestoreAttemptNeeded())
            {
                // Measured from when the device became available; the restore is tried on the
                // first pass more than 50 s after that point, and earlier passes only log.
                var delay = DateTime.Now - m_conf.DeviceAvailTimeStamp.Value;
                if (delay > TimeSpan.FromSeconds(50))
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0, "TryRestore for {0}, attempting restore after {1} secs", m_conf.Id, delay);
                    m_restore.TryRestore(m_conf);
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0, "TryRestore for {0} called, not attempting restore yet", m_conf.Id);
                }
            }
        }

        private void DoAdditionalActions()
        {
            if (m_conf.AvailableForUse && m_postDetectionAction != null)
            {
                m_postDetectionAction(m_conf);
                m_postDetectionAction = null;
            }
        }

        private bool RestoreAttemptNeeded()
        {
            // A restore is pending only when restoring was requested, it has not yet been
            // attempted, and the adapter is available.
            return m_restore != null && !m_restore.RestoreAttempted && m_conf.AvailableForUse;
        }

        private void DoFinish()
        {
            s_trace.TraceEvent(TraceEventType.Information, 0, "DoFinish for {0} called, state={1}", m_conf.Id, m_conf.State);
            if (m_conf.AvailableForUse)
            {
                // Handlers run on the detection thread, with the AdapterConfig as sender.
                FinishedOk?.Invoke(m_conf, EventArgs.Empty);
            }
            else
            {
                FinshedWithError?.Invoke(m_conf, EventArgs.Empty);
            }
        }

        private void OnReachedWarningPollCount()
        {
            ReachedWarningPollCount?.Invoke(m_conf, EventArgs.Empty);
        }
    }
}

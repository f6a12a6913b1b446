/*
 * Keeps one machine's activation alive by pinging the server on a thread-pool timer, and remembers
 * the last ping outcome so repeated results are logged less loudly. The constructor creates the
 * timer stopped. StartHeartbeat stores the server's duration and starts pings at once, repeating
 * every 90% of that duration. Each tick calls KeygenApiClient.SendHeartbeatPing with this
 * instance, which calls back SetState with the outcome and returns machine data; a changed
 * duration from the server resets the period. Dispose stops the timer.
 */
using System;
using System.Threading;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using System.Diagnostics;

namespace PRIRORA.KeygenLicensing
{
    public sealed class MachineHeartbeat : IDisposable
    {
        private readonly KeygenApiClient m_client;
        private readonly Timer m_heartbeatTimer;
        private int m_heartbeatDurationSeconds;
        private int m_pingPeriodSeconds;
        /// <summary>
        /// Backoff used only to choose log levels; it never delays pings.
        /// </summary>
        private readonly ExpBackoffThrottler m_logBackoffThrottler;
        private HeartbeatState m_heartbeatState;

        private static readonly PRIRORA.Severity.SeverityTraceSource s_trace = new PRIRORA.Severity.SeverityTraceSource("MachineHeartbeat", SourceLevels.Information);

        public MachineHeartbeat(string machine, string licenceKey, KeygenApiClient client)
        {
            MachineFingerprint = machine;
            LicenceKey = licenceKey;

            m_logBackoffThrottler = new ExpBackoffThrottler();

            m_client = client;
            m_heartbeatTimer = new Timer(SendHeartbeatPing, null, Timeout.Infinite, Timeout.Infinite);
            // Stays -1 until StartHeartbeat runs, so GetDuration returns -1 before then.
            m_heartbeatDurationSeconds = -1;
        }

        public void StartHeartbeat(int heartbeatDurationSeconds)
        {
            s_trace.TraceEvent(TraceEventType.Information, $"Heartbeat duration for licence key {KeygenApiClient.MaskLicenceKey(LicenceKey)} is {heartbeatDurationSeconds} seconds");
            m_heartbeatDurationSeconds = heartbeatDurationSeconds;
            SetPingPeriod(m_heartbeatDurationSeconds);
        }

        public int GetDuration() => m_heartbeatDurationSeconds;

        /// <summary>
        /// shouldThrottle tells the caller to demote its log line. A new state resets the backoff
        /// and is never throttled, a repeated OK is always throttled, and a repeated failure asks
        /// the backoff. For example, OK, OK, FAILED, FAILED from UNKNOWN gives false, true, false,
        /// then the backoff's answer.
        /// </summary>
        internal void SetState(HeartbeatState state, out bool shouldThrottle)
        {
            if (state != m_heartbeatState)
            {
                // changed states, reset throttle
                m_logBackoffThrottler.ResetState();
                shouldThrottle = false;
            }
            else
            {
                // check backoff throttle if we're not OK to try and prevent annoyingly 
                // frequent errors
                if (state == HeartbeatState.OK)
                {
                    m_logBackoffThrottler.ResetState();
                    shouldThrottle = true;
                }
                else
                {
                    shouldThrottle = m_logBackoffThrottler.ShouldThrottle();
                }
            }
            m_heartbeatState = state;
        }

        internal HeartbeatState GetState() => m_heartbeatState;

        internal void ResetThrottle() => m_logBackoffThrottler.ResetState();

        private void SetPingPeriod(int heartbeatDurationSeconds)
        {
            // we want to ping before the server expects us
            m_pingPeriodSeconds = (int)(heartbeatDurationSeconds * 0.9);
            // A due time of 0 pings immediately. For example, 60 seconds gives 54 s and a 54000 ms
            // period. A duration of 0 or 1 rounds to 0, which System.Threading.Timer treats as
            // fire once with no repeat.
            m_heartbeatTimer.Change(0, m_pingPeriodSeconds * 1000);

        }

        /// <summary>
        /// Timer callback running on a thread-pool thread; the catch keeps exceptions from escaping
        /// it, since an unhandled one there would end the process.
        /// </summary>
        private void SendHeartbeatPing(object s)
        {
            try
            {
                PRIRORA.UtilsLib.ThreadManager.AddAndSetDebugName("KeygenHeartbeatPing");
                s_trace.TraceEvent(TraceEventType.Verbose, $"Sending heartbeat ping for licence {KeygenApiClient.MaskLicenceKey(LicenceKey)}, ping period {m_pingPeriodSeconds} seconds");

                var heartbeat = m_client.SendHeartbeatPing(this);
                if (heartbeat == null || heartbeat.Attributes == null)
                {
                    return;
                }

                int newDuration = heartbeat.Attributes.HeartbeatDuration;
                // Only a real change calls SetPingPeriod, because that call also fires an
                // immediate extra ping.
                if (newDuration != m_heartbeatDurationSeconds)
                {
                    m_heartbeatDurationSeconds = newDuration;
                    SetPingPeriod(m_heartbeatDurationSeconds);
                }
            }
            catch (Exception e) 
            { 
                s_trace.TraceEvent(TraceEventType.Error, 0, "KeygenHeartbeatPing: {0}", e);
            }
            finally
            {
                PRIRORA.UtilsLib.ThreadManager.ClearDebugName();
            }
        }

        public void Dispose()
        {
            m_heartbeatTimer.Dispose();
        }

        public string MachineFingerprint { get; }
        public string LicenceKey { get; }
    }

    /// <summary>
    /// UNKNOWN is the field's default value, so the first SetState always counts as a change.
    /// </summary>
    public enum HeartbeatState
    {
        UNKNOWN = 0,
        OK,
        NO_RESPONSE,
        FAILED
    }
}

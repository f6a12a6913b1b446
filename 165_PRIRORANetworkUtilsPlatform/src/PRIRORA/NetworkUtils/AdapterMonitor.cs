/*
 * Samples one network interface, found by its connection name, once per second and logs its link
 * speed and utilisation. A timer calls Update, which reads the IPv4 counters, turns the change
 * since the last sample into byte and packet rates, and derives utilisation as a percentage of the
 * reported link speed. UpdateNetworkInterfaceFromConnectionName rematches the interface at
 * construction and whenever AdapterMonitors sees a network change, and resets the statistics when
 * the match changes. Both paths take m_networkInterfaceLock, so a sample never mixes counters from
 * two interfaces.
 */
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;

namespace PRIRORA.NetworkUtils
{
    internal class AdapterMonitor
    {
        /// <summary>
        /// Link speeds above zero and below this many bits per second are logged as warnings.
        /// </summary>
        private const long OneGigaBits = 1000000000;
        private const int UpdatePeriodMs = 1000;
        /// <summary>
        /// Utilisation must move at least this many percentage points from the last logged value
        /// before it is logged again.
        /// </summary>
        private const float UtilisationReportDelta = 5.0f;
        private static readonly PRIRORA.Severity.SeverityTraceSource s_trace = new PRIRORA.Severity.SeverityTraceSource("AdapterMonitor", System.Diagnostics.SourceLevels.Information);

        private readonly object m_networkInterfaceLock = new object();
        private readonly string m_connectionName;

        private NetworkInterface m_networkInterface;
        private readonly Timer m_updateTimer;
        /// <summary>
        /// Zero means there is no baseline yet; the next Update only records counters and computes
        /// no rates.
        /// </summary>
        private long m_timestamp;
        private long m_bytesSent;
        private long m_bytesReceived;
        private long m_packetsSent;
        private long m_packetsReceived;
        /// <summary>
        /// Zero after a reset, so any nonzero speed is logged on the first sample.
        /// </summary>
        private long m_lastReportedBandwidth;

        private float m_lastReportedUtilisation;
        private float m_utilisation;
        /// <summary>
        /// Holds the last 30 utilisation samples, about 30 seconds at the one-second period, for
        /// the MaxUtil figure.
        /// </summary>
        private readonly RingBuffer<float> m_utilisationHistory = new RingBuffer<float>(30);

        private float MaxRecentUtilisation
        {
            get
            {
                // Zero when no warm sample has been recorded since the last reset.
                return (m_utilisationHistory.Count > 0) ? m_utilisationHistory.Max() : 0.0f;
            }
        }

        public AdapterMonitor(string connectionName)
        {
            m_connectionName = connectionName;

            // Runs before the timer exists; when a match is found its Id differs from the null
            // start, so ResetStats seeds the fields.
            UpdateNetworkInterfaceFromConnectionName(NetworkInterface.GetAllNetworkInterfaces());

            if (m_networkInterface == null)
            {
                s_trace.TraceEvent(TraceEventType.Warning, $"Unable to find a network interface with name \"{connectionName}\"");
            }

            // The first tick comes one period later, after the lookup above has finished.
            m_updateTimer = new Timer(Update, null, UpdatePeriodMs, UpdatePeriodMs);

            // Registering makes this monitor follow network changes, and the static list keeps it
            // reachable.
            AdapterMonitors.AddAdapterMonitor(this);
        }

        /// <summary>
        /// Matching is by exact, case-sensitive name, and the first match wins if several
        /// interfaces share it; the lookup runs before the lock is taken, so the lock is held only
        /// briefly.
        /// </summary>
        internal void UpdateNetworkInterfaceFromConnectionName(IEnumerable<NetworkInterface> allNetworkInterfaces)
        {
            // We use indexes on Windows, and names on Unix, so comparing object references isn't reliable.
            // To work around this, we use the name, which is probably Windows specific, but is the only way to find a match on both.
            NetworkInterface matchingNetworkInterface = allNetworkInterfaces.FirstOrDefault(
                ni => ni.Name.Equals(m_connectionName));
            
            lock (m_networkInterfaceLock)
            {
                // Statistics are reset only when the matched interface changes. Counters
                // from another interface would give false deltas.
                if (matchingNetworkInterface?.Id != m_networkInterface?.Id)
                {
                    ResetStats();
                    m_networkInterface = matchingNetworkInterface;

                    if (m_networkInterface == null)
                    {
                        s_trace.TraceEvent(TraceEventType.Warning, 0, $"Can no longer find network interface with name \"{m_connectionName}\"");
                    }
                }

                // Even when the Id is unchanged, the fresh object replaces the held one, so later
                // samples read the latest enumeration.
                m_networkInterface = matchingNetworkInterface;
            }
        }

        /// <summary>
        /// Runs on a timer thread. The lock is held for the whole sample, tracing included, so a
        /// rematch waits until the sample ends; lockTaken makes the finally release the lock only
        /// if Monitor.Enter acquired it. The early return still runs the finally.
        /// </summary>
        private void Update(object state)
        {
            bool lockTaken = false;
            try
            {
                ThreadManager.AddAndSetDebugName($"Monitor Network Interface \"{m_connectionName}\"");

                NetworkInterface nic;
                Monitor.Enter(m_networkInterfaceLock, ref lockTaken);
                nic = m_networkInterface;

                if (nic == null)
                {
                    return; // Nothing to do without this
                }

                bool monitorIsWarm = m_timestamp != 0;

                IPv4InterfaceStatistics stats = nic.GetIPv4Statistics();

                long timestamp = Stopwatch.GetTimestamp();
                long bytesSent = stats.BytesSent;
                long bytesReceived = stats.BytesReceived;
                long packetsSent = stats.UnicastPacketsSent + stats.NonUnicastPacketsSent;
                long packetsReceived = stats.UnicastPacketsReceived + stats.NonUnicastPacketsReceived;

                float bytesPerSecondSent = 0.0f;
                float bytesPerSecondReceived = 0.0f;
                float packetsPerSecondSent = 0.0f;
                float packetsPerSecondReceived = 0.0f;

                if (monitorIsWarm)
                {
                    // Uses the measured interval rather than UpdatePeriodMs, so a late timer tick
                    // does not inflate the rates.
                    float elapsedSeconds = StopwatchHelperFunctions.TimestampTicksToMilliseconds(timestamp - m_timestamp) / 1000.0f;

                    // Avoids division by zero; the rates stay zero in that case.
                    if (elapsedSeconds > 0.0f)
                    {
                        bytesPerSecondSent = (bytesSent - m_bytesSent) / elapsedSeconds;
                        bytesPerSecondReceived = (bytesReceived - m_bytesReceived) / elapsedSeconds;
                        packetsPerSecondSent = (packetsSent - m_packetsSent) / elapsedSeconds;
                        packetsPerSecondReceived = (packetsReceived - m_packetsReceived) / elapsedSeconds;
                    }
                }

                m_timestamp = timestamp;
                m_bytesSent = bytesSent;
                m_bytesReceived = bytesReceived;
                m_packetsSent = packetsSent;
                m_packetsReceived = packetsReceived;

                // Speed is in bits per second; zero or less skips the utilisation step below.
                long bandwidth = nic.Speed;
                if (bandwidth != m_lastReportedBandwidth)
                {
                    // For example, 100 Mbps is logged as a warning, while 1 Gbps and 0 are logged
                    // as information.
                    TraceEventType eventType = (0 < bandwidth && bandwidth < OneGigaBits) ? TraceEventType.Warning : TraceEventType.Information;

                    s_trace.TraceEvent(eventType, $"Network Interface \"{nic.Name}\": Bandwidth={MetricUnitsHelper.ToPrefixedUnits(bandwidth, "bps", "0.###")}");

                    m_lastReportedBandwidth = bandwidth;
                }

                if ((bandwidth > 0) && monitorIsWarm)
                {
                    s_trace.TraceEvent(TraceEventType.Verbose, "{0}: {1} {2} {3} {4}", nic.Name, bytesSent, bytesReceived, packetsSent, packetsReceived);

                    // Bytes per second times 8 gives bits, which are divided by the link speed.
                    // Example: at 100000000 bps with 5000000 B/s sent and 1250000 B/s received, 8
                    // × 6250000 / 100000000 × 100 = 50%. Send and receive are summed against one
                    // speed, so the result can exceed 100%; a negative rate from falling counters
                    // is clamped to 0.
                    m_utilisation = Math.Max((8.0f * (bytesPerSecondSent + bytesPerSecondReceived) / bandwidth) * 100.0f, 0.0f);
                    m_utilisationHistory.Write(m_utilisation);

                    // With the last logged value at 20, a sample of 24 is not logged but 25 is.
                    if (Math.Abs(m_lastReportedUtilisation - m_utilisation) >= UtilisationReportDelta)
                    {
                        s_trace.TraceInformation(
                            new StringBuilder(256)
                                .Append("Network Interface \"").Append(nic.Name).Append('\"')
                                .Append(": Util=").Append(m_utilisation.ToString("f2")).Append('%')
                                .Append(", MaxUtil=").Append(MaxRecentUtilisation.ToString("f2")).Append('%')
                                .Append(", TxBps=").Append(MetricUnitsHelper.ToPrefixedUnits(bytesPerSecondSent, string.Empty, "f2"))
                                .Append(", RxBps=").Append(MetricUnitsHelper.ToPrefixedUnits(bytesPerSecondReceived, string.Empty, "f2"))
                                .Append(", TxPps=").Append(MetricUnitsHelper.ToPrefixedUnits(packetsPerSecondSent, string.Empty, "f2"))
                                .Append(", RxPps=").Append(MetricUnitsHelper.ToPrefixedUnits(packetsPerSecondReceived, string.Empty, "f2"))
                                .ToString());

                        // This updates only when a change is logged, so a slow drift still
                        // accumulates until it is logged.
                        m_lastReportedUtilisation = m_utilisation;
                    }
                }
            }
            catch (Exception ex)
            {
                // On .NET Core, NetworkInterface.GetAllNetworkInterfaces might randomly fail with
                // System.Net.NetworkInformation.NetworkInformationException (0x80070032): The request is not supported.
                if (!(ex is NetworkInformationException))
                {
                    // Only failures other than NetworkInformationException are traced; those are
                    // dropped silently for this tick.
                    s_trace.TraceEvent(TraceEventType.Error, 0, $"AdapterMonitor.Update failed with {ex}");
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(m_networkInterfaceLock);
                }
                // Clears the debug name set at the start, also after an early return or a failure.
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Called only from UpdateNetworkInterfaceFromConnectionName, while m_networkInterfaceLock
        /// is held.
        /// </summary>
        private void ResetStats()
        {
            m_timestamp = 0;
            m_bytesSent = 0;
            m_bytesReceived = 0;
            m_packetsSent = 0;
            m_packetsReceived = 0;

            m_lastReportedBandwidth = 0;
            m_utilisation = 0;

            m_utilisationHistory.Clear();

            // Starting at -5 puts the first warm sample, which is at least 0, at least 5 points
            // away, so it is always logged.
            m_lastReportedUtilisation = -UtilisationReportDelta;
        }
    }
}

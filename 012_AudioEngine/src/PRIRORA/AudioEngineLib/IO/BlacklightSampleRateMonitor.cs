using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Severity;

namespace PRIRORA.AudioEngineLib.IO
{
    /// <summary>
    /// Watches the sample rate of the Dante devices on the Blacklight ports: a port whose device
    /// reports a sample rate other than the one last seen is traced. Once no DSP is connected the
    /// rates seen are forgotten, so the next connection's rates are traced afresh.
    /// </summary>
    public sealed class BlacklightSampleRateMonitor
    {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("BlacklightSampleRateMonitor");

        private readonly object m_lock = new object();
        private readonly Dictionary<Tuple<RedundancyRank, int>, SampleRate?> m_sampleRates =
            new Dictionary<Tuple<RedundancyRank, int>, SampleRate?>();

        internal BlacklightSampleRateMonitor(IAnnouncesBlacklightHardwareStatusChanges statusPushHandler)
        {
            statusPushHandler.BlacklightDeviceStatusChanged += OnDeviceStatusChanged;
        }

        internal void OnAllDspsDisconnected()
        {
            lock (m_lock)
            {
                m_sampleRates.Clear();
            }
        }

        private void OnDeviceStatusChanged(object sender, BlacklightDeviceStatusEventArgs e)
        {
            BlacklightDeviceStatus status = e.BlacklightDeviceStatus;
            SampleRate? sampleRate = status.DanteSampleRateStatus?.SampleRate;
            var key = Tuple.Create(status.DspCoreRedundancyRank, status.BlacklightPortIndex);
            lock (m_lock)
            {
                SampleRate? lastSampleRate;
                if (m_sampleRates.TryGetValue(key, out lastSampleRate) && lastSampleRate == sampleRate)
                {
                    return;
                }
                m_sampleRates[key] = sampleRate;
            }

            traceSource.TraceEvent(TraceEventType.Information, 0, "Blacklight port {0} of the {1} DSP: device sample rate {2}",
                status.BlacklightPortIndex, status.DspCoreRedundancyRank, sampleRate?.ToString() ?? "not known");
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

namespace PRIRORA.AudioEngineLib.IO
{
    /// <summary>
    /// Hands the Blacklight devices the DSPs report on to the Blacklight device detection: each
    /// status the push handler announces is passed on, and once no DSP is connected every port that
    /// had a device is announced as having none.
    /// </summary>
    public sealed class BlacklightDeviceMonitor : IAnnouncesBlacklightHardwareStatusChanges
    {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("BlacklightDeviceMonitor");

        private readonly object m_lock = new object();
        private readonly Dictionary<Tuple<NetworkTypes.Redundancy.RedundancyRank, int>, BlacklightDeviceStatus> m_devicesPresent =
            new Dictionary<Tuple<NetworkTypes.Redundancy.RedundancyRank, int>, BlacklightDeviceStatus>();

        internal BlacklightDeviceMonitor(IAnnouncesBlacklightHardwareStatusChanges statusPushHandler)
        {
            statusPushHandler.BlacklightDeviceStatusChanged += OnDeviceStatusChanged;
            BlacklightDeviceDetectionAnnouncer.Instance.SetHardwareStatusChangeAnnouncer(this);
        }

        public event EventHandler<BlacklightDeviceStatusEventArgs> BlacklightDeviceStatusChanged;

        internal void OnAllDspsDisconnected()
        {
            List<BlacklightDeviceStatus> lost;
            lock (m_lock)
            {
                lost = m_devicesPresent.Values.ToList();
                m_devicesPresent.Clear();
            }

            foreach (BlacklightDeviceStatus status in lost)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0,
                    "No DSP connected: Blacklight port {0} of the {1} DSP has no device", status.BlacklightPortIndex, status.DspCoreRedundancyRank);
                BlacklightDeviceStatus none = BlacklightDeviceStatus.BuildForLive(status.BlacklightPortIndex, 0u, 0u);
                none.DspCoreRedundancyRank = status.DspCoreRedundancyRank;
                BlacklightDeviceStatusChanged?.Invoke(this,
                    new BlacklightDeviceStatusEventArgs(BlacklightDeviceStatusEventSource.BlacklightPushStatus, none));
            }
        }

        private void OnDeviceStatusChanged(object sender, BlacklightDeviceStatusEventArgs e)
        {
            BlacklightDeviceStatus status = e.BlacklightDeviceStatus;
            var key = Tuple.Create(status.DspCoreRedundancyRank, status.BlacklightPortIndex);
            lock (m_lock)
            {
                if (status.DeviceType.HasValue && status.DeviceType.Value != BlacklightDeviceType.None)
                {
                    m_devicesPresent[key] = status;
                }
                else
                {
                    m_devicesPresent.Remove(key);
                }
            }

            BlacklightDeviceStatusChanged?.Invoke(this, e);
        }
    }
}

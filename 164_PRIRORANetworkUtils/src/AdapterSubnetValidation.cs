/*
 * Decides whether this adapter's IPv4 subnet overlaps that of any higher-priority adapter, and
 * publishes the result through the adapter's AdapterConfig. Two inputs trigger a recheck. One is
 * callers pushing another adapter's settings through PriorityAdapterIpSettingsChanged, which are
 * kept in a dictionary keyed by adapter ID. The other is the config's own IpSettingsChanged event.
 * Both paths take the same lock and run UpdateClashStatus, which validates each pair, masks both
 * addresses with the wider of the two netmasks and stops at the first match. The clash flag and
 * its change event live in AdapterConfig; this class only forwards to them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkUtils
{
    public class AdapterSubnetValidation
    {
        /// <summary>
        /// Source of this adapter's current settings, and owner of the clash flag and its change
        /// event.
        /// </summary>
        private readonly AdapterConfig m_adapterConfig;
        /// <summary>
        /// Serialises UpdateClashStatus between external callers and the IpSettingsChanged handler,
        /// and guards the dictionary below.
        /// </summary>
        private readonly object m_lock = new object();
        /// <summary>
        /// Latest settings for each higher-priority adapter. A repeated ID replaces the earlier
        /// entry, and nothing here removes entries.
        /// </summary>
        private readonly Dictionary<NetAdapterId, IpSettings> m_higherPriorityAdapterIpInfos = new Dictionary<NetAdapterId, IpSettings>();
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("AdapterSubnetValidation", SourceLevels.Information);

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="adapterConfig">IP settings for this adapter.</param>
        public AdapterSubnetValidation(AdapterConfig adapterConfig)
        {
            m_adapterConfig = adapterConfig;
            // Subscribing here means a change to this adapter's own address also reruns the clash
            // check.
            m_adapterConfig.IpSettingsChanged += OnIpSettingsChanged;
        }

        /// <summary>
        /// Broadcast when the "subnet clashing" state changes.
        /// </summary>
        public event EventHandler IpSubnetIsClashingChange
        {
            // Handlers are attached straight to the config's event, so notifications come from the
            // config rather than from this class.
            add
            {
                m_adapterConfig.IpSubnetIsClashingChange += value;
            }
            remove
            {
                m_adapterConfig.IpSubnetIsClashingChange -= value;
            }
        }

        /// <summary>
        /// ID of this adapter.
        /// </summary>
        public NetAdapterId Id => m_adapterConfig.Id;

        /// <summary>
        /// True if the adapter subnet clashes with higher priority adapters.
        /// </summary>
        public bool IpSubnetIsClashing => m_adapterConfig.IpSubnetIsClashing;

        /// <summary>
        /// Call this when the IP settings for a higher priority adapter changes.
        /// </summary>
        /// <param name="id">The ID of the higher priority adapter.</param>
        /// <param name="ipSettings">The updated IP settings.</param>
        public void PriorityAdapterIpSettingsChanged(NetAdapterId id, IpSettings ipSettings)
        {
            lock (m_lock)
            {
                s_trace.TraceEvent(TraceEventType.Verbose, 0, $"PriorityAdapterIpSettingsChanged changed for {id} to {ipSettings.IpAddr}");
                // The settings are stored before the check so that they take part in this same
                // check.
                m_higherPriorityAdapterIpInfos[id] = ipSettings;
                UpdateClashStatus();
            }
        }

        /// <summary>
        /// Only a clash with a known other adapter gets reason text; clearing the flag passes an
        /// empty reason.
        /// </summary>
        private void SetSubnetClashingStatus(bool state, NetAdapterId? otherId, string otherIp)
        {
            var reason = "";

            if (state && otherId != null)
            {
                reason = $"{Id.ToDescription()} IP settings clash with {otherId.Value.ToDescription()}";
            }

            m_adapterConfig.SetSubnetClashStatus(state, reason);
        }

        private void OnIpSettingsChanged(object sender, IpSettingsChangeEventArgs e)
        {
            lock (m_lock)
            {
                UpdateClashStatus();
            }
        }

        /// <summary>
        /// Callers must hold m_lock. The first clashing adapter in dictionary enumeration order is
        /// the one reported. Any exception, such as an address part that won't parse, is logged and
        /// swallowed, so the previously set status stays as it was.
        /// </summary>
        private void UpdateClashStatus()
        {
            try
            {
                var ourIpSettings = m_adapterConfig.CurrentIpSettings;
                s_trace.TraceEvent(TraceEventType.Verbose, 0, $"UpdateClashStatus called for {Id} with address {ourIpSettings.IpAddr}");
                // While this adapter has no address or only loopback, the status is cleared.
                if (!ourIpSettings.IpAddr.Equals("0.0.0.0") && !ourIpSettings.IpAddr.Equals(IPAddress.Loopback.ToString()))
                {
                    foreach (var id_ipSettings in m_higherPriorityAdapterIpInfos)
                    {
                        s_trace.TraceEvent(TraceEventType.Verbose, 0, $"UpdateClashStatus checking {id_ipSettings.Key} IP={id_ipSettings.Value.IpAddr}");
                        if (IpInfoIsValid(ourIpSettings, id_ipSettings.Value))
                        {
                            if (IpSubnetClashes(ourIpSettings, id_ipSettings.Value))
                            {
                                var msg = $"IP address {ourIpSettings.IpAddr} of {m_adapterConfig.Id} clashes with {id_ipSettings.Value.IpAddr} of {id_ipSettings.Key}";
                                s_trace.TraceEvent(TraceEventType.Warning, 0, msg);
                                SetSubnetClashingStatus(true, id_ipSettings.Key, id_ipSettings.Value.IpAddr);
                                return; // We know its clashing so we don't need to check any more
                            }
                        }
                    }

                    // Reached only when no valid pair matched, so the flag is cleared.
                    SetSubnetClashingStatus(false, null, null);
                }
                else
                    SetSubnetClashingStatus(false, null, null);
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, $"UpdateClashStatus threw {e}");
            }
        }

        private bool IpSubnetClashes(IpSettings ourSettings, IpSettings theirIpSettings)
        {
            var ip1 = StrToHexWord(ourSettings.IpAddr);
            var nm1 = StrToHexWord(ourSettings.NetMask);
            var ip2 = StrToHexWord(theirIpSettings.IpAddr);
            var nm2 = StrToHexWord(theirIpSettings.NetMask);

            // For contiguous masks the smaller value has fewer leading one bits, so this picks the
            // wider subnet: 0xFFFF0000 wins over 0xFFFFFF00.
            var nm = Math.Min(nm1, nm2);
            var nip1 = ip1 & nm;
            var nip2 = ip2 & nm;

            return nip1.Equals(nip2);
        }

        private bool IpInfoIsValid(IpSettings ourSettings, IpSettings theirIpSettings)
        {
            if (!ourSettings.IpEnabled || !theirIpSettings.IpEnabled)
                return false;
            if (string.IsNullOrWhiteSpace(ourSettings.IpAddr) || string.IsNullOrWhiteSpace(theirIpSettings.IpAddr))
                return false;
            if (ourSettings.IpAddr.Equals("0.0.0.0") || theirIpSettings.IpAddr.Equals("0.0.0.0"))
                return false; // Assume when we haven't received a correct IP address then we are still booting.
            if (string.IsNullOrWhiteSpace(ourSettings.NetMask) || string.IsNullOrWhiteSpace(theirIpSettings.NetMask))
                return false;
            return true;
        }

        private uint StrToHexWord(string ipStr) // Takes out '.'.
        {
            try
            {
                uint wordVal = 0;
                var ipList = ipStr.Split('.');
                for (var i = ipList.Length - 1; i >= 0; i--)
                {
                    wordVal += uint.Parse(ipList[i]) % 256 * (uint)Math.Pow(256, 3 - i);
                }
                return wordVal;
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, $"StrToHexWord threw {e}");
                throw;
            }
        }
    }
}

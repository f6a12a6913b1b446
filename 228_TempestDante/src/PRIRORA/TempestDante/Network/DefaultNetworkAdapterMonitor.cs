/*
 * Tracks whether IP is enabled on the adapter assigned to each network and raises an event when
 * that per-network map changes. SetNetworkAdaptersToMonitor detaches from the previously found
 * adapters, looks up each named adapter by its connection name, subscribes to its IP settings
 * changes and then recomputes the map. After that, each IP settings change on a hooked adapter
 * triggers the same recomputation. The adapter map is shared by hooking, unhooking and
 * recomputation, and Dispose only unhooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DanteDotNet.Network;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.Network
{
    public sealed class DefaultNetworkAdapterMonitor : IMonitorsNetworkAdapters, IDisposable
    {
        /// <summary>
        /// Adapter found for each configured network name; an entry's value is null when no adapter
        /// matched, and the whole field is null while nothing is hooked.
        /// </summary>
        private PerNetworkResources<AdapterConfig> m_networkAdapters; 

        private PerNetworkResources<bool> m_networkAdaptersIpEnabled;

        public void SetNetworkAdaptersToMonitor(PerNetworkResources<string> networkAdapterNames)
        {
            UnHookAdapters();
            // Clearing the stored map first makes the setter treat any non-null recomputed map as
            // a change, so subscribers get an event after every reconfiguration even when the
            // values are the same as before.
            m_networkAdaptersIpEnabled = null;
            HookAdapters(networkAdapterNames);
            UpdateNetworkAdaptersIpEnabled();
        }

        public PerNetworkResources<bool> NetworkAdaptersIpEnabled
        {
            get { return m_networkAdaptersIpEnabled; }
            // Null replacing null is not a change; a non-null value is a change when nothing is
            // stored yet or Equals reports a difference, and only a change stores the value and
            // raises the event.
            private set
            {
                bool changed;
                if (value == null)
                {
                    changed = m_networkAdaptersIpEnabled != null;
                }
                else
                {
                    changed = m_networkAdaptersIpEnabled == null || !value.Equals(m_networkAdaptersIpEnabled);
                }

                if (changed)
                {
                    m_networkAdaptersIpEnabled = value;
                    NetworkAdaptersIpEnabledChanged?.Invoke(this, m_networkAdaptersIpEnabled);
                }
            }
        }
        
        public event EventHandler<PerNetworkResources<bool>> NetworkAdaptersIpEnabledChanged;

        private void UnHookAdapters()
        {
            if (m_networkAdapters != null)
            {
                // Detaches the handler from each adapter that was found, so replaced adapters no
                // longer trigger recomputation.
                m_networkAdapters.ForEach(dd => UnHookAdapter(dd));
            }

            m_networkAdapters = null;
        }

        private void HookAdapters(PerNetworkResources<string> networkAdapterNames)
        {
            m_networkAdapters = PerNetworkResources<AdapterConfig>.BuildFrom(
                    networkAdapterNames.Select(dd => HookAdapter(dd)));
        }

        /// <summary>
        /// The sender is ignored, and the whole map is rebuilt from every hooked adapter.
        /// </summary>
        private void OnGeneralIpSettingsChanged(object sender, IpSettingsChangeEventArgs e)
        {
            UpdateNetworkAdaptersIpEnabled();
        }

        private void UpdateNetworkAdaptersIpEnabled()
        {
            if (m_networkAdapters != null)
            {
                // When an adapter was not found, IP counts as enabled only on the Windows Embedded and Windows
                // platforms. Because ?? binds tighter than ||, a found adapter reporting IP
                // disabled still yields true on those platforms.
                NetworkAdaptersIpEnabled = PerNetworkResources<bool>.BuildFrom(
                                m_networkAdapters.Select(c => 
                                        c.Value?.CurrentIpSettings.IpEnabled ?? 
                                        ProcessUtil.SoftwarePlatform == SoftwarePlatform.WindowsEmbedded || 
                                        ProcessUtil.SoftwarePlatform == SoftwarePlatform.Windows));
            }
        }

        public void Dispose()
        {
            UnHookAdapters();
        }

        private void UnHookAdapter(KeyValuePair<NetworkId, AdapterConfig> element)
        {
            AdapterConfig selectedAdapter = element.Value;

            if (selectedAdapter != null)
            {
                selectedAdapter.IpSettingsChanged -= OnGeneralIpSettingsChanged;
            }
        }

        private AdapterConfig HookAdapter(KeyValuePair<NetworkId, string> mapping)
        {
            string adapterName = mapping.Value;
            // Takes the first adapter, in NetAdapterId order, whose ConnectionName equals the name
            // with an exact ordinal comparison; only that adapter is subscribed, and null is
            // returned without subscribing when none matches.
            foreach (NetAdapterId adapterId in Enum.GetValues(typeof(NetAdapterId)))
            {
                AdapterConfig selectedAdapter = Singleton<NetworkAdapters>.Instance.GetAdapterConfig(adapterId);
                if (selectedAdapter != null && selectedAdapter.ConnectionName.Equals(adapterName))
                {
                    selectedAdapter.IpSettingsChanged += OnGeneralIpSettingsChanged;
                    return selectedAdapter;
                }
            }
            return null;
        }
    }
}

using System;
using System.Diagnostics;
using System.Net;
using System.Xml.Serialization;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkUtils.Platform
{
    /// <summary>
    /// adapter settings restore at startup
    /// 
    /// if we must restore this adapter's ip settings, we should load the settings first, per
    /// <see cref="SettingsRestore.SetSettingsRestoreUtils"/>, then via <see cref="SettingsRestoreUtils.LoadIpSettings"/>, 
    /// before we actually set them, per <see cref="AdapterConfig.SetDhcpMode"/> et al. When we 
    /// set our ip configuration, before we set our new settings, we save our existing settings,
    /// per <see cref="OnIpSettingsChanged"/>, therefore we will always preserve our settings for 
    /// the next time settings may be changed.
    /// </summary>
    public class SettingsRestore 
    {
        /// <summary>
        /// Guards the memento and cached settings against the change event and restore running at
        /// once; the first-set check outside it is unlocked.
        /// </summary>
        readonly object m_lock = new object();

        #region Properties

        private AdapterConfig m_config;
        private SettingsRestoreUtils m_utils;
        /// <summary>
        /// Taken once in TryRestore before any restore step, so the Check methods compare against
        /// the state at startup, not after their own changes.
        /// </summary>
        private IpSettings m_currentIpSettings;
        /// <summary>
        /// Holds what was last written to or read from file; null means nothing saved yet, so the
        /// next valid change is always saved.
        /// </summary>
        private SettingsRestoreUtils.Memento m_lastFileMemento;
        /// <summary>
        /// number of times the TryRestore method starts to run (even if it does not run to completion)
        /// </summary>
        private int m_tryRestoreThreadCount;
        #endregion

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource(nameof(SettingsRestore), SourceLevels.Information);

        /// <summary>
        /// should be called only once, on startup
        /// </summary>
        private bool m_restoreAttempted;

        /// <summary>
        /// flags that restore actions needed to be taken
        /// </summary>
        public bool SettingsWereRestored { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the settings restore utilities is set or not already.
        /// </summary>
        public bool IsSettingRestoreUtilsNull => m_utils == null;

        /// <summary>
        /// Link-local prefix: a static address starting with it is only logged, and still saved if
        /// otherwise legal.
        /// </summary>
        private const string ApipaIpAddressRoot = "169.254.";

        /// <summary>
        /// DHCP in the file while the adapter is static switches back to DHCP; DHCP in both does
        /// nothing. A static file runs all three checks, each skipping its own invalid or unchanged
        /// value.
        /// </summary>
        private void RestoreFromAnyChangedSettings(SettingsRestoreUtils.Memento settingsMemento)
        {
            if (settingsMemento.DhcpMode && m_currentIpSettings.StaticMode())
            {
                RestoreDhcpMode();
            }
            else if (!settingsMemento.DhcpMode)
            {
                CheckForIpAddressChange(settingsMemento);
                CheckForGatewayChange(settingsMemento);
                CheckForDnsChange(settingsMemento);
            }
        }

        /// <summary>
        /// sets the system to Dhcp mode
        /// </summary>
        private void RestoreDhcpMode()
        {
            s_trace.Information("RestoreDhcpMode setting DHCP mode for {0} ({1})", m_config.UniqueIdentifier, m_config.ConnectionName);
            m_config.SetDhcpMode();
            SettingsWereRestored = true;
        }

        /// <summary>
        /// Determine if the current settings and the settings to restore match in respect to the IP address setting.
        /// Set the current settings to the desired ones if not.
        /// </summary>
        /// <param name="settingsMemento">The new settings values.</param>
        private void CheckForIpAddressChange(SettingsRestoreUtils.Memento settingsMemento)
        {
            // An illegal saved address or mask stops only the address restore; gateway and DNS are
            // still checked.
            if (!IpAddressUtils.IsLegalAdapterIpv4Address(settingsMemento.IpAddress))
            {
                s_trace.Warning($"{nameof(CheckForIpAddressChange)}: {m_config.UniqueIdentifier} ({m_config.ConnectionName}) {nameof(SettingsRestoreUtils)}.{nameof(SettingsRestoreUtils.Memento)}.{nameof(settingsMemento.IpAddress)} is not a legal Ipv4 adapter address ({settingsMemento.IpAddress})");
                return;
            }
            if (!settingsMemento.NetMask.ValidIpv4String())
            {
                s_trace.Warning($"{nameof(CheckForIpAddressChange)}: {m_config.UniqueIdentifier} ({m_config.ConnectionName}) {nameof(SettingsRestoreUtils)}.{nameof(SettingsRestoreUtils.Memento)}.{nameof(settingsMemento.NetMask)} is not a valid Ipv4 address ({settingsMemento.NetMask})");
                return;
            }
            // Address and mask are set together, so a change in either one reapplies both.
            if (Equals(m_currentIpSettings.UnvalidatedIpAddress, settingsMemento.IpAddress) && Equals(m_currentIpSettings.NetMask, settingsMemento.NetMask))
            {
                s_trace.Verbose($"{nameof(CheckForIpAddressChange)}: no need to update {m_config.UniqueIdentifier} ({m_config.ConnectionName}) ip settingss. Current ip address {settingsMemento.IpAddress} and mask {settingsMemento.NetMask} match the desired ones.");
                return;
            }
            s_trace.Information($"{nameof(CheckForIpAddressChange)} updating static IP for {m_config.UniqueIdentifier} ({m_config.ConnectionName}) with \"{settingsMemento.IpAddress} {settingsMemento.NetMask}\"");
            m_config.SetFixedMode(settingsMemento.IpAddress, settingsMemento.NetMask, true);
            SettingsWereRestored = true;
        }

        /// <summary>
        /// Determine if the current settings and the settings to restore match in respect to the gateway setting.
        /// Set the current settings to the desired ones if not.
        /// </summary>
        /// <param name="settingsMemento">The new settings values.</param>
        private void CheckForGatewayChange(SettingsRestoreUtils.Memento settingsMemento)
        {
            // An empty or malformed saved gateway leaves the current one untouched.
            if (!settingsMemento.GatewayAddress.ValidIpv4String())
            {
                s_trace.Warning($"{nameof(CheckForGatewayChange)}: {m_config.UniqueIdentifier} ({m_config.ConnectionName}) {nameof(SettingsRestoreUtils)}.{nameof(SettingsRestoreUtils.Memento)}.{nameof(settingsMemento.GatewayAddress)} is not a valid Ipv4 address ({settingsMemento.GatewayAddress})");
                return;
            }
            if (Equals(settingsMemento.GatewayAddress, m_currentIpSettings.Gateway))
            {
                s_trace.Verbose($"{nameof(CheckForGatewayChange)}: no need to update {m_config.UniqueIdentifier} ({m_config.ConnectionName}) gateway. Current gateway {m_currentIpSettings.Gateway} matches the desired one.");
                return;
            }

            s_trace.Information($"{nameof(CheckForGatewayChange)} setting Gateway for {m_config.UniqueIdentifier} ({m_config.ConnectionName}) with \"{settingsMemento.GatewayAddress}\"");

            if (settingsMemento.GatewayAddress.Equals(IPAddress.Any.ToString()))
            {
                m_config.SetFixedGateway(settingsMemento.IpAddress, true);
            }
            else
            {
                m_config.SetFixedGateway(settingsMemento.GatewayAddress, true);
            }
            SettingsWereRestored = true;
        }

        /// <summary>
        /// Determine if the current settings and the settings to restore match in respect to the DNS setting.
        /// Set the current settings to the desired ones if not.
        /// </summary>
        /// <param name="settingsMemento">The new settings values.</param>
        private void CheckForDnsChange(SettingsRestoreUtils.Memento settingsMemento)
        {
            // No saved DNS means nothing to restore, not a request to clear DNS.
            if (string.IsNullOrWhiteSpace(settingsMemento.DnsAddresses))
            {
                s_trace.Warning($"{nameof(CheckForDnsChange)}: {m_config.UniqueIdentifier} ({m_config.ConnectionName}) {nameof(SettingsRestoreUtils)}.{nameof(SettingsRestoreUtils.Memento)}.{nameof(settingsMemento.DnsAddresses)} is not null or empty ({settingsMemento.DnsAddresses})");
                return;
            }
            if (Equals(settingsMemento.DnsAddresses, m_currentIpSettings.DnsAddrs))
            {
                s_trace.Verbose($"{nameof(CheckForDnsChange)}: no need to update {m_config.UniqueIdentifier} ({m_config.ConnectionName}) dns address. Current dns address {m_currentIpSettings.DnsAddrs} matches the desired one.");
                return;
            }

            s_trace.Information($"{nameof(CheckForDnsChange)} setting DNS for {m_config.UniqueIdentifier} ({m_config.ConnectionName}) with \"{settingsMemento.DnsAddresses}\"");
            m_config.SetFixedDns(settingsMemento.DnsAddresses.Split(' '), true);
            SettingsWereRestored = true;
        }

        /// <summary>
        /// as per the general rule on the NIC control GUI, if the adapter nick name has changed,
        /// we save our existing settings to file again at startup, preserving the new connection name.
        /// </summary>
        /// <param name="settingsMemento"></param>
        private void CheckForAdapterNameChange(SettingsRestoreUtils.Memento settingsMemento)
        {
            // The memento's name is compared with the adapter's current one; a mismatch re-saves
            // so the file carries the new name.
            if (!Equals(settingsMemento.ConnectionName, m_config.ConnectionName))
            {
                s_trace.Information($"{nameof(CheckForAdapterNameChange)}: re-saving as the connection name for adapter {m_config.UniqueIdentifier} ({m_config.ConnectionName}) has changed from \"{m_lastFileMemento.ConnectionName}\" to \"{m_config.ConnectionName}\" since last settings save.");
                // Skipped when a restore step already changed the adapter, since the current
                // settings then differ from the file; m_lastFileMemento is not updated by this
                // save.
                if (!SettingsWereRestored)
                {
                    m_utils.SaveIpSettings(m_config.CurrentIpSettings);
                }
            }
        }
        #region Directly executed methods

        /// <summary>
        /// When IP settings are changed elsewhere (e.g. by the network control GUI) this is the method that then
        /// decides if any changes should be preserved in the settings file, then saves them if so
        /// </summary>
        private void OnIpSettingsChanged(object sender, IpSettingsChangeEventArgs e)
        {
            lock (m_lock)
            {
                // Only saves while the adapter is enabled and connected, so a cable pull or
                // disable does not overwrite the file with transient settings.
                if (SaveIpSettingsNeeded(e))
                {
                    s_trace.Information($"{nameof(OnIpSettingsChanged)}: saving new IP settings {e.NewIpSettings}");
                    m_lastFileMemento = m_utils.SaveIpSettings(e.NewIpSettings);
                }
            }
        }

        /// <summary>
        /// determine when to on the fly re=save changed settings
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private bool SaveIpSettingsNeeded(IpSettingsChangeEventArgs e)
        {
            var hwSettings = m_config.CurrentHwSettings;
            s_trace.Information($"{nameof(SaveIpSettingsNeeded)} called: hw settings {hwSettings}\n IP settings {e.NewIpSettings}");
            // Checks run in order and stop at the first false; the validity check only runs for an
            // actual change.
            return
                hwSettings.Enabled 
                && hwSettings.BoolMediaConnectionStatus 
                && SettingsChangedFromSaved(e.NewIpSettings) 
                && ValidIpAddressInformation(e.NewIpSettings);
        }

        /// <summary>
        /// determines if the IP settings from an IP settings change event differ from saved values
        /// </summary>
        /// <param name="newIpSettings"></param>
        /// <returns></returns>
        private bool SettingsChangedFromSaved(IpSettings newIpSettings)
        {
            bool changed;
            if (m_lastFileMemento != null)
            {
                // In DHCP mode only a switch between modes counts; address fields are ignored.
                if (newIpSettings.DhcpMode)
                {
                    changed = !m_lastFileMemento.DhcpMode;
                }
                else 
                {
                    if (m_lastFileMemento.DhcpMode)
                    {
                        changed = true;
                    }
                    else
                    {
                        // Plain string compare, so a different DNS order or spacing counts as a
                        // change.
                        changed =
                            newIpSettings.IpAddr != m_lastFileMemento.IpAddress
                            || newIpSettings.NetMask != m_lastFileMemento.NetMask
                            || newIpSettings.DnsAddrs != m_lastFileMemento.DnsAddresses
                            || newIpSettings.Gateway != m_lastFileMemento.GatewayAddress;
                    }
                }
            }
            else
            {
                changed = true;
            }

            s_trace.Information($"{nameof(SettingsChangedFromSaved)} returns {changed}");
            return changed;
        }

        /// <summary>
        /// Determines if the IP address information is valid. False if there are not IP address change are detected.
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        private bool ValidIpAddressInformation(IpSettings settings)
        {
            if (settings.StaticMode())
            {
                // Several addresses on one static adapter cannot be held in one memento, so
                // nothing is saved.
                if (settings.HasMultipleIpAddresses)
                {
                    s_trace.Warning($"{nameof(ValidIpAddressInformation)}: not saving data for {m_config.UniqueIdentifier}({m_config.ConnectionName}) as multiple address condition was detected.");
                    return false;
                }

                if (settings.IpAddr.StartsWith(ApipaIpAddressRoot))
                {
                    s_trace.Information($"{nameof(ValidIpAddressInformation)}: an APIPA address {settings.IpAddr} was detected for {m_config.UniqueIdentifier}({m_config.ConnectionName})");
                }

                var isValidAddress = IpAddressUtils.IsLegalAdapterIpv4Address(settings.IpAddr);
                if (!isValidAddress)
                {
                    s_trace.Warning($"{nameof(ValidIpAddressInformation)}: not saving data for {m_config.UniqueIdentifier}({m_config.ConnectionName}) as invalid address {settings.IpAddr} was detected.");
                }

                return isValidAddress;
            }
            // DHCP settings are always valid here; their address fields are not stored.
            return true;
        }
        #endregion

        #region Public methods

        /// <summary>
        /// First step in restorer setup. This restorer needs settings restore utilities to continue its duty.
        /// NOTE that this object restores the <see cref="SettingsRestore"/> utility, 
        /// and if we restore based on the settings in the settings memento, as we attempt
        /// to restore here, it then also immediately saves the settings (into the restore
        /// utility), thus "restoring" them.
        /// </summary>
        public void SetSettingsRestoreUtils(AdapterConfig ac)
        {
            // A second call is ignored, so the first adapter bound stays for this instance's life.
            if (m_utils != null) return;

            lock (m_lock)
            {
                // The connection name is fixed here; later saves write this name even if the
                // adapter is renamed.
                m_utils = new SettingsRestoreUtils(ac.UniqueIdentifier, ac.ConnectionName);
                m_config = ac;
            }
        }

        /// <summary>
        /// attempt to restore adapter settings from settings file, or otherwise create settings file
        /// </summary>
        public bool TryRestore()
        {
            // Counts every call, including early returns, and feeds the backoff check below.
            m_tryRestoreThreadCount++;

            if (m_utils == null)
            {
                s_trace.Error($"{nameof(TryRestore)}: setting restore utils is null");
                // Marked attempted so later calls stop at the already-attempted check and never
                // retry.
                m_restoreAttempted = true; // an error is not likely to clear without a restart of the service
                return true;
            }

            if (m_config == null)
            {
                s_trace.Error($"{nameof(TryRestore)}: adapter configuration is null");
                m_restoreAttempted = true;
                return true;
            }

            if (m_restoreAttempted)
            {
                s_trace.Warning($"{nameof(TryRestore)} for {m_config.UniqueIdentifier} ({m_config.ConnectionName}) already attempted.");
                return true;
            }

            // An unavailable adapter returns false only when backoff does not throttle; otherwise
            // it falls through to the check below, which also returns false.
            if (!m_config.AvailableForUse && !ExpBackoffThrottler.ShouldThrottle(m_tryRestoreThreadCount))
            {
                s_trace.Error($"{nameof(TryRestore)}: Adapter {m_config.UniqueIdentifier} ({m_config.ConnectionName}) not available, the restore operation is not possible.");
                return false;
            }

            // The attempt is marked before the work, so an exception inside still counts as the
            // one restore and is not retried.
            if (m_config.AvailableForUse && m_config.IpEnabled && m_config.MediaConnected)
            {
                m_restoreAttempted = true;

                try
                {
                    lock (m_lock)
                    {
                        // Read before loading the file, so every comparison uses the adapter state
                        // before any restore step.
                        m_currentIpSettings = m_config.CurrentIpSettings;

                        // try to restore the adapter settings from file
                        m_lastFileMemento = m_utils.LoadIpSettings();

                        // if the file is there, restore everything from its content  
                        if (m_lastFileMemento != null)
                        {
                            s_trace.Information($"{nameof(TryRestore)} called for {m_config.ConnectionName}");

                            // restore settings if needed
                            RestoreFromAnyChangedSettings(m_lastFileMemento);

                            // re-save if adapter name (connection name) has changed since last save
                            // the connection name can change e.g. while the service is stopped, or on gateway discovery failure. See SH-21520
                            CheckForAdapterNameChange(m_lastFileMemento);
                            s_trace.Information($"{nameof(TryRestore)}: attempt to restore {m_config.UniqueIdentifier}({m_config.ConnectionName}) was successful");
                        }
                        else // one more situation to handle - post this app's install, first startup - no settings will be there as it were not restored yet, but we want to restore.
                        {
                            s_trace.Information($"{nameof(TryRestore)}: no saved settings for {m_config.UniqueIdentifier} ({m_config.ConnectionName}). New settings file created and saved");
                            // Saves the current state so the next startup has something to
                            // restore; m_lastFileMemento stays null, so the first valid change
                            // event saves again.
                            m_utils.SaveIpSettings(m_config.CurrentIpSettings);
                        }
                    }
                }
                catch (Exception e)
                {
                    s_trace.Error($"Adapter check and restore threw {e}");
                }
                finally
                {
                    // whether restore has run to completion or not, this method should now subscribe to changes in ipsettings
                    m_config.IpSettingsChanged += OnIpSettingsChanged;
                }
                // True for a handled attempt even when it threw; the caller should not retry.
                return true;
            }
            s_trace.Verbose($"{nameof(TryRestore)}: Adapter {m_config.UniqueIdentifier} ({m_config.ConnectionName}) available, but IPEnable={m_config.IpEnabled}, MediaConnected={m_config.MediaConnected}");
            // False tells the caller to try again later, e.g. once media is connected.
            return false;
        }
        #endregion
    }
}

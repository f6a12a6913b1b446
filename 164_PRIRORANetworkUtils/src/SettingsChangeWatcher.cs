/*
 * Keeps registered adapter receivers keyed by GUID and rechecks them whenever Windows reports an
 * address or availability change, or when a caller forces a check. Each check reads hardware state
 * through a WMI query and IP state through NetworkInterface. It compares each with the receiver's
 * current values, logs the fields that differ, and pushes the new object to the receiver. Both
 * passes run under one lock shared with AddChangeReceiver, so registration and checks never
 * interleave. Each pass catches and logs its own exceptions, so a failure in the hardware pass
 * does not stop the IP pass.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using diag = System.Diagnostics;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkUtils
{
    // It will attempt to check for settings under 2 scenarios:
    // 1) the Windows "NetworkAddressChanged" event fires
    // 2) We execute its "ForceCheckForSettingsChanges" method
    public class SettingsChangeWatcher : Singleton<SettingsChangeWatcher>
    {
        /// <summary>
        /// Shared by every instance. It logs at Information level, so the per-field change messages
        /// appear while the Verbose timing messages do not.
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("SettingsChangeWatcher", diag.SourceLevels.Information);
        private const string ConfigQueryStr = @"SELECT * FROM Win32_NetworkAdapterConfiguration";
        /// <summary>
        /// Queries every physical adapter without a GUID filter. Adapters are then matched to
        /// receivers by looking up each result's GUID in m_receivers.
        /// </summary>
        private const string AllNetworkInterfacesQueryStr = @"SELECT * FROM Win32_NetworkAdapter WHERE PhysicalAdapter=""True""";
        /// <summary>
        /// Keyed by GuidStr. The same key is looked up with the WMI GUID and with
        /// NetworkInterface.Id, so both passes only match when those strings are in the same format
        /// as GuidStr.
        /// </summary>
        private readonly Dictionary<string, IAdapterChangeReceiver> m_receivers;
        private readonly NetworkInterfaceUtils m_ifUtils = new NetworkInterfaceUtils();
        /// <summary>
        /// Guards m_receivers and serializes check passes between the event threads and the
        /// forced-check task.
        /// </summary>
        private readonly object m_lock = new object();

        public SettingsChangeWatcher()
        {
            m_receivers = new Dictionary<string, IAdapterChangeReceiver>();
            // The handlers are attached in the constructor and run the checks on whichever thread
            // raises the event.
            NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
            // also check for when network is available/not available
            NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
        }

        /// <summary>
        /// A duplicate GUID is logged and rejected, and the first receiver stays registered. A null
        /// receiver throws when GuidStr is read.
        /// </summary>
        public void AddChangeReceiver( IAdapterChangeReceiver receiver )
        {
            lock(m_lock)
            {
                if (!m_receivers.ContainsKey( receiver.GuidStr ))
                {
                    m_receivers.Add( receiver.GuidStr, receiver );
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "Cannot add duplicate adapter with GUID {0}", receiver.GuidStr);
                }
            }
        }

        // public callers can execute this method to force us to check for setting changes
        public void ForceCheckForSettingsChanges()
        {
            // Returns at once. The check runs on a pool thread with its own debug name and
            // exception policy.
            Task.Run( () =>
                {
                    try
                    {
                        ThreadManager.AddAndSetDebugName("Force Check Network Adapter Settings Change");
                        this.CheckForSettingsChanges();
                    }
                    catch (Exception ex)
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0, "ForceCheckForSettingsChanges: Exception: {0}", ex);
                        if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                            throw;
                    }
                    finally
                    {
                        ThreadManager.ClearDebugName();
                    }
                } );
        }


        // Windows call back when the network availability changes
        private void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            // Runs the check synchronously on the notifying thread. Both passes catch their own
            // exceptions, so the debug name is cleared afterwards.
            ThreadManager.AddAndSetDebugName("Network Adapter Availability Change");
            
            s_trace.TraceEvent(TraceEventType.Information, 0, "OnNetworkAvailabilityChanged available={0}", e.IsAvailable);
            this.CheckForSettingsChanges();

            ThreadManager.ClearDebugName();
        }

        // Windows callback when the network address settings change (for any or all network cards
        private void OnNetworkAddressChanged(object sender, EventArgs eventArgs)
        {
            // Handled the same way as an availability change: one full hardware-plus-IP check, run
            // synchronously.
            ThreadManager.AddAndSetDebugName("Network Adapter Settings Change");
            
            s_trace.TraceEvent(TraceEventType.Verbose, 0, "OnNetworkAddressChanged");
            this.CheckForSettingsChanges();

            ThreadManager.ClearDebugName();
        }

        // Under the hood, this class handles changes to the Hardware Settings and to the 
        // IP Settings separately, but with this method it hides that from clients so
        // that clients think we only have "IpSettings"
        private void CheckForSettingsChanges()
        {
            // Holds the lock across both passes, so one check runs at a time and the hardware pass
            // always comes before the IP pass.
            lock(m_lock)
            {
                this.CheckForAdapterHardwareChanges();
                this.CheckForAdapterIpSettingsChanges();
            }
        }

        private void CheckForAdapterHardwareChanges()
        {
            try
            {
                // Environment.TickCount is in milliseconds. The difference logged below gives the
                // elapsed time even if the counter wraps.
                int start = Environment.TickCount;
                // Targets the local machine's root\cimv2 namespace, where the Win32_NetworkAdapter
                // class is found.
                ManagementScope ms = new ManagementScope(@"\\.\ROOT\cimv2");
                // Skips the WMI query once shutdown has begun. The timing line below is still
                // logged.
                if (!LifetimeManagement.ApplicationHasBegunShuttingDown)
                {
                    using (ManagementObjectSearcher query = new ManagementObjectSearcher(ms, new ObjectQuery(AllNetworkInterfacesQueryStr)))
                    {
                        foreach (ManagementBaseObject adapter in query.Get())
                        {
                            string guid = AdapterWmiUtils.GetGuidStr( adapter );
                            IAdapterChangeReceiver r = null;
                            // Adapters without a registered receiver are ignored.
                            if (m_receivers.TryGetValue( guid, out r ))
                            {
                                s_trace.TraceEvent(TraceEventType.Verbose, 0, @"Got guid = {0} for adapter id {1}", r.GuidStr, r.Id);
                                HwSettings hwSettings = AdapterWmiUtils.GetHwSettings(adapter);
                                CheckHwSettingsChanged(r, hwSettings);
                            }
                        }
                    }
                }
                s_trace.TraceEvent(TraceEventType.Verbose, 0, "CheckForAdapterHardwareChanges took {0}", Environment.TickCount - start);
            }
            catch (Exception ex)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "CheckForAdapterHardwareChanges: Exception {0}", ex);
            }
        }

        private void CheckForAdapterIpSettingsChanges()
        {
            try
            {
                int start = Environment.TickCount;

                // Scans every interface the system reports and processes only those whose Id is
                // registered as a receiver key.
                foreach (NetworkInterface iface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (m_receivers.ContainsKey( iface.Id ))
                    {
                        s_trace.TraceEvent(TraceEventType.Verbose, 0, "Checking IP settings for \"{0} {1}\"", iface.Name, iface.Description);
                        IpSettings ipSettings = m_ifUtils.GetIpSettings( iface );
                        // When IP settings cannot be read, the failure is logged and the receiver
                        // is not notified.
                        if (null != ipSettings)
                        {
                            // The indexer cannot throw here, because ContainsKey was just checked
                            // while m_lock is held.
                            CheckIpSettingsChanged( m_receivers[iface.Id], ipSettings );
                        }
                        else
                        {
                            s_trace.TraceEvent(TraceEventType.Error, 0, "CheckForAdapterIpSettingsChanges: Could not get IP settings for {0}", iface.Name);
                        }
                    }
                }
                s_trace.TraceEvent(TraceEventType.Verbose, 0, "CheckForAdapterIpSettingsChanges took {0}", Environment.TickCount - start);
            }
            catch (Exception ex)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "CheckForAdapterIpSettingsChanges: Exception {0}", ex);
            }
        }

        private void CheckHwSettingsChanged(IAdapterChangeReceiver adapter, HwSettings newHwSettings)
        {
            HwSettings settings = adapter.CurrentHwSettings;
            // HwSettings.Equals decides whether anything changed. The field checks below only
            // choose what to log, and the receiver always gets the whole new object.
            if (!newHwSettings.Equals(settings))
            {
                s_trace.TraceEvent( TraceEventType.Information, 0, "HwChange change detected for {0}", newHwSettings.NetConnectionId);

                if (newHwSettings.Enabled != settings.Enabled)
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0, "Adapter '{0}' Enabled change from \"{1}\" to \"{2}\"", adapter.Id, settings.Enabled, newHwSettings.Enabled);
                }
                if (newHwSettings.MediaConnectionStatus != settings.MediaConnectionStatus)
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0, "Adapter '{0}' media state change from \"{1}\" to \"{2}\"", adapter.Id, ConnStatusEx.GetUserDescription(settings.MediaConnectionStatus), ConnStatusEx.GetUserDescription(newHwSettings.MediaConnectionStatus));
                }
                if (newHwSettings.LastErrorCode != settings.LastErrorCode)
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0, "Adapter '{0}' last error code change from \"{1}\" to \"{2}\"", adapter.Id, settings.LastErrorCode, newHwSettings.LastErrorCode);
                }
                if (newHwSettings.ConfigManagerErrCode != settings.ConfigManagerErrCode)
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0, "Adapter '{0}' config manager error code change from \"{1}\" to \"{2}\"", adapter.Id, settings.ConfigManagerErrCode, newHwSettings.ConfigManagerErrCode);
                }
                if (newHwSettings.ErrorDescription != settings.ErrorDescription)
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0, "Adapter '{0}' last error description change from \"{1}\" to \"{2}\"", adapter.Id, settings.ErrorDescription, newHwSettings.ErrorDescription);
                }
                // Called while m_lock is held. A receiver that calls AddChangeReceiver on this
                // same thread re-enters the lock, while other threads wait until the check
                // finishes.
                adapter.HardwareSettingsChanged(newHwSettings);
            }
        }

        private void CheckIpSettingsChanged(IAdapterChangeReceiver adapter, IpSettings newIpSettings)
        {
            IpSettings settings = adapter.CurrentIpSettings;
            // IpSettings.Equals decides whether the receiver is notified. The checks below only
            // log the fields that differ.
            if (!newIpSettings.Equals(settings))
            {
                s_trace.TraceEvent( TraceEventType.Information, 0, "CheckIpSettingsChanged: change detected for {0} old=\"{1}\" new=\"{2}\"", adapter.Id, settings, newIpSettings);
                if (newIpSettings.IpEnabled != settings.IpEnabled)
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0, "Adapter '{0}' IP Enabled change from \"{1}\" to \"{2}\"", adapter.Id, settings.IpEnabled, newIpSettings.IpEnabled);
                }
                if (newIpSettings.UnvalidatedIpAddress != settings.UnvalidatedIpAddress)
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0, "Adapter '{0}' IP address change from \"{1}\" to \"{2}\"", adapter.Id, settings.UnvalidatedIpAddress, newIpSettings.UnvalidatedIpAddress);
                }
                if (newIpSettings.NetMask != settings.NetMask)
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0, "Adapter '{0}' IP netmask change from \"{1}\" to \"{2}\"", adapter.Id, settings.NetMask, newIpSettings.NetMask);
                }
                if (newIpSettings.DnsAddrs != settings.DnsAddrs)
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0, "Adapter '{0}' IP DNS addrs change from \"{1}\" to \"{2}\"", adapter.Id, settings.DnsAddrs, newIpSettings.DnsAddrs);
                }
                if (newIpSettings.Gateway != settings.Gateway)
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0, "Adapter '{0}' IP gateway change from \"{1}\" to \"{2}\"", adapter.Id, settings.Gateway, newIpSettings.Gateway);
                }
                if (newIpSettings.DhcpMode != settings.DhcpMode)
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0, "Adapter '{0}' DHCP mode change from \"{1}\" to \"{2}\"", adapter.Id, settings.DhcpMode, newIpSettings.DhcpMode);
                }
                // Like the hardware path, this runs under m_lock with the full new settings
                // object.
                adapter.IpSettingsChanged(newIpSettings);
            }
        }
    }
}

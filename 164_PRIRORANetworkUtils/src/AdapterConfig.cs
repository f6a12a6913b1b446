using System;
using System.Diagnostics;
using System.Management;
using System.Net;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkUtils
{
    /// <summary>
    /// Allow control over an adapter for DHCP or static IP and handle events from
    /// external modifications of its parameters.
    /// Validates all IP addresses to prevent an incorrect address from being assigned and
    /// triggering a critical error in the UnitControl.
    /// </summary>
    public class AdapterConfig : IAdapterChangeReceiver
    {
        #region Private constants
        /// <summary>
        /// Used in FixAdapterStatus: five repair attempts are allowed, and the sixth call gives up.
        /// </summary>
        const int MaxInitAttempts = 5;
        #endregion

        #region Private attributes
        readonly object m_settingsChangeLock = new object();
        readonly object m_hwChangeLock = new object();
        readonly object m_availChangeLock = new object();
        private readonly NetworkInterfaceUtils m_interfaceUtils = new NetworkInterfaceUtils();
        private AdapterWmiConfig m_adapterWmiConfig;
        private ManagementObject m_adapterManagementObject;
        private readonly string m_defaultAdapterIpAddress;
        /// <summary>
        /// Last (most widely) validated IP settings for this adapter
        /// </summary>
        private IpSettings m_currentIpSettings;
        private HwSettings m_currentHwSettings;
        private int m_numberOfInitAttempts;

        /// <summary>
        /// Subnet clash IP settings (when not null it is the last known clashing
        /// setting, even if it has now been clarified as not clashing
        /// </summary>
        private IpSettings m_subnetClashingIpSettings;
        #endregion

        #region Constructor
        /// <summary>
        /// Construct an instance to configure the specified adapter.
        /// </summary>
        /// <param name="id">Type of adapter</param>
        public AdapterConfig(NetAdapterId id)
        {
            Id = id;
            // The default address stands in wherever a reported address is illegal. Lan gets
            // loopback, and every other adapter gets 0.0.0.0.
            m_defaultAdapterIpAddress = id == NetAdapterId.Lan
                                            ? IPAddress.Loopback.ToString()
                                            : "0.0.0.0";
            m_currentHwSettings = new HwSettings();
            m_currentIpSettings = new IpSettings(m_defaultAdapterIpAddress);
        }
        #endregion

        #region Private Properties, events etc.
        private static readonly SeverityTraceSource s_trace =
            new SeverityTraceSource("AdapterConfig", SourceLevels.Information);

        event EventHandler<HwSettingsChangeEventArgs> m_hwSettingsChanged;

        event EventHandler<AdapterAvailabilityEventArgs> m_availabilityChanged;

        #endregion

        #region External call interfaces (Events and methods)

        /// <summary>
        /// Fires when the IP address of this interface changes
        /// </summary>
        public event EventHandler<IpAddressChangeEventArgs> IpAddressChanged;

        /// <summary>
        /// Event fires when hardware settings are changed
        /// </summary>
        public event EventHandler<HwSettingsChangeEventArgs> HwSettingsChanged
        {
            add
            {
                // The handler is added and fired under the same lock as UpdateHwSettings' swap. A
                // new subscriber therefore gets the current settings at once and cannot miss a
                // change made between adding the handler and that first call.
                lock (m_hwChangeLock)
                {
                    m_hwSettingsChanged += value; 
                    CallHwSettingsChanged(CurrentHwSettings);
                }
            }
            remove
            {
                lock (m_hwChangeLock)
                {
                    m_hwSettingsChanged -= value;
                }
            }
        }

        public event EventHandler<AdapterAvailabilityEventArgs> AvailabilityChanged
        {
            add
            {
                lock (m_availChangeLock)
                {
                    m_availabilityChanged += value;
                    // A subscriber added after initialisation would never see the one-time
                    // availability event. It gets the event here instead, under the lock that
                    // CheckForCorrectHardwareInitialisation fires under, so it cannot get both
                    // calls or neither.
                    if (AvailableForUse && value != null)
                    {
                        // Already initialised - calling immediately
                        value(this, new AdapterAvailabilityEventArgs(AvailableForUse));
                    }
                }
            }
            remove
            {
                lock (m_availChangeLock)
                {
                    m_availabilityChanged -= value;
                }
            }
        }

        /// <summary>
        /// Fires when the user programmable IP settings are changed for this adapter
        /// </summary>
        public event EventHandler<IpSettingsChangeEventArgs> IpSettingsChanged;

        /// <summary>
        /// Fires when a requested setting change could not be made
        /// </summary>
        public event EventHandler UserSettingsError;

        /// <summary>
        /// Fires when a non-repairable device setup has been detected
        /// This is a bad situation. The "IsFullyFunctioning" on the containing object
        /// will be false and "HasCriticalSettingsError" on this adapter object will be true
        /// and a user message will be set with the problem.
        /// The U2 Service will put up a message until a reboot has been exhausted.
        /// </summary>
        public event EventHandler AdapterSettingsError;

        /// <summary>
        /// Fires when the subnet clashing status of the adapter changes
        /// </summary>
        public event EventHandler IpSubnetIsClashingChange;


        /// <summary>
        /// ID of the adapter
        /// </summary>
        public NetAdapterId Id { get; private set; }

        /// <summary>
        /// The OS assigned GUID string for this adapter
        /// </summary>
        public string GuidStr { get; private set; }

        /// <summary>
        /// State of hardware detection for this adapter
        /// </summary>
        public InitState State { get; private set; }

        /// <summary>
        /// Is the hardware detected for this adapter ?
        /// </summary>
        public bool HardwareDetected
        {
            get
            {
                return State != InitState.HardwareNotDetected;
            }
        }

        /// <summary>
        /// Is this adapter being initialised at the moment?
        /// </summary>
        public bool Initialising
        {
            get { return State==InitState.DetectedAndInitialising; }
        }

        /// <summary>
        /// Is this adapter configured and available for use
        /// </summary>
        public bool AvailableForUse
        {
            get { return State == InitState.InitialisedOk; }
        }

        /// <summary>
        /// The name of the configured network connection (e.g. "Local Area Connection 4")
        /// </summary>
        public string ConnectionName
        {
            get { return CurrentHwSettings.NetConnectionId; }
        }

        /// <summary>
        /// The human readable hardware name (e.g. "Realtek PCIe GBE Family Controller")
        /// </summary>
        public string HardwareName
        {
            get { return CurrentHwSettings.Description; }
        }

        /// <summary>
        /// The internal Windows PnP id (e.g. "PCI\VEN_10EC&DEV_8168&SUBSYS_84311043&REV_09\4&11E58941&0&00E0")
        /// </summary>
        public string PnpDeviceId
        {
            get { return CurrentHwSettings.PnpDeviceId; }
        }

        /// <summary>
        /// Timestamp when device was ready for use 
        /// </summary>
        public DateTime? DeviceAvailTimeStamp { get; private set; }

        /// <summary>
        /// Currently active IP settings in use for this adapter
        /// </summary>
        public IpSettings CurrentIpSettings
        {
            get
            {
                // Return a copy of the settings to prevent external changes
                lock (m_settingsChangeLock)
                {
                    // Callers get a copy. Changing it does not affect m_currentIpSettings, which
                    // is only replaced, never changed in place.
                    return new IpSettings(m_currentIpSettings);
                }
            }
        }

        /// <summary>
        /// Currently known hardware settings in use for this adapter
        /// </summary>
        public HwSettings CurrentHwSettings
        {
            get
            {
                // Return a copy of the settings to prevent external changes
                lock (m_hwChangeLock)
                {
                    return new HwSettings(m_currentHwSettings);
                }
            }
        }

        /// <summary>
        /// Last UI setting error string - denotes a problem the user has caused
        /// and only requires the user to reconfigure
        /// (use may be "IP address already in use")
        /// </summary>
        public string LastUISettingErrorStr { get; private set; }

        /// <summary>
        /// Last logical adapter setting error string - denotes a problem the user 
        /// has caused OR a problem with the operating system (use may be
        /// "The IP Address or Subnet Mask provided are invalid. One or both arguments might be
        /// NULL; the IP Address might be invalid (such as the broadcast address)")
        /// </summary>
        public string LastOperatingSystemSettingsErrorStr { get; private set; }

        /// <summary>
        /// Last subnet clash status as a string
        /// </summary>
        public string IpSubnetClashErrorStr { get; private set; }

        /// <summary>
        /// Is there a critical error in the adapter settings
        /// </summary>
        public bool HasCriticalSettingsError { get; private set; }

        /// <summary>
        /// Are the subnets on two adapters of this ones type causing IP traffic to go to
        /// an inappropriate adapter?
        /// </summary>
        public bool IpSubnetIsClashing { get; private set; }

        /// <summary>
        /// Is this adapter in the process of restarting ?
        /// </summary>
        public bool IsRestarting { get { return m_adapterWmiConfig.IsRestarting; } }


        /// <summary>
        /// Is this interface enabled? (enable/disable switch, not power state)
        /// </summary>
        public bool Enabled { get { return CurrentHwSettings.Enabled; } }

        /// <summary>
        /// Has Media sense detected a connection?
        /// </summary>
        public bool MediaConnected { get { return CurrentHwSettings.BoolMediaConnectionStatus; } }

        /// <summary>
        /// MAC address of this adapter
        /// </summary>
        public string MacAddress { get { return CurrentHwSettings.MacAddress; } }

        /// <summary>
        /// Is IP enabled on this adapter? (nifty feature of Windows that you can turn
        /// IP off independently of the hardware)
        /// </summary>
        public bool IpEnabled { get { return CurrentIpSettings.IpEnabled; } }

        /// <summary>
        /// The IP address
        /// </summary>
        public string IpAddress { get { return CurrentIpSettings.IpAddr; } }

        /// <summary>
        /// The subnet mask
        /// </summary>
        public string SubNetmask { get { return CurrentIpSettings.NetMask; } }

        /// <summary>
        /// The comma separated DNS addresses  (if any)
        /// </summary>
        public string DnsAddresses { get { return CurrentIpSettings.DnsAddrs; } }

        /// <summary>
        /// The gateway address (if any)
        /// </summary>
        public string Gateway { get { return CurrentIpSettings.Gateway; } }

        /// <summary>
        /// Is this adapter in DHCP mode (otherwise it's "fixed")?
        /// </summary>
        public bool DhcpMode { get { return CurrentIpSettings.DhcpMode; } }


        /// <summary>
        /// Used by the factory to indicate the class has been detected and it should
        /// use the detected guid to get settings from the hardware.
        /// </summary>
        /// <param name="guidStr">is the GUID of the interface</param>
        /// <param name="mObject">is a pre-initialised management object instance</param>
        public void InitialiseFromDetectedGuid(String guidStr, ManagementObject mObject)
        {
            s_trace.TraceEvent(TraceEventType.Verbose, 0, "InitialiseFromDetectedGuid called for adapter {0}", Id);
            // State is set before m_adapterWmiConfig exists. A HardwareDetected reader can
            // therefore see true while IsRestarting and the setter methods would still hit a null
            // config.
            State = InitState.DetectedAndInitialising;
           
            m_adapterManagementObject = mObject;

            // so we over-write the settings
            lock (m_settingsChangeLock)
            {
                lock (m_hwChangeLock)
                {
                    GuidStr = guidStr;
                    m_adapterWmiConfig = new AdapterWmiConfig(GuidStr, Id, s_trace);
                }
            }
        }

        /// <summary>
        /// Is this adapter ready to use?
        /// </summary>
        public void CheckAvailabilityStatus(bool shouldTryToFixBadStatus)
        {
            s_trace.TraceEvent(TraceEventType.Verbose, 0, "CheckAvailabilityStatus called for adapter {0}", Id);
            // A null config means InitialiseFromDetectedGuid has not run. The call is only logged
            // and returns without changing anything.
            if (m_adapterWmiConfig != null)
            {
                try
                {
                    // Refreshing re-reads the WMI object. If it failed and was cleared, it is
                    // refetched on the next call.
                    RefreshAdapterManagementObject();
                    var wmiHwSettings = m_adapterWmiConfig.GetHwSettings(m_adapterManagementObject);

                    // Only the identity fields are copied. The error code, availability and media
                    // status in wmiHwSettings are used below for the decision but are not stored
                    // here. The assignment is made under m_hwChangeLock.
                    lock (m_hwChangeLock)
                    {
                        m_currentHwSettings = new HwSettings(m_currentHwSettings)
                            {
                                    NetConnectionId = wmiHwSettings.NetConnectionId,
                                    Description = wmiHwSettings.Description,
                                    PnpDeviceId = wmiHwSettings.PnpDeviceId,
                                    MacAddress = wmiHwSettings.MacAddress,
                            };
                    }

                    s_trace.TraceEvent(TraceEventType.Verbose, 0, "CheckAvailabilityStatus got device info: {0}", wmiHwSettings);

                    // Once the adapter is InitialisedOk, later calls only refresh the identity
                    // fields. Repair and validation never run again.
                    if (State != InitState.InitialisedOk)
                    {
                        if (!CheckForCorrectHardwareInitialisation(wmiHwSettings))
                        {
                            if (shouldTryToFixBadStatus)
                            {
                                FixAdapterStatus(wmiHwSettings);
                            }
                        }
                        else
                        {
                            // Adapter is ready to use, so get the current adapter
                            // configuration and monitor for changes from outside
                            ValidateSettings();
                        }
                    }
                }
                catch (Exception exception)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "CheckAvailabilityStatus exception {0}", exception);
                }
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Error, 0,
                                   "CheckAvailabilityStatus: the hardware for \"{0}\" is not detected yet!",
                                   Id);
            }
        }

        /// <summary>
        /// Allow registration for IP address changes
        /// </summary>
        /// <param name="args">The method to be called when there is an IP address change
        /// to the adapter</param>
        /// <returns>Returns the last known IP address</returns>
        public string RegisterForIpAddressChanges(EventHandler<IpAddressChangeEventArgs> args)
        {
            lock (m_settingsChangeLock)
            {
                // Subscribing and reading the address happen under one lock. UpdateIpSettings
                // swaps the settings under the same lock, so the returned address is the one in
                // place when the handler was added.
                IpAddressChanged += args;
                return IpAddress;
            }
        }


        /// <summary>
        ///  Change the enabled state of the device and windows componentry
        /// </summary>
        public void SetAdapterEnabled(bool enabled)
        {
            try
            {
                m_adapterWmiConfig.SetAdapterEnabled(enabled);
            }
            catch (Exception exception)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0,
                                   "SetAdapterEnabled adapter {0}: exception {1}", Id, exception);
            }
        }


        /// <summary>
        /// Change the DHCP/Fixed mode of the adapter
        /// </summary>
        public void SetDhcpMode()
        {
            lock (m_settingsChangeLock)
            {
                // The adapter is already in DHCP mode, so there is nothing to do and no restart is
                // made.
                if (DhcpMode)
                {
                    return;
                }
                try
                {
                    // The gateway is pinned to the current address before switching. The return
                    // value is ignored, so a failed gateway set does not stop the mode change.
                    m_adapterWmiConfig.SetFixedGateway(IpAddress);
                    if (!m_adapterWmiConfig.SetDhcpMode())
                    {
                        ReportError("Failed to set DHCP mode");
                    }
                    else
                    {
                        // Setting mode does not fire WMI events so we must reboot the device
                        m_adapterWmiConfig.Restart();
                    }
                }
                catch (Exception exception)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0,
                                       "SetDhcpMode adapter {0}: exception {1}", Id, exception);
                    ReportError("Failed to set DHCP mode");
                }
            }
        }
        
        /// <summary>
        /// Set the adapter to fixed mode with an IP address and netmask
        /// </summary>
        /// <param name="ipAddress">IP address for the adapter</param>
        /// <param name="netMask">Net mask for the network (if the IPAddress is suitable for a class)</param>
        /// <remarks>
        /// If the IP or Subnet mask are not supplied they will be given values based on the IP address provided
        /// </remarks>
        public void SetFixedMode(string ipAddress=null, string netMask=null)
        {
            lock (m_settingsChangeLock)
            {
                try
                {
                    s_trace.TraceEvent(TraceEventType.Verbose, 0,
                                       "SetFixedMode on adapter {0} with IP={1} mask={2}",
                                       Id, 
                                       (!String.IsNullOrWhiteSpace(ipAddress) ? ipAddress : "null"),
                                       (!String.IsNullOrWhiteSpace(netMask) ? netMask : "null"));
                    // Null or blank arguments are passed through as they are, and the WMI layer
                    // fills them in.
                    if (!m_adapterWmiConfig.SetFixedMode(ipAddress, netMask))
                    {
                        ReportError("Failed to set Fixed mode");
                    }
                    else
                    {
                        // Force a action before WMI timer fires if the settings have changed.
                        // That way critical IP address changes get noticed sooner than the antennae
                        // + DSPs we have in the production system :-)
                        Singleton<SettingsChangeWatcher>.Instance.ForceCheckForSettingsChanges();
                    }
                }
                catch (Exception exception)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0,
                                       "SetFixedMode adapter {0}: exception {1}", Id, exception);
                    ReportError("Failed to set Fixed mode");
                }
            }
        }


        /// <summary>
        ///  Set a fixed IP address without altering the mode this adapter is in
        /// </summary>
        /// <param name="ipAddr">The IP address to set</param>
        public void SetFixedIpAddress(string ipAddr)
        {
            lock (m_settingsChangeLock)
            {
                // The lock is re-entrant. Taking it here keeps the read of SubNetmask and the
                // write in one atomic step, so a concurrent change cannot pair a new address with
                // a stale mask.
                SetFixedMode(ipAddr, SubNetmask);
            }
        }

        /// <summary>
        ///  Set a fixed net mask address without altering the mode this adapter is in
        ///  or the existing IP address
        /// </summary>
        /// <param name="netMaskAddr">The sub net mask address to set</param>
        public void SetFixedNetmask(string netMaskAddr)
        {
            lock (m_settingsChangeLock)
            {
                // The current address is read under the same lock as the mask write, so the pair
                // cannot come from two different settings snapshots.
                SetFixedMode(IpAddress, netMaskAddr);
            }
        }

        
        /// <summary>
        /// Clear the gateway
        /// </summary>
        public void ClearGateway()
        {
            lock (m_settingsChangeLock)
            {
                // In DHCP mode this does nothing, because the gateway is assigned by DHCP.
                if (!DhcpMode)
                {
                    // Fix gateway at this address so we don't break the system
                    // by accidental removal of the last known gateway on a LAN
                    SetFixedGateway(IpAddress);
                }
            }
        }

        /// <summary>
        /// Set a specific gateway IP address,
        /// </summary>
        /// <param name="gatewayAddr">The address to set or null to clear it.</param>
        /// <remarks>
        /// If the address is null, the empty string, or it falls in the
        /// 0.x.x.x address range then the IP address of the adatper is always used
        /// </remarks>
        public void SetFixedGateway(string gatewayAddr)
        {
            lock (m_settingsChangeLock)
            {
                if (String.IsNullOrWhiteSpace(gatewayAddr)
                    || gatewayAddr.StartsWith("0.")) // 0.2.x.x --> Numeric config devices
                {
                    gatewayAddr = IpAddress;
                }

                try
                {
                    if (!m_adapterWmiConfig.SetFixedGateway(gatewayAddr))
                    {
                        ReportError("Failed to set gateway address");
                    }
                    else
                    {
                        // Force a action before WMI timer fires if the settings have changed.
                        // That way critical IP address changes get noticed sooner than the antennae
                        // + DSPs we have in the production system :-)
                        Singleton<SettingsChangeWatcher>.Instance.ForceCheckForSettingsChanges();
                    }
                }
                catch (Exception exception)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0,
                                       "SetFixedGateway adapter {0}: exception {1}", Id, exception);
                    ReportError("Failed to set gateway address");
                }
            }
        }

        /// <summary>
        /// Set DNS addresses for this interface (as known to Windows)
        /// </summary>
        /// <param name="dnsAddrs">The strings for the DNS addresses to set</param>
        /// <param name="forceChange">Ignore the DHCP mode - we will not normally try to set a
        /// fixed DNS address if the adapter is in DHCP mode. Setting this to true will set the Fixed
        /// DNS even when in DHCP mode.</param>
        public void SetFixedDns(string[] dnsAddrs, bool forceChange = false)
        {
            lock (m_settingsChangeLock)
            {
                try
                {
                    // Only change this if in fixed mode or there will be a mismatch
                    if (!DhcpMode | forceChange)
                    {
                        // Only set if its a not yet a DHCP change and being forced
                        if (!m_adapterWmiConfig.SetFixedDns(dnsAddrs))
                        {
                            ReportError("Failed to set DNS address");
                        }
                    }
                    else
                    {
                        ReportError("Cannot set DNS address when in DHCP");
                    }
                }
                catch (Exception exception)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0,
                                       "SetFixedDns adapter {0}: exception {1}", Id, exception);
                    ReportError("Failed to set DNS address");
                }
            }
        }

        /// <summary>
        /// Get the config manager error code of the adapter
        /// </summary>
        public ConfigManagerErrorCode GetConfigManagerErrorCode()
        {
            return m_adapterWmiConfig.GetConfigManagerErrorCode();
        }

        /// <summary>
        /// Mark this adapter as clashing (or not clashing) with a subnet mask that overlaps another adapter
        /// of the same type at a higher priority
        /// </summary>
        public void SetSubnetClashStatus(bool newClashStatus, string clashReasonMessage)
        {
            // Just one setting change - so doesn't need the variants checks as below
            lock (m_settingsChangeLock)
            {
                // The clash event fires only on a real change of state. A repeat report with a new
                // message does not update IpSubnetClashErrorStr.
                if (IpSubnetIsClashing != newClashStatus)
                {
                    // CurrentIpSettings returns a copy, and the lock is already held by this
                    // thread, so re-entering it here is allowed. The copy is taken at the moment
                    // clashing starts. Clearing the clash sets it to null.
                    m_subnetClashingIpSettings = newClashStatus ? CurrentIpSettings : null;
                    IpSubnetIsClashing = newClashStatus;
                    IpSubnetClashErrorStr = clashReasonMessage;
                    CallIpSubnetIsClashingChange();
                }
            }
        }

        /// <summary>
        /// State and the availability timestamp change only when the device reports no config
        /// manager error and is running at full power. Any other combination leaves State untouched
        /// and returns false.
        /// </summary>
        bool CheckForCorrectHardwareInitialisation(HwSettings hwSettings)
        {
            bool ok = false;
            if (hwSettings.ConfigManagerErrCode == ConfigManagerErrorCode.DeviceOk &&
                hwSettings.Availability == DeviceAvailablity.RunningOrFullPower)
            {
                // State is set before the event fires, so handlers that read AvailableForUse see
                // true.
                lock (m_availChangeLock)
                {
                    State = InitState.InitialisedOk;
                    s_trace.TraceEvent(TraceEventType.Verbose, 0, "CheckForCorrectHardwareInitialisation marking adapter {0} as available", Id);
                    DeviceAvailTimeStamp = DateTime.Now;
                    CallAvailabilityChanged(AvailableForUse);
                }
                ok = true;
            }
            return ok;
        }

        #endregion

        /// <summary>
        /// Show the initial settings on the terminal as information or warnings
        /// </summary>
        void ShowInitialSettingsOnTerminal()
        {

            s_trace.TraceEvent(TraceEventType.Information, 0,
                               "Interface '{0}' ({1}) initialised with {2} IP [\"{3}\" \"{4}\"] and connection state \"{5}\"",
                               Id, ConnectionName, (m_currentIpSettings.DhcpMode ? "DHCP" : "Static"),
                               m_currentIpSettings.IpAddr, m_currentIpSettings.NetMask,
                               m_currentHwSettings.MediaConnectionStatus);

            if (m_currentHwSettings.ConfigManagerErrCode != ConfigManagerErrorCode.DeviceOk)
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0,
                                   "ValidateInitialSettings: adapter {0} has config manager error code of {1}",
                                   Id, m_currentHwSettings.ConfigManagerErrCode);
            }

            if (m_currentHwSettings.LastErrorCode != 0)
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0,
                                   "ValidateInitialSettings: adapter {0} has logical device error code of {1} '{2}'",
                                   Id, m_currentHwSettings.LastErrorCode, m_currentHwSettings.ErrorDescription);
            }

            if (Id == NetAdapterId.Lan && !m_currentIpSettings.IpEnabled)
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, "ValidateInitialSettings: IP not enabled for adapter {0}", Id);
            }

            if ((Id == NetAdapterId.Lan) && (m_currentIpSettings.IpAddr.Equals(m_defaultAdapterIpAddress)))
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0,
                                   "ValidateInitialSettings: adapter {0} initialised with default IP address {1}",
                                   Id, m_currentIpSettings.IpAddr);
            }
        }


        #region IAdapterChangeReceiver
        /// <summary>
        /// Receives notification of a hardware setting change for this interface.
        /// This handles the implicit change "of state" (i.e. device present / not present etc.)
        /// </summary>
        /// <param name="newHwSettings">are the new hardware settings to set</param>
        void IAdapterChangeReceiver.HardwareSettingsChanged(HwSettings newHwSettings)
        {
            if (State != InitState.InitialisedOk)
            {
                CheckForCorrectHardwareInitialisation(newHwSettings);
            }
            UpdateHwSettings(newHwSettings);
        }

        /// <summary>
        /// Receives notification of an IP setting change for this interface
        /// </summary>
        /// <param name="newIpSettings">are the new IP settings to use</param>
        void IAdapterChangeReceiver.IpSettingsChanged(IpSettings newIpSettings)
        {
            UpdateIpSettings(newIpSettings);
        }
        #endregion


        #region Private methods

        private void UpdateHwSettings(HwSettings newHwSettings)
        {
            bool changed = false;

            lock (m_hwChangeLock)
            {
                // The swap is made under the lock, but the event fires after the lock is released.
                // Handlers therefore run without the lock, and a handler that calls back into this
                // object cannot deadlock on m_hwChangeLock.
                changed = !m_currentHwSettings.Equals(newHwSettings);
                if (changed)
                {
                    m_currentHwSettings = newHwSettings;
                }
            }

            if (changed)
            {
                // Subscribers get their own copy, so they cannot change the stored settings.
                CallHwSettingsChanged(new HwSettings(newHwSettings));
            }
        }


        private void UpdateIpSettings(IpSettings newIpSettings)
        {
            bool changed = false;
            // The old address is read under the same lock as the swap below.
            string oldIpAddress;

            newIpSettings.IpAddr = GetValidIpAddress(newIpSettings.IpAddr);
            string newIpAddress = newIpSettings.IpAddr;

            lock (m_settingsChangeLock)
            {
                oldIpAddress = m_currentIpSettings.IpAddr;
                // The conflict check runs on every notification, even when nothing has changed, so
                // the error strings are refreshed each time.
                DetectMultipleOrConflictingIpAddress(newIpSettings);
                changed = !m_currentIpSettings.Equals(newIpSettings);
                if (changed)
                {
                    m_currentIpSettings = newIpSettings;
                }
            }

            if (changed)
            {
                // IpSettingsChanged always fires before IpAddressChanged. IpAddressChanged fires
                // only when the address string itself differs.
                CallIpSettingsChanged(new IpSettings(newIpSettings));
                UpdateIpAddress(oldIpAddress, newIpAddress);
            }
        }

        private void DetectMultipleOrConflictingIpAddress(IpSettings ipSettings)
        {
            // Any update without a conflict clears the critical flag and the OS error string. This
            // also clears a failure that FixAdapterStatus set on a later attempt.
            HasCriticalSettingsError = ipSettings.HasIpAddressConflict;
            if (HasCriticalSettingsError)
            {
                s_trace.TraceEvent(TraceEventType.Error,
                                   0, "IP address conflict detected for {0} IP='{1}'",
                                   Id,
                                   ipSettings.UnvalidatedIpAddress);
                // LastOperatingSystemSettingsErrorStr is set before the event so handlers can read
                // the message.
                LastOperatingSystemSettingsErrorStr = "IP address conflict detected for " + 
                    this.Id.ToDescription() + ", please reconfigure IP settings and restart.";
                CallAdapterSettingsError();
            }
            else
            {
                LastOperatingSystemSettingsErrorStr = "";
            }
            if (ipSettings.HasMultipleIpAddresses)
            {
                s_trace.TraceEvent(TraceEventType.Warning,
                                   0, "Multiple IP addresses detected for {0} (addresses='{1}')",
                                   Id,
                                   ipSettings.UnvalidatedIpAddress);
            }
        }

        private void UpdateIpAddress(String oldIpAddress, String newIpAddress)
        {
            if (newIpAddress != oldIpAddress)
            {
                CallIpAddressChanged(oldIpAddress, newIpAddress);
            }
        }

        /// <summary>
        /// Fix up bad settings relating to availability
        /// </summary>
        void FixAdapterStatus(HwSettings hwSettings)
        {
            // The counter rises on every call, whatever the outcome, so each call is one attempt.
            // Attempts 1 to 5 try a repair and the sixth call gives up. Once State is
            // InitialisationFailed it is never InitialisedOk, so CheckAvailabilityStatus keeps
            // coming back here and raises AdapterSettingsError again on each later call.
            if (++m_numberOfInitAttempts > MaxInitAttempts)
            {
                State = InitState.InitialisationFailed;
                s_trace.TraceEvent(TraceEventType.Error,
                                   0, "FixAdapterStatus: giving up on adapter {0} after {1} initialisation attempts. Settings are: {2}",
                                   Id,
                                   MaxInitAttempts,
                                   hwSettings);
                // HasCriticalSettingsError and LastOperatingSystemSettingsErrorStr must both be
                // set before the event fires, so handlers that read them see the failure.
                HasCriticalSettingsError = true;
                // Must set LasOperatingSystemSettingsErrorStr as that is what triggers a system/service error
                LastOperatingSystemSettingsErrorStr = 
                    "An error occurred when setting up the " +
                    Id.ToDescription() + " network adapter, you must restart the system to clear this problem";
                CallAdapterSettingsError();
            }

            else
            {
                if (hwSettings.Availability != DeviceAvailablity.RunningOrFullPower)
                {
                    s_trace.TraceEvent(TraceEventType.Warning,
                                       0, "FixAdapterStatus: adapter {0} has DeviceAvailablity '{1}'",
                                       Id,
                                       hwSettings.Availability);

                }

                if (hwSettings.ConfigManagerErrCode != ConfigManagerErrorCode.DeviceOk)
                {
                    s_trace.TraceEvent(TraceEventType.Warning,
                                       0, "FixAdapterStatus: adapter {0} has ConfigManagerErrorCode '{1}'",
                                       Id, 
                                       hwSettings.ConfigManagerErrCode);
                }

                // A disabled device is re-enabled on every attempt. The escalation below applies
                // only to the cannot-start and invalid codes. Any other error code gets a log
                // entry and nothing more.
                if (hwSettings.ConfigManagerErrCode == ConfigManagerErrorCode.DeviceIsDisabled)
                {
                    s_trace.TraceEvent(TraceEventType.Warning,
                                       0, "FixAdapterStatus: re-enabling adapter {0} that is disabled",
                                       Id);
                    SetAdapterEnabled(true);
                }
                else if (hwSettings.ConfigManagerErrCode == ConfigManagerErrorCode.DeviceCannotStart ||
                         hwSettings.ConfigManagerErrCode == ConfigManagerErrorCode.InvalidOrError)
                {
                    // The recovery steps follow the attempt number. Attempt 2 toggles the adapter
                    // off and on. Attempt 3 restarts the USB hub, but only for USB devices.
                    // Attempts 1, 2, 4 and 5 take the else branch and remove and rescan the device
                    // itself.
                    if (m_numberOfInitAttempts == 2)
                    {
                        s_trace.TraceEvent(TraceEventType.Warning,
                                           0, "FixAdapterStatus: disabling and re-enabling adapter {0} with error state '{1}'",
                                           Id,
                                           hwSettings.ConfigManagerErrCode);
                        // Disable must come before enable so the device goes through a full stop
                        // and start. SetAdapterEnabled logs exceptions and does not rethrow them,
                        // so a failed disable still lets the enable run.
                        SetAdapterEnabled(false);
                        SetAdapterEnabled(true);
                    }
                    if (m_numberOfInitAttempts == 3)
                    {
                        // On attempt 3 a device that is not USB gets no action, because the else
                        // below belongs to the attempt-3 test.
                        if (PnpDeviceId.Contains("USB"))
                        {
                            s_trace.TraceEvent(TraceEventType.Warning,
                                               0, "FixAdapterStatus: restarting root hub for USB adapter {0} with error state '{1}'",
                                               Id,
                                               hwSettings.ConfigManagerErrCode);
                            // Still not working so restart the USB hub the adapter is on.
                            ConfigDspAdapter.RestartAdapter(
                                @"USB\VID_2109&PID_2811\");
                        }
                    }
                    else
                    {
                        s_trace.TraceEvent(TraceEventType.Warning,
                                            0, "FixAdapterStatus: trying to re-initialise adapter {0} with error state '{1}'",
                                            Id,
                                            hwSettings.ConfigManagerErrCode);
                        // It didn't work so remove and rescan.
                        ConfigDspAdapter.RestartAdapter(hwSettings.PnpDeviceId);
                    }
                }
            }
        }

        /// <summary>
        /// WMI tells us lies - acoording to what is actually happening as opposed to
        /// what is reported as happening, so we keep the existing object unless an
        /// exception has occurred.
        /// </summary>
        void RefreshAdapterManagementObject()
        {
            try
            {
                // The object is fetched again only after a failure has cleared it. Otherwise the
                // same instance is reused and refreshed with Get().
                if (m_adapterManagementObject == null)
                {
                    s_trace.TraceEvent(TraceEventType.Warning,
                                       0, "RefreshAdapterManagementObject: getting new WMI data for {0}",
                                       Id);
                    m_adapterManagementObject = m_adapterWmiConfig.GetHardwareManagementObjectClone();
                }
                m_adapterManagementObject.Get();
            }
            catch (Exception exception)
            {
                s_trace.TraceEvent(TraceEventType.Error,
                                   0, "RefreshAdapterManagementObject for {0} threw {1}",
                                   Id,
                                   exception);
                // After a failure the object is disposed and cleared, so the next call refetches
                // it. The caller then goes on to GetHwSettings with a null object.
                if (m_adapterManagementObject != null)
                {
                    m_adapterManagementObject.Dispose();
                    m_adapterManagementObject = null;
                }
            }
        }


        /// <summary>
        /// Validate settings for standard errors
        /// </summary>
        private void ValidateSettings()
        {
            try
            {
                // Make sure changes in external settings mean we get informed of an
                // IP change occurring so we don't miss them
                Singleton<SettingsChangeWatcher>.Instance.AddChangeReceiver(this);

                // Hardware settings are stored before IP settings, and both before
                // ShowInitialSettingsOnTerminal reads the stored fields.
                UpdateHwSettings(m_adapterWmiConfig.GetHwSettings());
                UpdateIpSettings(m_interfaceUtils.GetIpSettings(GuidStr));

                ShowInitialSettingsOnTerminal();

            }
            catch (Exception exception)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "ValidateSettings exception {0}", exception);
            }
        }

        private string GetValidIpAddress(string newIpAddr)
        {
            // The DSPs (we think) are not happy unless they have a 192.168.x.y IP address
            // so even if we get a zero IP address on this interface (or another ILLEGAL one)
            // we need a valid one otherwise there will be a series of DSP disconnect messages
            // and this tends to cause a reboot if it happens enough times...
            if (!IpAddressUtils.IsLegalAdapterIpv4Address(newIpAddr))
            {
                return m_defaultAdapterIpAddress;
            }
            return newIpAddr;
        }

        /// <summary>
        /// Fire the IP address changed event
        /// </summary>
        /// <param name="oldIpAddr">is the old IP address</param>
        /// <param name="newIpAddr">is the new IP address</param>
        private void CallIpAddressChanged(String oldIpAddr, String newIpAddr)
        {
            // The delegate is copied into a local first, so an unsubscribe on another thread
            // between the null check and the call cannot cause a null reference.
            var handler = IpAddressChanged;
            if (handler != null)
            {
                s_trace.TraceEvent(TraceEventType.Verbose,
                                   0, "Adapter {0} IpAddressChanged event fired {1} => {2}", Id,
                                   oldIpAddr, newIpAddr);
                handler(this, new IpAddressChangeEventArgs(oldIpAddr, newIpAddr));
            }
        }

        /// <summary>
        /// Fire the HW settings changed event
        /// </summary>
        /// <param name="settings">are the new settings</param>
        private void CallHwSettingsChanged(HwSettings settings)
        {
            var handler = m_hwSettingsChanged;
            if (handler != null)
            {
                s_trace.TraceEvent(TraceEventType.Verbose,
                                   0, "Adapter {0} Hardware change event fired", Id);
                handler(this, new HwSettingsChangeEventArgs {NewHwSettings = settings});
            }
        }


        /// <summary>
        /// Fire the IP settings changed event
        /// </summary>
        /// <param name="settings">are the new settings</param>
        private void CallIpSettingsChanged(IpSettings settings)
        {
            var handler = IpSettingsChanged;
            if (handler != null)
            {
                s_trace.TraceEvent(TraceEventType.Verbose,
                                   0, "Adapter {0} IpSettingsChanged event fired", Id);
                handler(this, new IpSettingsChangeEventArgs {NewIpSettings = settings});
            }
        }

        private void CallAvailabilityChanged(bool availability)
        {
            var handler = m_availabilityChanged;
            if (handler != null)
            {
                s_trace.TraceEvent(TraceEventType.Information,
                                   0, "Adapter {0} availability change event fired (availability={1})", 
                                   Id, availability);
                handler(this, new AdapterAvailabilityEventArgs(availability));
            }
        }

        /// <summary>
        /// Fire the user settings error event
        /// </summary>
        private void CallUserSettingsError()
        {
            var handler = UserSettingsError;
            if (handler != null)
            {
                s_trace.TraceEvent(TraceEventType.Verbose,
                                   0, "Adapter {0} UserSettingsError event fired", Id);
                handler(this, EventArgs.Empty);
            }
        }


        /// <summary>
        /// Fire the adapter settings error event
        /// </summary>
        private void CallAdapterSettingsError()
        {
            var handler = AdapterSettingsError;
            if (handler != null)
            {
                s_trace.TraceEvent(TraceEventType.Verbose,
                                   0, "Adapter {0} AdapterSettingsError event fired", Id);
                handler(this, EventArgs.Empty);
            }
        }


        /// <summary>
        /// Fire the IP clashing change event
        /// </summary>
        private void CallIpSubnetIsClashingChange()
        {
            EventHandler handler = IpSubnetIsClashingChange;
            if (handler != null)
            {
                s_trace.TraceEvent(TraceEventType.Verbose,
                                   0, "Adapter {0} IpSubnetIsClashingChange event fired", Id);
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A setting could not be changed. Log the error and tell the person who asked for the change to deal with
        /// it by calling the UserSettingsError event
        /// </summary>
        /// <param name="errStr">is the error string</param>
        private void ReportError(string errStr)
        {
            // The string is set before the event so UserSettingsError handlers can read it. It is
            // never cleared when a later change succeeds.
            LastUISettingErrorStr = errStr + " (" + Id.ToDescription() + " network interface)";
            s_trace.TraceEvent(TraceEventType.Error,
                               0, "Adapter {0} UserSettingsError \"{1}\"",
                               Id,
                               errStr);
            CallUserSettingsError();
        }

        #endregion

        #region debugging
        /// <summary>
        /// Write information about the device to the console
        /// </summary>
        public void WriteConfigToConsole()
        {
            // The property getters below take their own locks. The hardware lock is taken while
            // this one is held, the same order InitialiseFromDetectedGuid uses.
            lock (m_settingsChangeLock)
            {
                Console.WriteLine("Adapter type : " + Id);
                Console.WriteLine("InitState    : {0}", State);
                Console.WriteLine("Subnet clash : {0}", this.IpSubnetIsClashing);
                Console.WriteLine("System Name  : " + this.ConnectionName);
                Console.WriteLine("Hardware     : " + this.HardwareName);
                Console.WriteLine("GUID         : " + this.GuidStr);
                Console.WriteLine("PnP ID       : " + this.PnpDeviceId);
                Console.WriteLine("Enabled      : " + this.Enabled.ToString());
                Console.WriteLine("Mode         : {0}", (DhcpMode ? "DHCP" : "FIXED"));
                Console.WriteLine("Media state  : {0}", (this.MediaConnected ? "Connected" : "Not connected or unknown"));
                Console.WriteLine("IP Enabled   : {0}", (this.IpEnabled ? "YES" : "NO"));
                Console.WriteLine("IP address   : {0}", (this.IpAddress ?? "none"));
                Console.WriteLine("subnet mask  : {0}", (this.SubNetmask ?? "none"));
                Console.WriteLine("DNS address  : {0}", (this.DnsAddresses ?? "none"));
                Console.WriteLine("Gateway      : {0}", (this.Gateway ?? "none"));

                Console.WriteLine("Device info  : \n{0}", CurrentHwSettings);
            }
        }

        /// <summary>
        /// Write various WMI objects for this device to the console
        /// </summary>
        public void WriteWmiInfoToConsole()
        {
            m_adapterWmiConfig.WriteWmiHarwareInfoToConsole();
            m_adapterWmiConfig.WriteWmiConfigInfoToConsole();
            
        }

        #endregion

        public override string ToString()
        {
            return String.Format("{0,14} {1,15} {2} '{3}' '{4}'", Id, IpAddress ?? "No IP Addr",
                                 MediaConnected ? "   Connected" : "Disconnected",
                                 HardwareName, ConnectionName);
        }
    }
}

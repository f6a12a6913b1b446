using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkUtils.Platform
{
	public class AdapterConfig : IAdapterChangeReceiver, IHostNetworkInfoProvider
	{
		private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("AdapterConfig", SourceLevels.Information);

		private const int  MaxInitAttempts = 5;

		private readonly object m_settingsChangeLock = new object();
		private readonly object m_hwChangeLock       = new object();
		private readonly object m_availChangeLock    = new object();
		private readonly object m_restartInProgressLock = new object();

		private AdapterWmiConfig  m_adapterWmiConfig = null;
		private ManagementObject  m_adapterManagementObject = null;

		private string m_defaultAdapterIpAddress;
		private IpSettings m_currentIpSettings;
		private HwSettings m_currentHwSettings;

		private event   EventHandler<HwSettingsChangeEventArgs> m_hwSettingsChanged;
		private event   EventHandler<AdapterAvailabilityEventArgs> m_availabilityChanged;

		private int     m_numberOfInitAttempts;
		private bool    m_shouldTryFixBadStatusAndRestoreSettings = false;
		private SettingsRestore m_settingsRestore = null;
		private Thread  m_checkStatusAndRestoreThread = null;
		private static bool s_detectionHasFinished = false;
		private readonly NetworkInterfaceUtils m_interfaceUtils = new NetworkInterfaceUtils();

		public AdapterConfig(string uniqueIdentifier, string connectionName = "Unknown")
		{
			UniqueIdentifier = uniqueIdentifier;
			ConnectionName   = connectionName;

			// The default address is used for illegal IPs until DefaultToIpLoopbackAddress changes
			// it. That change only affects later updates.
			m_defaultAdapterIpAddress = IPAddress.Any.ToString();
			m_currentHwSettings       = new HwSettings();
			m_currentIpSettings       = new IpSettings( m_defaultAdapterIpAddress );
			// Every instance subscribes to the singleton and never unsubscribes, so the detector
			// keeps each adapter alive.
			Singleton<NetworkAdapters>.Instance.DetectionFinished += OnDetectionFinished;
		}

		private void OnDetectionFinished(object sender, EventArgs e)
		{
			s_detectionHasFinished = true;
		}

		public event EventHandler<HwSettingsChangeEventArgs> HwSettingsChanged
		{
			add
			{
				lock (m_hwChangeLock)
				{
					m_hwSettingsChanged  += value;
				}
				// A new subscriber gets the current hardware snapshot at once. The event is raised
				// outside the lock so handlers cannot deadlock against CurrentHwSettings. Every
				// existing subscriber also gets this extra event.
				RaiseHwSettingsChangedEvent(this.CurrentHwSettings);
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
				bool availability;
				lock (m_availChangeLock)
				{
					m_availabilityChanged += value;
					// Availability is read under the same lock as the subscribe, but the event is
					// raised after the lock is released. All subscribers, not only the new one,
					// get the replayed true.
					availability = AvailableForUse;
				}
				// Only an available adapter is replayed. A new subscriber to an unavailable
				// adapter hears nothing until CheckForCorrectHardwareInitialisation raises the
				// event.
				if(availability)
				{
					RaiseAvailabilityChangedEvent(this.AvailableForUse);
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

		public event EventHandler<IpAddressChangeEventArgs>  IpAddressChanged;
		public event EventHandler<IpSettingsChangeEventArgs>  IpSettingsChanged;
		public event EventHandler<string>  UserSettingsError;
		public event EventHandler<string>  AdapterSettingsError;
		public event EventHandler<TextValueEventArgs>      IpSubnetIsClashingChange;

		public string      GuidStr { get; private set; }
		public string      ConnectionName { get; private set; }

		public string      UniqueIdentifier { get; private set; }

		public int         AdapterPcbOrder { get; private set; }

		/// <summary>
		/// Indicates the status of the adapter
		/// </summary>
		public InitState   State { get; private set; }

		/// <summary>
		/// Indicates whether the adapter hardware exists on the system
		/// </summary>
		public bool        HardwareDetected => State != InitState.HardwareNotDetected;

		/// <summary>
		/// Indicates whether the adapter hardware is already detected and is being initialised
		/// </summary>
		public bool        Initialising => State == InitState.DetectedAndInitialising;

		/// <summary>
		/// Indicates whether the adapter has been initialised and is ready to be used
		/// </summary>
		public bool        AvailableForUse => State == InitState.InitialisedOk;

		public string      HardwareName => CurrentHwSettings.Description;

		public string      PnpDeviceId  => CurrentHwSettings.PnpDeviceId;

		/// <summary>
		/// indicates the time the device became available for use
		/// </summary>
		public DateTime?   DeviceAvailTimeStamp { get; private set; } = null;

		/// <summary>
		/// Contains a snapshot of the current network adapter IP settings
		/// </summary>
		public IpSettings  CurrentIpSettings
		{
			get
			{
				lock ( m_settingsChangeLock )
				{
					// Returns a copy so callers cannot change the stored settings or see them half
					// updated. The hardware getter below does the same under its own lock.
					return new IpSettings( m_currentIpSettings );
				}
			}
		}

		/// <summary>
		/// Contains a snapshot of the current network adapter hardware settings
		/// </summary>
		public HwSettings  CurrentHwSettings
		{
			get
			{
				lock ( m_hwChangeLock )
				{
					return new HwSettings( m_currentHwSettings );
				}
			}
		}

		/// <summary>
		/// String containing last settings error reported from a UI request
		/// </summary>
		public string      LastUISettingErrorStr { get; private set; } = null;
		public string      LastOperatingSystemSettingsErrorStr { get; private set; } = null;

		/// <summary>
		/// String containing information on why there is an IP subnet clash.
		/// </summary>
		public string	   IpSubnetClashErrorStr { get; private set; }

		public bool        HasCriticalSettingsError { get; private set; } =false;

		/// <summary>
		/// flag indicating whether there is an ip subnet clash.
		/// </summary>
		public bool		   IpSubnetIsClashing { get; private set; } = false;

		public bool        IsRestarting => m_adapterWmiConfig?.IsRestarting == true;

		public bool        Enabled => CurrentHwSettings.Enabled;

		public bool        MediaConnected => CurrentHwSettings.BoolMediaConnectionStatus;

		public string      MacAddress => CurrentHwSettings.MacAddress;

		public bool        IpEnabled => CurrentIpSettings.IpEnabled;

		public string      IpAddress => CurrentIpSettings.IpAddr;

		public string      SubNetmask => CurrentIpSettings.NetMask;

		public string      DnsAddresses => CurrentIpSettings.DnsAddrs;

		public string      Gateway => CurrentIpSettings.Gateway;

		public bool        DhcpMode => CurrentIpSettings.DhcpMode;

		/// <summary>
		/// Called by the detector code to indicate that the adapter is available and the initial
		/// snapshot of settings is valid.
		/// </summary>
		/// <param name="guidStr">The windows guid of the network interface</param>
		/// <param name="mObject">Windows management object containing the adapter settings</param>
		public void InitialiseFromDetectedGuid(string guidStr, ManagementObject mObject)
		{
			s_trace.TraceEvent(TraceEventType.Verbose, (int) TraceEvents.Default, "InitialiseFromDetectedGuid called for adapter {0}", ConnectionName);

			State = InitState.DetectedAndInitialising;

			m_adapterManagementObject = mObject;

			// Both locks are taken in this order, settings then hardware. Any other code that
			// nests them must use the same order to avoid deadlock.
			lock ( m_settingsChangeLock )
			{
				lock ( m_hwChangeLock )
				{
					GuidStr = guidStr;
					// Until this runs m_adapterWmiConfig is null. CheckAvailabilityStatus logs and
					// skips in that case and IsRestarting reads false, but the Set methods and
					// GetConfigManagerErrorCode dereference it directly.
					m_adapterWmiConfig = new AdapterWmiConfig(UniqueIdentifier, guidStr, s_trace);
				}
			}
		}

		/// <summary>
		/// Called by the detector code to start the background thread which continuously tries to get the adapter into a ready state
		/// </summary>
		/// <param name="fixBadStatusAndRestoreSettings">true if we should try to repair adapter availability settings</param>
		/// <param name="adapterUtils"></param>
		public void AvailabilityCheckAndSettingRestore(bool fixBadStatusAndRestoreSettings, AdapterUtils adapterUtils)
		{
			m_shouldTryFixBadStatusAndRestoreSettings = fixBadStatusAndRestoreSettings;
			if(m_shouldTryFixBadStatusAndRestoreSettings)
			{
				m_settingsRestore = new SettingsRestore();
			}

			// No need to create the thread if the adapter is on talberen, don't want to try and change or read settings for the talberen card.
			if (UtilsLib.ProcessUtil.HardwarePlatform == HardwarePlatform.PC)
			{
				CheckAvailabilityStatus();
				s_trace.TraceEvent(TraceEventType.Information, (int)TraceEvents.Default, "Talberen CheckAvailabilityStatus performed on {0}({1})", UniqueIdentifier, ConnectionName);
			}
			else
			{
				CheckAvailabilityStatus(adapterUtils);
				if (UtilsLib.ProcessUtil.IsOnAConsole)
				{
					// Guards against a second call starting a second loop for the same adapter.
					// The status check just above still runs again.
					if (m_checkStatusAndRestoreThread != null)
					{
						s_trace.TraceEvent(TraceEventType.Error, (int) TraceEvents.Default, "Check status and restore thread already running");
						return;
					}

					m_checkStatusAndRestoreThread = new Thread(() => DoCheckStatusAndRestoreLoop(adapterUtils));
					m_checkStatusAndRestoreThread.Name = "Check adapter " + UniqueIdentifier + "(" + ConnectionName +") status and restore";
					m_checkStatusAndRestoreThread.IsBackground = true;
					m_checkStatusAndRestoreThread.Priority = ThreadPriority.Normal;

					ThreadManager.Add(m_checkStatusAndRestoreThread);
					m_checkStatusAndRestoreThread.Start();
				}
			}
		}

		private void DoCheckStatusAndRestoreLoop(AdapterUtils adapterUtils)
		{
			// let the thread manager know it exists. set to null for now
			ThreadManager.Add((string)null);

			// Polls every 3000 ms. From the fifth pass on, once pollIntervalCount reaches
			// MaxInitAttempts, it switches once to 10000 ms and stays there.
			int statusCheckTimer = 3000;
			int pollIntervalCount = 0;
			try
			{
				bool finished = false;
				do
				{
					// In any state other than the three handled here, including
					// NeedAdaptersToBeDetectedAndEnabled, nothing happens and the loop keeps
					// polling.
					if (State == InitState.DetectedAndInitialising)
					{
						CheckAvailabilityStatus( adapterUtils);
					}
					else if (State == InitState.InitialisedOk)
					{
						if (m_settingsRestore == null )
						{
							s_trace.TraceEvent(TraceEventType.Information, (int)TraceEvents.Default, "DoCheckStatusAndRestoreLoop: Setting restore is null, no need to run TryRestore for {0}({1})", UniqueIdentifier, ConnectionName);
							finished = true;
						}
						else
						{
							if (m_settingsRestore.IsSettingRestoreUtilsNull)
							{
								m_settingsRestore.SetSettingsRestoreUtils(this);
							}
							// The loop ends only when TryRestore reports it is done. Until then
							// the restore is retried on each poll.
							finished = m_settingsRestore.TryRestore();
							s_trace.TraceEvent(TraceEventType.Verbose, (int) TraceEvents.Default, "DoCheckStatusAndRestoreLoop: TryRestore returned {0} for {1}({2})", finished, UniqueIdentifier, ConnectionName);
						}
					}
					else if (State == InitState.InitialisationFailed)
					{
						s_trace.TraceEvent(TraceEventType.Error, (int)TraceEvents.Default, "DoCheckStatusAndRestoreLoop: adapter initialisation failed.");
						finished = true;
					}

					pollIntervalCount++;
					// After x attempts, increase polling interval
					if (pollIntervalCount >= MaxInitAttempts)
					{
						if (statusCheckTimer == 3000)
						{
							s_trace.TraceEvent(TraceEventType.Warning, (int) TraceEvents.Default, "DoCheckStatusAndRestoreLoop: polling interval increased to {0}ms for {1}({2})", 10000, UniqueIdentifier, ConnectionName);
							statusCheckTimer = 10000;
						}
					}

					Thread.Sleep(statusCheckTimer);
				}
				while (finished == false);

			}
			catch (Exception e)
			{
				s_trace.TraceEvent(TraceEventType.Error, (int)TraceEvents.Default, "DoCheckStatusAndRestoreLoop threw {0}", e);
				// The exception is rethrown only when unhandled exceptions are set to end the
				// process. Otherwise the thread ends quietly after logging.
				if (UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
				{
					throw;
				}
			}
		}

		private void CheckAvailabilityStatus(AdapterUtils adapterUtils = null)
		{
			s_trace.TraceEvent(TraceEventType.Information, (int)TraceEvents.Default, "CheckAvailabilityStatus called for adapter {0}({1})", UniqueIdentifier, ConnectionName);
			if (m_adapterWmiConfig != null)
			{
				try
				{
					RefreshAdapterManagementObject();
					HwSettings hwSettings = m_adapterWmiConfig.GetHwSettings(m_adapterManagementObject);
					if (hwSettings == null)
					{
						s_trace.TraceEvent(TraceEventType.Warning, (int) TraceEvents.Default, "CheckAvailabilityStatus: hwSettings is null");
						return;
					}

					lock (m_hwChangeLock)
					{
						// Only identity fields are copied. Availability, error codes and media
						// state keep their last values until the settings watcher delivers a full
						// HwSettings through UpdateHwSettings.
						m_currentHwSettings = new HwSettings(m_currentHwSettings)
							                      {
								                      NetConnectionId = hwSettings.NetConnectionId,
								                      Description     = hwSettings.Description,
								                      PnpDeviceId     = hwSettings.PnpDeviceId,
								                      MacAddress      = hwSettings.MacAddress,
							                      };
						// Null adapterUtils, as on the single-check path, gives an order of 0.
						// This overwrites any value set earlier by SetAdapterPcbOrder.
						AdapterPcbOrder = adapterUtils?.AdapterDetectionInfo.IdentifyAdapterPcbOrder( HardwareName, PnpDeviceId ) ?? 0;
					}

					// Once the state is InitialisedOk, later calls only refresh the snapshot. The
					// init check and ValidateSettings are not repeated.
					if (State != InitState.InitialisedOk)
					{
						if (CheckForCorrectHardwareInitialisation(hwSettings) == false)
						{
							if (m_shouldTryFixBadStatusAndRestoreSettings)
							{
								FixAdapterStatus(hwSettings);
							}
						}
						else
						{
							ValidateSettings();
						}
					}
				}
				catch (Exception e)
				{
					s_trace.TraceEvent(TraceEventType.Error, (int)TraceEvents.Default, "CheckAvailabilityStatus exception {0}", e);
				}
			}
			else
			{
				s_trace.TraceEvent(TraceEventType.Error, 0, "CheckAvailabilityStatus: the hardware for \"{0}\" is not detected yet!", ConnectionName);
			}
		}

		/// <summary>
		/// Called by the detector code to override the revision detection when a unique boot sector has been detected on drive D
		/// </summary>
		/// <param name="pcbOrder"></param>
		public void SetAdapterPcbOrder(int pcbOrder)
		{
			AdapterPcbOrder = pcbOrder;
		}

		/// <summary>
		/// Allows a receiver to register for change events.
		/// Note: This method must only be called for the primary network adapter.
		/// The event AdapterConfig.IpAddressChanged will be fired with the new IP address when the settings watcher detects
		/// that the operating system setting has changed.
		/// </summary>
		/// <param name="args">Method to be called when the IP address changes. Note this method might be called on a different thread</param>
		/// <returns>The current IP address</returns>
		public string RegisterForIpAddressChanges( EventHandler<IpAddressChangeEventArgs> args )
		{
			lock ( m_settingsChangeLock )
			{
				IpAddressChanged += args;
				return IpAddress;
			}
		}

		public void DefaultToIpLoopbackAddress()
		{
			s_trace.TraceEvent(TraceEventType.Information, (int)TraceEvents.Default, "DefaultToIpLoopbackAddress has been invoked for {0}({1})", UniqueIdentifier, ConnectionName);
			m_defaultAdapterIpAddress = IPAddress.Loopback.ToString();
		}

		/// <summary>
		/// Sets the adapter to being enabled
		/// </summary>
		/// <param name="enabled">New adapter state</param>
		public void SetAdapterEnabled( bool enabled )
		{
			try
			{
				m_adapterWmiConfig.SetAdapterEnabled( enabled );
			}
			catch ( Exception e )
			{
                s_trace.TraceEvent(TraceEventType.Error, (int)TraceEvents.Default, "SetAdapterEnabled adapter {0}: exception {1}", ConnectionName,  e);
            }
        }

        /// <summary>
        /// Sets teh adapter to being dhcp mode
        /// </summary>
        public void SetDhcpMode()
		{
			bool settingsSuccess = false;

			lock ( m_settingsChangeLock )
			{
				if ( DhcpMode )
				{
					return;
				}

				// The restart check sits inside the lock here, but SetFixedMode checks it before
				// taking the lock.
				if ( IsRestarting )
				{
					s_trace.TraceEvent(TraceEventType.Information, (int)TraceEvents.Default, "SetDhcpMode: adapter {0}({1}) is restarting. Operation aborted.", ConnectionName, UniqueIdentifier);
					return;
				}

				try
				{
					// The gateway is first set to the adapter's own address, which the gateway
					// setter below also uses as the cleared value. DHCP is set only if that
					// succeeds, and the adapter is restarted only if both succeed.
					if ( m_adapterWmiConfig.SetFixedGateway( IpAddress ) == false )
					{
						s_trace.TraceEvent(TraceEventType.Warning, (int)TraceEvents.Default, "SetDhcpMode: adapter {0}({1}) failed to clear the gateway.", ConnectionName, UniqueIdentifier);
					}
					else if ( m_adapterWmiConfig.SetDhcpMode() == false )
					{
						s_trace.TraceEvent(TraceEventType.Warning, (int)TraceEvents.Default, "SetDhcpMode: adapter {0}({1}) failed to set DHCP mode.", ConnectionName, UniqueIdentifier);
					}
					else
					{
						m_adapterWmiConfig.Restart();
						settingsSuccess = true;
					}
				}
				catch ( Exception e )
				{
					s_trace.TraceEvent(TraceEventType.Error, (int)TraceEvents.Default, "SetDhcpMode adapter {0}: exception {1}", ConnectionName, e);
				}
			}

			if ( !settingsSuccess )
			{
				RaiseUserSettingsErrorEvent( "Failed to set DHCP mode" );
				// On failure a settings check is forced so the stored snapshot matches the OS
				// again. On success nothing is forced here.
				Singleton<SettingsChangeWatcher>.Instance.ForceCheckForSettingsChanges();
			}
		}

		/// <summary>
		/// Sets the IP mode to fixed mode
		/// </summary>
		/// <param name="raisingEventsAllowed">If the error should be broadcast to all UIs</param>
		public bool SetFixedMode( string ipAddress = null , string netMask = null, bool raisingEventsAllowed = true)
		{
			bool settingsSuccess = false;
			if ( IsRestarting )
			{
				s_trace.TraceEvent(TraceEventType.Information, (int)TraceEvents.Default, "SetFixedMode: adapter {0}({1}) is restarting. Operation aborted.", ConnectionName, UniqueIdentifier);
				return false;
			}

			lock ( m_settingsChangeLock )
			{
				try
				{
					s_trace.TraceEvent(TraceEventType.Verbose, (int)TraceEvents.Default, "SetFixedMode on adapter {0} with IP={1} mask={2}", ConnectionName, string.IsNullOrWhiteSpace( ipAddress ) ? "null" : ipAddress, string.IsNullOrWhiteSpace( netMask ) ? "null" : netMask);
					if ( m_adapterWmiConfig.SetFixedMode( ipAddress, netMask ) == true )
					{
						Singleton<SettingsChangeWatcher>.Instance.ForceCheckForSettingsChanges();
						settingsSuccess = true;
					}
					else
					{
						s_trace.TraceEvent(TraceEventType.Warning, (int)TraceEvents.Default, "SetFixedMode: adapter {0}({1}) failed to set FIXED mode.", ConnectionName, UniqueIdentifier);
						// After a failed fixed-mode write the adapter is restarted, but no
						// settings check is forced.
						m_adapterWmiConfig.Restart();
					}
				}
				catch ( Exception e )
				{
					s_trace.TraceEvent(TraceEventType.Error, (int)TraceEvents.Default, "SetFixedMode adapter {0}: exception {1}", ConnectionName, e);
				}
			}

			if ( !settingsSuccess && raisingEventsAllowed)
			{
				RaiseUserSettingsErrorEvent( "Failed to set Fixed mode" );
			}

			return settingsSuccess;
		}

		/// <summary>
		/// Sets the fixed IP address
		/// </summary>
		/// <param name="ipAddr">new IPv4 address</param>
		public void SetFixedIpAddress( string ipAddr )
		{
			bool settingsSuccess;
			lock ( m_settingsChangeLock )
			{
				// The error event of the inner call is turned off so only this more specific
				// message is raised. The settings lock is re-entrant, so nesting it is allowed.
				settingsSuccess = SetFixedMode( ipAddr, SubNetmask, false );
			}

			if ( !settingsSuccess )
			{
				RaiseUserSettingsErrorEvent( "Failed to set fixed IP address" );
			}
		}

		/// <summary>
		/// Sets the fixed net mask
		/// </summary>
		/// <param name="netMaskAddr">new net mask address</param>
		public void SetFixedNetmask( string netMaskAddr )
		{
			bool settingsSuccess;
			lock ( m_settingsChangeLock )
			{
				settingsSuccess = SetFixedMode( IpAddress, netMaskAddr, false );
			}

			if ( !settingsSuccess )
			{
				RaiseUserSettingsErrorEvent( "Failed to set fixed net mask" );
			}
		}

		/// <summary>
		/// Clears the fixed gateway
		/// </summary>
		public void ClearGateway()
		{
			bool settingsSuccess;
			lock ( m_settingsChangeLock )
			{
				// In DHCP mode there is no fixed gateway to clear, so this counts as success
				// without touching WMI.
				settingsSuccess = DhcpMode || SetFixedGateway( IpAddress, false );
			}

			if ( !settingsSuccess )
			{
				RaiseUserSettingsErrorEvent( "Failed to clear gateway address" );
			}
		}

		/// <summary>
		/// Sets the fixed gateway
		/// </summary>
		/// <param name="gatewayAddr">new gateway address</param>
		public bool SetFixedGateway( string gatewayAddr, bool raisingEventsAllowed = true )
		{
			bool settingsSuccess = false;
			lock ( m_settingsChangeLock )
			{
				// Empty, null or "0." prefixed gateways are replaced by the adapter's own IP,
				// which is treated as having no gateway.
				if ( string.IsNullOrWhiteSpace( gatewayAddr ) || gatewayAddr.StartsWith( "0." ) )
				{
					gatewayAddr = IpAddress;
				}

				try
				{
					if ( m_adapterWmiConfig.SetFixedGateway( gatewayAddr ) == true )
					{
						Singleton<SettingsChangeWatcher>.Instance.ForceCheckForSettingsChanges();
						settingsSuccess = true;
					}
				}
				catch ( Exception e )
				{
					s_trace.TraceEvent(TraceEventType.Error, (int)TraceEvents.Default, "SetFixedGateway adapter {0}: exception {1}", ConnectionName, e);
				}
			}

			if ( !settingsSuccess && raisingEventsAllowed)
			{
				RaiseUserSettingsErrorEvent( "Failed to set gateway address" );
			}

			return settingsSuccess;
		}

		/// <summary>
		/// Sets the dns server addresses to this array
		/// </summary>
		/// <param name="dnsAddrs">new dns server addresses</param>
		public void SetFixedDns( string[] dnsAddrs, bool forceChange = false )
		{
			string errStr = string.Empty;

			lock ( m_settingsChangeLock )
			{
				try
				{
					// DNS is refused in DHCP mode unless forceChange is set. A false return from
					// WMI and an exception both give the same message.
					if ( !DhcpMode || forceChange )
					{
						if ( m_adapterWmiConfig.SetFixedDns( dnsAddrs ) == false )
						{
							errStr = "Failed to set DNS address";
						}
					}
					else
					{
						errStr = "Cannot set DNS address when in DHCP";
					}
				}
				catch ( Exception e )
				{
					s_trace.TraceEvent(TraceEventType.Error, (int)TraceEvents.Default, "SetFixedDns adapter {0}: exception {1}", ConnectionName, e);
					errStr = "Failed to set DNS address";
				}
			}

			if ( !string.IsNullOrEmpty( errStr ) )
			{
				RaiseUserSettingsErrorEvent( errStr );
			}
		}

		/// <summary>
		/// Gets the config manager error code
		/// </summary>
		public ConfigManagerErrorCode GetConfigManagerErrorCode()
		{
			return m_adapterWmiConfig.GetConfigManagerErrorCode();
		}

		public void SetSubnetClashStatus(bool newClashStatus, string clashReasonMessage)
		{
			lock (m_settingsChangeLock)
			{
				// Nothing is raised when neither the flag nor the reason has changed, so listeners
				// only hear real transitions.
				if(IpSubnetIsClashing == newClashStatus && string.Equals(IpSubnetClashErrorStr, clashReasonMessage))
				{
					//same clash status and same reason string.  no need to do anything.
					return;
				}
				IpSubnetIsClashing = newClashStatus;
				IpSubnetClashErrorStr = clashReasonMessage;
			}
			// Raised outside the lock. The event args carry only UniqueIdentifier, so listeners
			// must read IpSubnetIsClashing and IpSubnetClashErrorStr themselves.
			RaiseIpSubnetIsClashingChangeEvent();
		}


		// will return true if the adapter is available and has correct settings and no error code
		private bool CheckForCorrectHardwareInitialisation(HwSettings hwSettings)
		{
			// availability is full power?
			if (hwSettings.ConfigManagerErrCode == ConfigManagerErrorCode.DeviceOk && hwSettings.Availability == DeviceAvailablity.RunningOrFullPower)
			{
				// The state is set before the time stamp and before the event, so handlers already
				// see AvailableForUse as true. The event is raised on every success, even when the
				// adapter was already available.
				State = InitState.InitialisedOk;
				bool availability;
				lock (m_availChangeLock)
				{
					s_trace.TraceEvent(TraceEventType.Verbose, (int) TraceEvents.Default, "CheckForCorrectHardwareInitialisation marking adapter {0} as available", ConnectionName);
					// Always update the time stamp when the adapter sets itself to available, even if the availability is already set to true. 
					// This is for the case where it may flicker from available => not available => linux dhcp has to wait till this reavailability timeout so it has to be updated every time.
					DeviceAvailTimeStamp = DateTime.Now;
					availability = this.AvailableForUse;
				}
				this.RaiseAvailabilityChangedEvent(availability);
				return true;
			}

			return false;
		}

		private void ShowInitialSettingsOnTerminal()
		{
			s_trace.TraceEvent(TraceEventType.Information, (int)TraceEvents.Default, "Interface '{0}' ({1}) initialised with {2} IP [\"{3}\" \"{4}\"] and connection state \"{5}\"", GuidStr, ConnectionName, m_currentIpSettings.DhcpMode ? "DHCP" : "Static", m_currentIpSettings.IpAddr, m_currentIpSettings.NetMask, m_currentHwSettings.MediaConnectionStatus);

			// Warn about any config manager problems
			if (m_currentHwSettings.ConfigManagerErrCode != ConfigManagerErrorCode.DeviceOk)
			{
				s_trace.TraceEvent(TraceEventType.Warning, (int)TraceEvents.Default, "ValidateInitialSettings: adapter {0} has config manager error code of {1}", GuidStr, m_currentHwSettings.ConfigManagerErrCode);
			}

			// Warn about any Last Errors
			if (m_currentHwSettings.LastErrorCode != 0)
			{
				s_trace.TraceEvent(TraceEventType.Warning, (int)TraceEvents.Default, "ValidateInitialSettings: adapter {0} has logical device error code of {1} '{2}'", GuidStr, m_currentHwSettings.LastErrorCode, m_currentHwSettings.ErrorDescription);
			}

			// Warn if We inited with a zero address
			if (m_currentIpSettings.IpAddr.Equals(m_defaultAdapterIpAddress))
			{
				s_trace.TraceEvent(TraceEventType.Warning, (int) TraceEvents.Default, "ValidateInitialSettings: adapter {0} initialised with default IP address {1}", GuidStr, m_currentIpSettings.IpAddr);
			}
		}

		#region IAdapterChangeReceiver methods 

		// called by settings change watcher 
		void IAdapterChangeReceiver.HardwareSettingsChanged(HwSettings newHwSettings)
		{
			if(State != InitState.InitialisedOk)
			{
				// this means that we are dealing with a detection method which is is remapping the GUID without detection.
				// this means the guid we got was of a disabled card and since we have been informed the hw has changed we need to do another check for initialisation.
				CheckForCorrectHardwareInitialisation(newHwSettings);
			}
			UpdateHwSettings(newHwSettings);
		}

		// called by settings change watcher 
		void IAdapterChangeReceiver.IpSettingsChanged(IpSettings newIpSettings)
		{
			UpdateIpSettings(newIpSettings);
		}
		#endregion //IAdapterChangeReceiver methods 

		private void UpdateHwSettings(HwSettings newHwSettings)
		{
			bool changed    = false;

			lock (m_hwChangeLock)
			{
				// Relies on HwSettings.Equals so only real changes are stored and raised. The
				// stored object is the caller's instance, and listeners get a copy.
				changed = !m_currentHwSettings.Equals(newHwSettings);
				if ( changed )
				{
					m_currentHwSettings = newHwSettings;
				}
			}

			if ( changed )
			{
				RaiseHwSettingsChangedEvent(new HwSettings(newHwSettings));
			}
		}

		//public for testing only
		public void UpdateIpSettings(IpSettings newIpSettings)
		{
			bool changed    = false;
			// oldAddress is read outside the lock, so it can go stale if two updates race.
			var  oldAddress = m_currentIpSettings.IpAddr;
			// Illegal addresses are replaced with the default, Any or Loopback after
			// DefaultToIpLoopbackAddress. This changes the caller's object.
			newIpSettings.IpAddr = GetValidIpAddress( newIpSettings.IpAddr );
			var  newAddress = newIpSettings.IpAddr;
			string errStr;

			lock (m_settingsChangeLock)
			{
				DetectMultipleOrConflictingIpAddress(newIpSettings);
				// The error text is captured under the lock and raised after it, so an empty
				// string, meaning the conflict has cleared, raises nothing.
				errStr = LastOperatingSystemSettingsErrorStr;

				changed = !m_currentIpSettings.Equals(newIpSettings);
				if ( changed )
				{
					m_currentIpSettings = newIpSettings;
				}
			}

			if(!string.IsNullOrEmpty(errStr))
			{
				RaiseAdapterSettingsErrorEvent(errStr);
			}

			if ( changed )
			{
				RaiseIpSettingsChangedEvent(new IpSettings(newIpSettings));

				// The address-change event only follows a settings change, and only when the
				// validated address differs.
				if ( newAddress != oldAddress )
				{
					RaiseIpAddressChangedEvent( oldAddress, newAddress );
				}
			}
		}

		public void SetIpAddressToLoopback()
		{
			// This writes the stored settings under the lock and without raising any event.
			lock ( m_settingsChangeLock )
			{
				m_currentIpSettings.IpAddr = IPAddress.Loopback.ToString();
			}
		}

		private void DetectMultipleOrConflictingIpAddress(IpSettings ipSettings)
		{
			// Each update overwrites both the critical flag and the OS error string, so a cleared
			// conflict removes the message set by FixAdapterStatus.
			HasCriticalSettingsError = ipSettings.HasIpAddressConflict;
			// Was this problem resolved or is still there?
			if (HasCriticalSettingsError)
			{
				s_trace.TraceEvent(TraceEventType.Error, (int)TraceEvents.Default, "IP address conflict detected for {0} IP='{1}'", ConnectionName, ipSettings.UnvalidatedIpAddress);
				LastOperatingSystemSettingsErrorStr = "IP address conflict detected for " + ConnectionName + ", please reconfigure IP settings and restart.";
			}
			else
			{
				// There is no conflict: reset the error string to indicate the problem has been solved.
				LastOperatingSystemSettingsErrorStr = string.Empty;
			}

			if (ipSettings.HasMultipleIpAddresses)
			{
				s_trace.TraceEvent(TraceEventType.Warning, (int)TraceEvents.Default, "Multiple IP addresses detected for {0} (addresses='{1}')", ConnectionName, ipSettings.UnvalidatedIpAddress);
			}
		}

		private void FixAdapterStatus(HwSettings hwSettings)
		{
			// The pre-increment counts this call, so attempts 1 to 5 try a fix and the sixth call
			// gives up. The counter is never reset here, so failures add up over the adapter's
			// lifetime.
			if ( ++ m_numberOfInitAttempts > MaxInitAttempts )
			{
				State = InitState.InitialisationFailed;
				s_trace.TraceEvent(TraceEventType.Error, (int)TraceEvents.Default, "FixAdapterStatus: giving up on adapter {0} after {1} initialisation attempts. Settings are: {2}", ConnectionName, MaxInitAttempts, hwSettings);
				// Once the state is InitialisationFailed, the status loop stops and no further fix
				// attempts are made.
				this.HasCriticalSettingsError = true;
				this.LastOperatingSystemSettingsErrorStr = string.Format("An error occurred when setting up the {0} network adapter, you must restart the system to clear this problem", ConnectionName);
				RaiseAdapterSettingsErrorEvent(LastOperatingSystemSettingsErrorStr);
				return;
			}

			if (hwSettings.Availability != DeviceAvailablity.RunningOrFullPower)
			{
				s_trace.TraceEvent(TraceEventType.Warning, (int)TraceEvents.Default, "FixAdapterStatus: adapter {0} has DeviceAvailability '{1}'", ConnectionName, hwSettings.Availability);
			}

			if (hwSettings.ConfigManagerErrCode != ConfigManagerErrorCode.DeviceOk)
			{
				s_trace.TraceEvent(TraceEventType.Warning, (int)TraceEvents.Default, "FixAdapterStatus: adapter {0} has ConfigManagerErrorCode '{1}'", ConnectionName, hwSettings.ConfigManagerErrCode);
			}

			if (hwSettings.ConfigManagerErrCode == ConfigManagerErrorCode.DeviceIsDisabled)
			{
				s_trace.TraceEvent(TraceEventType.Warning, (int)TraceEvents.Default, "FixAdapterStatus: re-enabling adapter {0} that is disabled", ConnectionName);
				SetAdapterEnabled(true);
			}

			if (hwSettings.ConfigManagerErrCode == ConfigManagerErrorCode.DeviceCannotStart ||
			    hwSettings.ConfigManagerErrCode == ConfigManagerErrorCode.InvalidOrError)
			{
				// Try to disable and then enable the adapter, but only on the 2nd attempt
				if (m_numberOfInitAttempts == 2)
				{
					s_trace.TraceEvent(TraceEventType.Warning, (int)TraceEvents.Default, "FixAdapterStatus: disabling and re-enabling adapter {0} with error state '{1}'", ConnectionName, hwSettings.ConfigManagerErrCode);
					SetAdapterEnabled(false);
					SetAdapterEnabled(true);
				}
				// Always try and restart the device
				s_trace.TraceEvent(TraceEventType.Warning, (int) TraceEvents.Default, "FixAdapterStatus: trying to re-initialise adapter {0} with error state '{1}'", ConnectionName, hwSettings.ConfigManagerErrCode);
				// Runs on every attempt that sees these two error codes, including the second one
				// right after the disable and enable.
				RestartThisAdapter(hwSettings.PnpDeviceId);
			}
		}

        /// <summary>
        /// Uses the Windows Program 'Devcon' to restart the selected network adapter device
        /// </summary>
        /// <param name="pnpDeviceId">e.g. PCI\VEN_102B&amp;DEV_0530&amp;SUBSYS_03821554&amp;REV_01\3&amp;267a616a&amp;1&amp;20</param>
        private void RestartThisAdapter(string pnpDeviceId)
        {
			if (string.IsNullOrWhiteSpace(pnpDeviceId))
			{
				s_trace.TraceEvent(TraceEventType.Error, (int) TraceEvents.Default, "RestartAdapter: Failed to get pnp device id");
				return;
			}

			// TryEnter rather than lock, so a second caller returns at once instead of queuing
			// behind a devcon run that can take many seconds. Exit in the finally is reached only
			// when the lock was taken.
			if (Monitor.TryEnter(m_restartInProgressLock) == false)
			{
				s_trace.TraceEvent(TraceEventType.Warning, (int) TraceEvents.Default, "RestartAdapter, cannot perform restart, there is one already in progress");
				return;
			}

			try
			{
				// devcon doesn't like changes made to the adapters due to bug settings.  remove everything after REV_01 so that it applies to all adapters
				pnpDeviceId = pnpDeviceId.Substring(0, pnpDeviceId.LastIndexOf("\\"));

				Process devconProcess = new Process();
				// devcon.exe is expected under Utils\Tools next to the main executable.
				devconProcess.StartInfo.FileName               = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName) + @"\Utils\Tools\devcon.exe";
				devconProcess.StartInfo.Arguments              = "restart " + pnpDeviceId +"*";
				devconProcess.StartInfo.UseShellExecute        = true;
				devconProcess.StartInfo.WindowStyle            = ProcessWindowStyle.Hidden;
				devconProcess.StartInfo.RedirectStandardOutput = false;
				devconProcess.StartInfo.RedirectStandardError  = false;
				s_trace.TraceEvent(TraceEventType.Information, (int) TraceEvents.Default, "RestartAdapter: launching external devcon.exe process to restart adapter device '{0}'", pnpDeviceId);
				devconProcess.Start();
				// Polls once per second with no timeout, so a devcon that never exits holds the
				// restart lock and blocks this thread for good.
				while (!devconProcess.HasExited)
				{
					Thread.Sleep(1000);
				}
				devconProcess.Close();
			}
			catch (Exception e)
			{
				s_trace.TraceEvent(TraceEventType.Error, (int) TraceEvents.Default, "Unhandled exception: {0}", e);
			}
			finally
			{
				Monitor.Exit(m_restartInProgressLock);
			}
		}

		// This method is robust.  if the object is not there it will try and get it.  if there is a problem it will dispose of the management object ready for a new one.
		private void RefreshAdapterManagementObject()
		{
			try
			{
				if (m_adapterManagementObject == null)
				{
					// Happens when other drivers take precedence 
					s_trace.TraceEvent(TraceEventType.Warning, (int) TraceEvents.Default, "RefreshAdapterManagementObject: getting new WMI data for {0}", ConnectionName);
					m_adapterManagementObject = m_adapterWmiConfig.GetHardwareManagementObjectClone();
				}
				// Get reloads the WMI properties. If it fails, the object is disposed and set to
				// null so the next call fetches a fresh clone.
				m_adapterManagementObject.Get();
			}
			catch (Exception e)
			{
				s_trace.TraceEvent(TraceEventType.Error, (int) TraceEvents.Default, "RefreshAdapterManagementObject for {0} threw {1}", ConnectionName, e);
				if (m_adapterManagementObject != null)
				{
					m_adapterManagementObject.Dispose();
					m_adapterManagementObject = null;
				}
			}
		}


		/// <summary>
		/// Setup the settings watcher to monitor for changes to IP and potentially hardware settings
		/// </summary>
		private void ValidateSettings()
		{
			try
			{
				// Always setup the IP watcher as we always need it
				Singleton<SettingsChangeWatcher>.Instance.AddChangeReceiver(this);
				UpdateHwSettings(m_adapterWmiConfig.GetHwSettings());
				UpdateIpSettings(m_interfaceUtils.GetIpSettings(GuidStr));
				ShowInitialSettingsOnTerminal();
			}
			catch (Exception e)
			{
				s_trace.TraceEvent(TraceEventType.Error, (int)TraceEvents.Default, "ValidateSettings exception {0}", e);
			}
		}

		private string GetValidIpAddress(string newIpAddr)
		{
			// Extension method from the utility library. Anything it rejects is mapped to
			// m_defaultAdapterIpAddress.
			if ( !newIpAddr.IsLegalAdapterIpv4Address() )
			{
				return m_defaultAdapterIpAddress;
			}

			return newIpAddr;
		}

		private void RaiseIpAddressChangedEvent(string oldIpAddr, string newIpAddr)
		{
			// Each handler is copied to a local before the null check so an unsubscribe on another
			// thread cannot cause a null call. Handlers run on the calling thread.
			EventHandler<IpAddressChangeEventArgs> handler = IpAddressChanged;
			if ( handler != null )
			{
				s_trace.TraceEvent(TraceEventType.Verbose, (int)TraceEvents.Default, "Adapter {0} IpAddressChanged event fired {1} => {2}", ConnectionName, oldIpAddr, newIpAddr);
				handler( this, new IpAddressChangeEventArgs( oldIpAddr, newIpAddr ) );
			}
		}

		private void RaiseHwSettingsChangedEvent(HwSettings settings)
		{
			EventHandler<HwSettingsChangeEventArgs> handler = m_hwSettingsChanged;
			if ( handler != null )
			{
				s_trace.TraceEvent(TraceEventType.Verbose, (int)TraceEvents.Default, "Adapter {0} Hardware change event fired", ConnectionName);
				handler(this, new HwSettingsChangeEventArgs { NewHwSettings = settings });
			}
		}

		private void RaiseIpSettingsChangedEvent(IpSettings settings)
		{
			EventHandler <IpSettingsChangeEventArgs> handler = IpSettingsChanged;
			if ( handler != null )
			{
				s_trace.TraceEvent(TraceEventType.Verbose, (int)TraceEvents.Default, "Adapter {0} IpSettingsChanged event fired", ConnectionName);
				handler(this, new IpSettingsChangeEventArgs { NewIpSettings = settings });
			}
		}

		private void RaiseAvailabilityChangedEvent(bool availability)
		{
			EventHandler<AdapterAvailabilityEventArgs> handler = m_availabilityChanged;
			if ( handler != null )
			{
				s_trace.TraceEvent(TraceEventType.Information, (int)TraceEvents.Default, "Adapter {0} availability change event fired (availability={1})", ConnectionName, availability);
				handler(this, new AdapterAvailabilityEventArgs(availability));
			}
		}

		private void RaiseUserSettingsErrorEvent(string errStr)
		{
			// The stored string carries the connection name, while the trace below logs only the
			// bare message.
			LastUISettingErrorStr = errStr + " (" + ConnectionName + " network interface)";

			s_trace.TraceEvent(TraceEventType.Error, (int)TraceEvents.Default, "Adapter {0} UserSettingsError \"{1}\"", ConnectionName, errStr);
			EventHandler<string> handler = UserSettingsError;
			if ( handler != null )
			{
				s_trace.TraceEvent(TraceEventType.Verbose, (int)TraceEvents.Default, "Adapter {0} UserSettingsError event fired", ConnectionName);
				handler(this, LastUISettingErrorStr);
			}
		}

		private void RaiseAdapterSettingsErrorEvent(string error)
		{
			EventHandler<string> handler =  AdapterSettingsError;
			if (handler != null)
			{
				s_trace.TraceEvent(TraceEventType.Verbose, (int) TraceEvents.Default, "Adapter {0} AdapterSettingsError event fired", ConnectionName);
				handler(this, error);
			}
		}

		private void RaiseIpSubnetIsClashingChangeEvent()
		{
			EventHandler<TextValueEventArgs> handler = IpSubnetIsClashingChange;
			if ( handler != null )
			{
				s_trace.TraceEvent(TraceEventType.Verbose, (int)TraceEvents.Default, "Adapter {0} IpSubnetIsClashingChange event fired", ConnectionName);
				handler(this, new TextValueEventArgs(UniqueIdentifier));
			}
		}

		public void WriteConfigToConsole()
		{
			lock ( m_settingsChangeLock )
			{
				System.Console.WriteLine( "GUID         : " + UniqueIdentifier );
				System.Console.WriteLine("GUID         : " + GuidStr);
				System.Console.WriteLine("InitState    : {0}",   State );
				System.Console.WriteLine("Subnet clash : {0}",   IpSubnetIsClashing );
				System.Console.WriteLine( "System Name  : " + ConnectionName );
				System.Console.WriteLine("Hardware     : " + HardwareName);
				System.Console.WriteLine("PnP ID       : " + PnpDeviceId);
				System.Console.WriteLine( "Enabled      : " + Enabled.ToString() );
				System.Console.WriteLine("Unique Id    : " + UniqueIdentifier);
				System.Console.WriteLine("Mode         : {0}", DhcpMode ? "DHCP" : "FIXED");
				System.Console.WriteLine("Media state  : {0}", MediaConnected ? "Connected" : "Not connected or unknown");
				System.Console.WriteLine("IP Enabled   : {0}", IpEnabled ? "YES" : "NO");
				System.Console.WriteLine("IP address   : {0}", IpAddress ?? "none");
				System.Console.WriteLine("subnet mask  : {0}", SubNetmask ?? "none");
				System.Console.WriteLine("DNS address  : {0}", DnsAddresses ?? "none");
				System.Console.WriteLine("Gateway      : {0}", Gateway ?? "none");
				System.Console.WriteLine( "Device info  : \n{0}", CurrentHwSettings );
			}
		}

		public void WriteWmiInfoToConsole()
		{
			m_adapterWmiConfig.WriteWmiHarwareInfoToConsole();
			m_adapterWmiConfig.WriteWmiConfigInfoToConsole();
		}

		public override string ToString()
		{
			// Format: GUID                                   222.222.222.222 No connection 'Description' 'System connection name'
			return string.Format("{0,14} {1,15} {2} '{3}' '{4}'", GuidStr, IpAddress ?? "No IP Addr", MediaConnected ? "   Connected" : "Disconnected", HardwareName, ConnectionName);
		}

        /// <summary>
        /// Uses the Windows Program 'Devcon' to restart the network adapter this configuration represents
        /// </summary>
        public void RestartAdapter()
        {
			if (string.IsNullOrEmpty(ConnectionName) || string.IsNullOrEmpty(PnpDeviceId))
			{
				s_trace.TraceEvent(TraceEventType.Warning, (int)TraceEvents.Default, "RestartAdapter: invalid adapter configuration. No operation can be performed.");
				return;
			}

			// Restarts are blocked until the shared detector reports it has finished. The flag is
			// static, so one adapter's subscription sets it for all adapters.
			if (s_detectionHasFinished)
			{
				s_trace.TraceEvent(TraceEventType.Information, (int)TraceEvents.Default, "RestartAdapter called for {0}", ConnectionName);
				RestartThisAdapter(PnpDeviceId);
			}
			else
			{
				s_trace.TraceEvent(TraceEventType.Information, (int)TraceEvents.Default, "RestartAdapter cannot be performed for {0}, init detection is still running", ConnectionName);
			}
        }

	    public static bool HasDetectionFinished()
	    {
		    return s_detectionHasFinished;
	    }
    }

}

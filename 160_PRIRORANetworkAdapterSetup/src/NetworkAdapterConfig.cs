namespace PRIRORA.NetworkAdapterSetup
{
    #region #using Directives

    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using PRIRORA.NetworkUtils;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.StatusBarLib;
    using UtilsLib;

    #endregion // #using Directives

    /// <summary>
    /// Setup Assigner functions for all the network adapter settings.
    /// </summary>
    public class NetworkAdapterConfig
    {
        #region Public Constants

        /// <summary>
        /// Function name used to set the IP address.
        /// </summary>
        public const string ConnectivityIpAddrFuncName = "Connectivity IP";

        /// <summary>
        /// Function name used to set the default route IP address.
        /// </summary>
        public const string ConnectivityRouterFuncName = "Connectivity Router";

        /// <summary>
        /// Function name used to set the network mask/subnet address.
        /// </summary>
        public const string ConnectivitySubnetFuncName = "Connectivity Subnet";

        /// <summary>
        /// Function name used to set the DNS server IP address.
        /// </summary>
        public const string ConnectivityDnsFuncName = "Connectivity DNS";

        /// <summary>
        /// Function used to enable use of the DHCP server to assign IP settings.
        /// </summary>
        public const string ConnectivityDhcpFuncName = "Connectivity DHCP";

        /// <summary>
        /// Function used to allow manual entry of IP settings.
        /// </summary>
        public const string ConnectivityManualName = "Connectivity Manual";

        #endregion // Public Constants

        #region Private Members

        /// <summary>
        /// The four text functions below are created in InitAssignerFunctions and assumed non-null
        /// by every later method.
        /// </summary>
        private TextAssignerFunction m_ipAddrSetFunction;

        private TextAssignerFunction m_routerSetFunction;

        private TextAssignerFunction m_subnetSetFunction;

        private TextAssignerFunction m_dnsSetFunction;

        private EventSwitchAssignerFunction m_dhcpFunction;

        private EventSwitchAssignerFunction m_manualFunction;

        /// <summary>
        /// True if functions are available on the assigner user interface
        /// </summary>
        private readonly bool m_functionsAvailableOnUi 
            = ProcessUtil.IsInDevelopmentMode || 
              ProcessUtil.IsOnAConsole || 
              ProcessUtil.PretendOnAConsole;      

        /// <summary>
        /// Null when no LAN adapter config is returned; only the constructor guards against that.
        /// </summary>
        private readonly AdapterConfig m_adapterConfig;

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("NetworkAdapterConfig");

        #endregion // Private Members

        #region #Public Constructors

        /// <summary>
        /// Initializes a new instance of the NetworkAdaptorConfig class.
        /// </summary>
        public NetworkAdapterConfig()
        {
            NetworkSettings.Init();
            // Subscribed before the functions exist; a settings change raised before
            // InitAssignerFunctions completes would reach UpdateIpSettingsDisplays with null
            // functions.
            NetworkSettings.SettingsChangeHandler += OnNetworkSettingsChange;

            m_adapterConfig = Singleton<NetworkAdapters>.Instance.GetAdapterConfig( NetAdapterId.Lan );
            if ( m_adapterConfig != null )
            {
                m_adapterConfig.AdapterSettingsError += LanAdapterConfigOnAdapterSettingsError;
                // A critical error present before subscription would not raise the event, so it is
                // reported here directly.
                if ( m_adapterConfig.HasCriticalSettingsError )
                {
                    LanAdapterConfigOnAdapterSettingsError( this, EventArgs.Empty );
                }
            }

            InitAssignerFunctions();
        }

        #endregion //#Public Constructors

        #region #Private Methods

        /// <summary>
        /// Display an error onscreen for errors causing the network adapters plugin to not load.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="eventArgs">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void LanAdapterConfigOnAdapterSettingsError( object sender, EventArgs eventArgs )
        {
            // The message is shown for the long duration.
            StatusBar.SendErrorMessage(new ErrorMsgEventArgs(m_adapterConfig.LastOperatingSystemSettingsErrorStr, NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Long));
        }

        /// <summary>
        /// Create the assigner function objects.
        /// </summary> 
        private void InitAssignerFunctions()
        {       
            // set IP address function
            m_ipAddrSetFunction = new TextAssignerFunction(
                ConnectivityIpAddrFuncName, 
                AssignerRegularity.PerConsole, 
                0, 
                0, 
                new TextValueEventArgs(NetworkSettings.Ip), 
                SetIpAddress);

            // set Default Route function
            m_routerSetFunction = new TextAssignerFunction(
                ConnectivityRouterFuncName, 
                AssignerRegularity.PerConsole, 
                0, 
                0, 
                new TextValueEventArgs(NetworkSettings.Router), 
                SetDefaultRouteIpAddr);

            // set subnet function
            m_subnetSetFunction = new TextAssignerFunction(
                ConnectivitySubnetFuncName, 
                AssignerRegularity.PerConsole, 
                0, 
                0, 
                new TextValueEventArgs(NetworkSettings.Subnet), 
                SetSubnetIpAddr);

            // set DNS function
            m_dnsSetFunction = new TextAssignerFunction(
                ConnectivityDnsFuncName, 
                AssignerRegularity.PerConsole, 
                0, 
                0, 
                new TextValueEventArgs(NetworkSettings.Dns), 
                SetDnsAddrList);

            List<EventSwitchAssignerFunction> switches = new List<EventSwitchAssignerFunction>();
            
            // DHCP function
            switches.Add(m_dhcpFunction=new EventSwitchAssignerFunction(
                ConnectivityDhcpFuncName, 
                AssignerRegularity.PerConsole, 
                0, 
                0, 
                null));

            // Manual Fixed ip adr function
            switches.Add(m_manualFunction = new EventSwitchAssignerFunction(
                ConnectivityManualName, 
                AssignerRegularity.PerConsole, 
                0, 
                0, 
                null));
            
            // Only the constructor's side effect is needed: it wires both switches to
            // ChangeIpAddrMode and sets their initial LEDs; the instance itself is not kept.
            new GroupedEventSwitch(ChangeIpAddrMode, switches);

            if ( m_functionsAvailableOnUi )
            {
                // Overrides the group's default selection so the LEDs match the stored DHCP
                // setting.
                m_dhcpFunction.SendToDisplays( NetworkSettings.DhcpEnabled ? LedValueEventArgs.On : LedValueEventArgs.Off );
                m_manualFunction.SendToDisplays( NetworkSettings.DhcpEnabled ? LedValueEventArgs.Off : LedValueEventArgs.On ); 
            }
            else
            {
                // Without a UI the mode switches are disabled and the text fields are cleared.
                m_dhcpFunction.SetInputValidity( InputValidity.InputInvalid, true );
                m_manualFunction.SetInputValidity( InputValidity.InputInvalid, true );

                // None of these functions will be displayed on the UI
                m_ipAddrSetFunction.SendValue("");
                m_routerSetFunction.SendValue("");
                m_subnetSetFunction.SendValue("");
                m_dnsSetFunction.SendValue("");
            }
                         
            if ( m_functionsAvailableOnUi )
            {
                UpdateIpSettingsDisplays();
            }
        }

        /// <summary>
        /// Apply IP address received from Assigner.
        /// </summary>
        /// <param name="textValue">The IP address.</param>
        private void SetIpAddress(string textValue)
        { 
            // Input is ignored entirely when the functions are not on the UI.
            if (m_functionsAvailableOnUi)
            {
                if (NetworkSettings.IpAddrStringIsValid(textValue))
                {
                    // The accepted text is echoed back to the display before being stored.
                    m_ipAddrSetFunction.SendValue(textValue);
                    SeverityTraces.UserActionAlwaysTrace.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "Connectivity set IP Address called with IP {0}",
                        textValue);
                    NetworkSettings.Ip = textValue;
                }
                else
                {
                    m_ipAddrSetFunction.SendMessage(new WarningMsgEventArgs("User entered invalid IP address."));
                    // On rejection the display is restored to the stored address so the invalid
                    // text does not linger.
                    m_ipAddrSetFunction.SendValue(NetworkSettings.Ip);
                }
            }
        }

        /// <summary>
        /// Apply Default Route IP address received from Assigner.
        /// </summary>
        /// <param name="textValue">The IP address.</param>
        private void SetDefaultRouteIpAddr(string textValue)
        {
            if (m_functionsAvailableOnUi)
            {
                if (NetworkSettings.IpAddrStringIsValid(textValue))
                {
                    m_routerSetFunction.SendValue(textValue);
                    SeverityTraces.UserActionAlwaysTrace.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "Connectivity set Default Route called with IP {0}",
                        textValue);
                    NetworkSettings.Router = textValue;
                }
                else
                {
                    m_routerSetFunction.SendMessage(new WarningMsgEventArgs("User entered invalid default route IP address."));
                    m_routerSetFunction.SendValue(NetworkSettings.Router);
                }
            }
        }

        /// <summary>
        /// Apply Subnet IP address received from Assigner.
        /// </summary>
        /// <param name="textValue">The IP address.</param>
        private void SetSubnetIpAddr(string textValue)
        {
            if (m_functionsAvailableOnUi)
            {
                if (NetworkSettings.IpAddrStringIsValid(textValue))
                {
                    m_subnetSetFunction.SendValue(textValue);
                    SeverityTraces.UserActionAlwaysTrace.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "Connectivity set Net Mask called with {0}",
                        textValue);
                    NetworkSettings.Subnet = textValue;
                }
                else
                {
                    m_subnetSetFunction.SendMessage(new WarningMsgEventArgs("User entered invalid net mask address."));
                    m_subnetSetFunction.SendValue(NetworkSettings.Subnet);
                }
            }
        }

        /// <summary>
        /// Apply DNS addresses received from Assigner.
        /// </summary>
        /// <param name="textValue">The DNS addresses, delimited by spaces.</param>
        private void SetDnsAddrList(string textValue)
        {
            if (m_functionsAvailableOnUi)
            {
                string[] list = textValue.Split(' ');
                // Split always returns at least one element, so the seed is true; a blank or empty
                // string has no non-blank entries and is accepted, clearing the DNS list.
                bool allIpAdrsValid = list.Any();
                allIpAdrsValid = list.Where(addr => !string.IsNullOrWhiteSpace(addr)).Aggregate(allIpAdrsValid, (current, addr) => current && NetworkSettings.IpAddrStringIsValid(addr));
                if (allIpAdrsValid)
                {
                    m_dnsSetFunction.SendValue(textValue);
                    SeverityTraces.UserActionAlwaysTrace.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "Connectivity set DNS addresses called with IP {0}",
                        textValue);
                    NetworkSettings.Dns = textValue;
                }
                else
                {
                    m_dnsSetFunction.SendMessage(new WarningMsgEventArgs("User entered invalid DNS IP address."));
                    m_dnsSetFunction.SendValue(NetworkSettings.Dns);
                }
            }
        }

        /// <summary>
        /// change between DHCP and manual IP adr
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="args"></param>
        private void ChangeIpAddrMode(GroupedEventSwitch obj, GroupedEventSwitchArgs args)
        {
            if ( m_functionsAvailableOnUi )
            {
                // Settings are applied on a pool thread so the input callback returns without
                // waiting on the adapter change.
                ThreadPool.QueueUserWorkItem( state =>
                                                    {
                                                        try
                                                        {
                                                            ThreadManager.AddAndSetDebugName( "IpModeChanged" );

                                                            // Same event filter as GroupedEventSwitch, so only a
                                                            // press or On selects a mode.
                                                            if ( args.SwitchValueArgs.SwitchValue == SwitchEventType.Press ||
                                                                 args.SwitchValueArgs.SwitchValue == SwitchEventType.On )
                                                            {
                                                                if ( args.SwitchFunction.Id.Name == ConnectivityDhcpFuncName )
                                                                {
                                                                    SeverityTraces.UserActionAlwaysTrace.TraceEvent(
                                                                        TraceEventType.Information,
                                                                        0,
                                                                        "Connectivity DHCP address mode called" );
                                                                    // Choosing either mode also switches the adapter on.
                                                                    NetworkSettings.AdapterEnabled = true;
                                                                    NetworkSettings.DhcpEnabled = true;
                                                                }
                                                                else
                                                                {
                                                                    if ( args.SwitchFunction.Id.Name ==
                                                                         ConnectivityManualName )
                                                                    {
                                                                        SeverityTraces.UserActionAlwaysTrace.TraceEvent(
                                                                            TraceEventType.Information,
                                                                            0,
                                                                            "Connectivity Static address mode called" );
                                                                        NetworkSettings.AdapterEnabled = true;
                                                                        NetworkSettings.DhcpEnabled = false;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        catch ( Exception e )
                                                        {
                                                            // Exceptions are logged here because an unhandled
                                                            // one on a pool thread would end the process.
                                                            s_trace.TraceEvent(
                                                                TraceEventType.Error,
                                                                0,
                                                                "IpModeChanged: {0}",
                                                                e );
                                                        }
                                                        finally
                                                        {
                                                            ThreadManager.ClearDebugName();
                                                        }
                                                    } );
            }            
        }

        /// <summary>
        /// Update the display functions in response to IP address setting changes.
        /// </summary>
        private void OnNetworkSettingsChange(object sender, EventArgs e)
        {
            if( m_functionsAvailableOnUi )
            {
                UpdateIpSettingsDisplays( );
            }
        }

        /// <summary>
        /// UPdate the IP address setting display functions.
        /// </summary>
        private void UpdateIpSettingsDisplays()
        {
            bool dhcpIsEnabled = NetworkSettings.DhcpEnabled;
            // Address, gateway and mask are editable only in manual mode with the adapter on; DNS
            // stays editable whenever the adapter is on.
            bool ipSettingsInputEnabled = NetworkSettings.AdapterEnabled && !dhcpIsEnabled; // enable input only when DHCP is off and the eth adapter is on

            m_ipAddrSetFunction.SendValue( NetworkSettings.Ip );
            m_dnsSetFunction.SendValue( NetworkSettings.Dns );
            m_subnetSetFunction.SendValue( NetworkSettings.Subnet );
            m_routerSetFunction.SendValue( NetworkSettings.Router );

            // LEDs follow the stored setting, so a mode change that did not take effect is shown
            // as it actually is.
            m_dhcpFunction.SendToDisplays( NetworkSettings.DhcpEnabled ? LedValueEventArgs.On : LedValueEventArgs.Off );
            m_manualFunction.SendToDisplays( NetworkSettings.DhcpEnabled ? LedValueEventArgs.Off : LedValueEventArgs.On ); 

            SetIpSettingsInputValidity( ipSettingsInputEnabled ? InputValidity.InputValid : InputValidity.InputInvalid);
            m_dnsSetFunction.SetInputValidity( NetworkSettings.AdapterEnabled ? InputValidity.InputValid : InputValidity.InputInvalid, true /*always show DNS*/);
        }

        /// <summary>
        /// Set the IP address setting function input validity.
        /// </summary>
        /// <param name="validity">the new input validity</param>
        private void SetIpSettingsInputValidity(InputValidity validity)
        {
            m_ipAddrSetFunction.SetInputValidity( validity, true /*always show IP Adrs*/);
            m_routerSetFunction.SetInputValidity( validity, true /*always show default route*/);
            m_subnetSetFunction.SetInputValidity( validity, true /*always show subnet*/);
        }

        #endregion // #Private Methods
    }
}

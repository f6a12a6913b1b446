/*
 * Edits an adapter's IPv4 settings for a view: DHCP or fixed mode plus address, subnet mask and
 * gateway, with validity flags and commands bound by the view. Settings received in HandleDisplay
 * are kept in LastReceivedArgs, which serves two purposes: it is the baseline that decides whether
 * anything changed, and it is the fallback for blank input. Each address setter and mode switch
 * runs CheckForChangedSettings, which sets IpInfoChanged. SendSettings sends only when
 * IpInfoChanged is set and marks a change as in progress. The next HandleDisplay clears that flag.
 */
using PRIRORA.NetworkTypes;
using System.Net;
using System.Windows;
using System.Windows.Input;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkUtils;

namespace PRIRORA.UIFramework.Assigner
{
    public class IpAddressSettingsViewModel : AssignerControlViewModel
    {
        /// <summary>
        /// LastReceivedArgs must exist before any setter runs, because the address setters and
        /// SetAddressMode read it.
        /// </summary>
        public IpAddressSettingsViewModel() : base()
        {
            settingsEditable = true;

            LastReceivedArgs = new IpSettingsValueEventArgs();

            InitializeCommands();
        }

        #region Fields

        private string ipAddress;
        private string netmask;
        private string gateway;
        private bool ipInfoChanged;
        private bool addressesEditable;
        private bool settingsChangeInProgress;
        private bool settingsEditable;
        private string connectionName;
        private string configurationError;
        private bool modeIsChangingToFixed;
        private AdapterAddressMode mode;
        private bool ipAddressValid;
        private bool netmaskValid;
        private bool gatewayAddressValid;
        private ICommand setDhcpCommand;
        private ICommand setFixedCommand;
        private ICommand sendSettingsCommand;

        #endregion // Fields

        #region Properties

        /// <summary>
        /// Baseline for change detection and the source of values when an address is cleared or
        /// DHCP is reselected.
        /// </summary>
        protected IpSettingsValueEventArgs LastReceivedArgs { get; set; }

        /// <summary>
        /// DhcpMode and FixedMode are derived from this value, so a change raises notifications for
        /// those two instead of for Mode itself.
        /// </summary>
        protected AdapterAddressMode Mode
        {
            get { return mode; }
            set
            {
                if (value != mode)
                {
                    mode = value;
                    OnPropertyChanged("DhcpMode");
                    OnPropertyChanged("FixedMode");
                }
            }
        }

        /// <summary>
        /// Editing is blocked while a sent change awaits its reply, even when changes are otherwise
        /// allowed.
        /// </summary>
        public bool SettingsEditable
        {
            get { return !SettingsChangeInProgress && settingsEditable; }
        }

        public bool SettingsChangeInProgress
        {
            get { return settingsChangeInProgress; }
            set
            {
                if (value != settingsChangeInProgress)
                {
                    settingsChangeInProgress = value;
                    OnPropertyChanged("SettingsChangeInProgress");
                    OnPropertyChanged("SettingsEditable");
                }
            }
        }

        public bool IpInfoChanged
        {
            get { return ipInfoChanged; }
            set
            {
                if (value != ipInfoChanged)
                {
                    ipInfoChanged = value;
                    OnPropertyChanged("IpInfoChanged");
                }
            }
        }

        public bool IpAddressValid
        {
            get { return ipAddressValid; }
            private set { ipAddressValid = value; }
        }

        public bool NetmaskValid
        {
            get { return netmaskValid; }
            private set { netmaskValid = value; }
        }

        public bool GatewayAddressValid
        {
            get { return gatewayAddressValid; }
            private set { gatewayAddressValid = value; }
        }

        public bool AddressesEditable
        {
            get { return addressesEditable; }
            set
            {
                if (value != addressesEditable)
                {
                    addressesEditable = value;
                    OnPropertyChanged("AddressesEditable");
                }
            }
        }

        public bool DhcpMode
        {
            get { return Mode == AdapterAddressMode.Dhcp; }
        }

        public bool FixedMode
        {
            get { return Mode == AdapterAddressMode.Fixed; }
        }

        public bool ModeIsChangingToFixed
        {
            get { return modeIsChangingToFixed; }
            set
            {
                if (value != modeIsChangingToFixed)
                {
                    modeIsChangingToFixed = value;
                    OnPropertyChanged("ModeIsChangingToFixed");
                }
            }
        }

        /// <summary>
        /// The setter compares against the typed text, but the stored text may then differ, because
        /// a valid address is replaced by its parsed form.
        /// </summary>
        public string IpAddress
        {
            get { return ipAddress; }
            set
            {
                if (value != ipAddress)
                {
                    ipAddress = value;

                    // Clearing the box restores the last received address instead of leaving it
                    // empty.
                    if (string.IsNullOrWhiteSpace(ipAddress))
                    {
                        ipAddress = LastReceivedArgs.IpAddress;
                    }

                    // An invalid address is still stored as typed; only the flag marks it, and the
                    // flag then holds IpInfoChanged false.
                    IpAddressValid = CheckIpAddrFormat(ipAddress);

                    if (IpAddressValid)
                    {
                        _ = IPAddress.TryParse(ipAddress, out IPAddress ipAddrObj);
                        ipAddress = ipAddrObj.ToString();
                    }

                    OnPropertyChanged("IpAddressValid");
                    OnPropertyChanged("IpAddress");

                    CheckForChangedSettings();
                }
            }
        }

        public string SubnetMask
        {
            get { return netmask; }
            set
            {
                if (value != netmask)
                {
                    netmask = value;

                    // Same fallback as the address: a blank mask reverts to the last received
                    // mask.
                    if (string.IsNullOrWhiteSpace(netmask))
                    {
                        netmask = LastReceivedArgs.SubnetMask;
                    }

                    NetmaskValid = CheckIpAddrFormat(netmask);

                    // Normalising the mask makes an equivalent spelling of the received mask
                    // compare equal and not count as a change.
                    if (NetmaskValid)
                    {
                        _ = IPAddress.TryParse(netmask, out IPAddress ipAddrObj);
                        netmask = ipAddrObj.ToString();
                    }

                    OnPropertyChanged("NetmaskValid");
                    OnPropertyChanged("SubnetMask");

                    CheckForChangedSettings();
                }
            }
        }

        public string GatewayAddress
        {
            get { return gateway; }
            set
            {
                if (value != gateway)
                {
                    gateway = value;

                    if (string.IsNullOrWhiteSpace(gateway))
                    {
                        gateway = LastReceivedArgs.Gateway;
                    }

                    // Like the address and mask, a valid gateway is replaced by its parsed form, so
                    // a different spelling of the same gateway does not count as a change.
                    GatewayAddressValid = CheckIpAddrFormat(gateway);

                    if (GatewayAddressValid)
                    {
                        _ = IPAddress.TryParse(gateway, out IPAddress ipAddrObj);
                        gateway = ipAddrObj.ToString();
                    }

                    OnPropertyChanged("GatewayAddressValid");
                    OnPropertyChanged("GatewayAddress");

                    CheckForChangedSettings();
                }
            }
        }

        public string AdapterControlPanelName
        {
            get { return connectionName; }
            set
            {
                if (value != connectionName)
                {
                    connectionName = value;
                    OnPropertyChanged("AdapterControlPanelName");
                }
            }
        }

        public string ConfigurationErrorStr
        {
            get { return configurationError; }
            set
            {
                if (value != configurationError)
                {
                    configurationError = value;
                    OnPropertyChanged("ConfigurationErrorStr");
                    OnPropertyChanged("ConfigurationErrorStatus");
                }
            }
        }

        /// <summary>
        /// True whenever the error text holds any non-whitespace character; it has no setter and is
        /// refreshed through ConfigurationErrorStr.
        /// </summary>
        public bool ConfigurationErrorStatus
        {
            get { return !string.IsNullOrWhiteSpace(configurationError); }
        }

        public ICommand SetDhcpCommand
        {
            get { return setDhcpCommand; }
            private set { setDhcpCommand = value; }
        }

        public ICommand SetFixedCommand
        {
            get { return setFixedCommand; }
            private set { setFixedCommand = value; }
        }

        public ICommand SendSettingsCommand
        {
            get { return sendSettingsCommand; }
            private set { sendSettingsCommand = value; }
        }

        #endregion // Properties

        #region Methods

        /// <summary>
        /// Called from outside to allow or block editing. The in-progress flag is combined in the
        /// SettingsEditable getter.
        /// </summary>
        public void UpdateSettingsChangesAllowed(bool allowed)
        {
            if (settingsEditable != allowed)
            {
                settingsEditable = allowed;
                OnPropertyChanged("SettingsEditable");
            }
        }

        /// <summary>
        /// Resets the view to DHCP with all-zero addresses. SetAddressMode runs first, so its
        /// restore of the received values is then overwritten by the zeros.
        /// </summary>
        protected override void HandlePrepare(PrepareEventArgs valueEventArgs)
        {
            SetAddressMode(AdapterAddressMode.Dhcp);
            IpAddress = "0.0.0.0";
            SubnetMask = "0.0.0.0";
            GatewayAddress = "0.0.0.0";
            AdapterControlPanelName = "";
            ConfigurationErrorStr = "";
            SettingsChangeInProgress = false;
        }

        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            // Only IP settings arguments are handled; any other argument type leaves the view
            // unchanged.
            if (valueEventArgs is IpSettingsValueEventArgs eventArgs)
            {
                // Stored before SetAddressMode, so the mode comparison there sees the new baseline
                // and takes the branch that restores the received values.
                LastReceivedArgs = eventArgs;
                SetAddressMode(LastReceivedArgs.Mode);
                UpdateIpSettings(LastReceivedArgs);
                AddressesEditable = (Mode == AdapterAddressMode.Fixed);
                ConfigurationErrorStr = eventArgs.ConfigurationErrorString;
                // A received reply ends the busy state that SendSettings started.
                SettingsChangeInProgress = false;
            }
        }

        protected void UpdateIpSettings(IpSettingsValueEventArgs args)
        {
            IpAddress = args.IpAddress;
            SubnetMask = args.SubnetMask;
            GatewayAddress = args.Gateway;
            AdapterControlPanelName = args.ConnectionName;
        }

        /// <summary>
        /// Each command ignores its parameter and only forwards to the matching method.
        /// </summary>
        private void InitializeCommands()
        {
            SetDhcpCommand = new AttachedCommandBehavior.SimpleCommand
            {
                ExecuteDelegate = (x => ExecuteSetDhcp(x))
            };

            SetFixedCommand = new AttachedCommandBehavior.SimpleCommand
            {
                ExecuteDelegate = (x => ExecuteSetFixed(x))
            };

            SendSettingsCommand = new AttachedCommandBehavior.SimpleCommand
            {
                ExecuteDelegate = (x => ExecuteSendSettings(x))
            };
        }

        /// <summary>
        /// While the change is in progress, SettingsEditable is false until HandleDisplay resets
        /// the flag.
        /// </summary>
        protected virtual void SendSettings()
        {
            if (IpInfoChanged)
            {
                SettingsChangeInProgress = true;
                EventAssignerControl.Send(new IpSettingsValueEventArgs
                {
                    Mode = Mode,
                    IpAddress = IpAddress,
                    Gateway = GatewayAddress,
                    SubnetMask = SubnetMask
                });
            }

            // Cleared whether or not anything was sent.
            ModeIsChangingToFixed = false;
        }

        /// <summary>
        /// IpInfoChanged is set only when all three addresses are valid and at least one address or
        /// the mode differs from the baseline. For example, if DHCP was received and the user picks
        /// Fixed, the defaults are valid and the mode differs, so it becomes true.
        /// </summary>
        protected void CheckForChangedSettings()
        {
            bool allIpAddrInfoValid = IpAddressValid && NetmaskValid && GatewayAddressValid;

            IpInfoChanged = allIpAddrInfoValid &&
                (
                    ipAddress != LastReceivedArgs.IpAddress ||
                    netmask != LastReceivedArgs.SubnetMask ||
                    gateway != LastReceivedArgs.Gateway ||
                    Mode != LastReceivedArgs.Mode
                );

            // Addresses can be edited only in fixed mode.
            AddressesEditable = (Mode == AdapterAddressMode.Fixed);
        }

        protected void SetAddressMode(AdapterAddressMode mode)
        {
            Mode = mode;

            // Only a switch into fixed mode away from the received mode fills the default fixed
            // values. Every other case, including a return to DHCP, restores the received values
            // and discards edits.
            if (mode == AdapterAddressMode.Fixed &&
                mode != LastReceivedArgs.Mode)
            {
                IpAddress = "192.168.1.253";
                SubnetMask = "255.255.255.0";
                GatewayAddress = "0.0.0.0";

                ModeIsChangingToFixed = true;
            }
            else
            {
                ModeIsChangingToFixed = false;
                UpdateIpSettings(LastReceivedArgs);
            }

            // Needed when the mode changed but no address did: the setters then skip their own
            // check, so IpInfoChanged would otherwise stay stale.
            CheckForChangedSettings();
        }

        /// <summary>
        /// All three address setters use this check.
        /// </summary>
        protected bool CheckIpAddrFormat(string ipStr)
        {
            return IpAddressUtils.ValidIpv4String(ipStr);
        }

        private void ExecuteSetDhcp(object nameToken)
        {
            SetAddressMode(AdapterAddressMode.Dhcp);
        }

        private void ExecuteSetFixed(object nameToken)
        {
            SetAddressMode(AdapterAddressMode.Fixed);
        }

        private void ExecuteSendSettings(object nameToken)
        {
            SendSettings();
        }

        #endregion // Methods
    }
}

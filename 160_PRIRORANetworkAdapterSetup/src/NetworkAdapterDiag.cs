/*
 * Adds a console command level for one network adapter and sends each command to the AdapterConfig
 * given to the constructor. The level is named from the adapter Id's string form. Commands with
 * arguments read them through UserArgumentValues and do nothing when a mandatory argument is
 * missing. The optional DNS and gateway arguments, when absent, clear the setting instead. Both
 * restart commands first check the adapter's PnP device id and print a message instead of
 * restarting when it does not qualify.
 */
namespace PRIRORA.NetworkAdapterSetup
{
    #region #using Directives

    using System;
    using System.Linq;
    using NetworkUtils;
    using PRIRORA.CmdInterp;

    #endregion // #using Directives

    /// <summary>
    /// This class provides a set of network configuration diagnostics.
    /// </summary>
    public class NetworkAdapterDiag
    {
        #region Private Members
        
        /// <summary>
        /// Every command handler acts on this adapter. It must be set before AddCommands runs,
        /// because the level name is taken from its Id.
        /// </summary>
        private readonly AdapterConfig m_config;

        #endregion // Private Members

        #region #Public Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="config">the config to diagnose</param>
        /// <param name="level">the command level to add to</param>
        public NetworkAdapterDiag(AdapterConfig config, CmdLevel level )
        {
            m_config = config;
            AddCommands( level );
        }

        #endregion #Public Constructors

        #region Private Functions

        private void AddCommands(CmdLevel parentlevel )
        {            
            // The same Id text names the sub-level and starts its help text, followed by " adapter
            // setup".
            string name = m_config.Id.ToString();
            var level = new CmdLevel(name, name + " adapter setup");
            // The sub-level is attached to the parent before its commands are added. The commands
            // added below still appear under it because they are added to the same object.
            parentlevel.AddCmd(level);
            level.AddCmd(new Cmd("SHOW", "Show adapter configuration.", ShowInfoCmd));
            level.AddCmd(new Cmd("WMI", "Show WMI data for adapter.", AllInfoCmd));
            level.AddCmd(new Cmd("FIXED", "Set interface Fixed addressing mode.", FixedCmd));
            level.AddCmd(new Cmd("DHCP", "Set interface DHCP addressing mode.", DhcpCmd));
            // IP and MASK take mandatory arguments. DNS and GATEway take optional ones whose
            // absence means clear.
            level.AddCmd(new Cmd("IP", "Set interface fixed IP address.", IpCmd, new MandatoryArgument("ipaddr", "Fixed IP address.")));
            level.AddCmd(new Cmd("DNS", "Set or clear interface DNS server addresses. ", DnsCmd, new OptionalArgument("dnsaddrs", "DNS addresses separated by spaces, or leave blank for clear")));
            level.AddCmd(new Cmd("MASK", "Set interface subnet mask.", SubnetCmd, new MandatoryArgument("netmask", "Netmask address.")));
            level.AddCmd(new Cmd("GATEway", "Set or clear default gateway (route) for interface.", GatewayCmd, new OptionalArgument("gateway", "default gateway address, or leave blank for clear.")));
            // The state is parsed as an integer. Any value above zero enables the adapter, and
            // zero or a negative value disables it.
            level.AddCmd(new Cmd("ENABLE", "Set Interface On/Off state.", EnableCmd, new MandatoryArgument("state", "State of interface (0 or 1).")));
            level.AddCmd(new Cmd("RESTARTDEV", "Restart adapter.", RestartDeviceCmd));
            level.AddCmd(new Cmd("RESTARTUSBHUB", "Restart adapter USB hub, if a USB adapter.", RestartUsbHubCmd));
        }

        #region Console Commands
        
        /// <summary>
        /// Diagnostic command for showing basic interface info.
        /// </summary>
        private void ShowInfoCmd()
        {             
            m_config.WriteConfigToConsole();
        }

        /// <summary>
        /// Diagnostic command for showing all available information.
        /// </summary>
        private void AllInfoCmd()
        {
            m_config.WriteWmiInfoToConsole();
        }

        /// <summary>                   
        /// Enter Fixed mode and configure TCP/IP.
        /// </summary>
        private void FixedCmd()
        {
            m_config.SetFixedMode(null, null);
        }

        /// <summary>                   
        /// Enter Dhcp mode.
        /// </summary>
        private void DhcpCmd()
        {
            m_config.SetDhcpMode();
        }

        /// <summary>
        /// Set a fixed IP address
        /// </summary>
        /// <param name="arg">argument with mandatory ip adr</param>
        private void IpCmd(UserArgumentValues arg)
        {
            string addr;
            // If no address can be read, the command does nothing and prints nothing.
            if (arg.GetValueForArgument("ipaddr", out addr))
            {
                Console.WriteLine("Setting fixed IP address " + addr);
                m_config.SetFixedIpAddress(addr);                
            }
        }

        /// <summary>
        /// set DNS addresses
        /// </summary>
        /// <param name="arg">argument with 0..N dns adrs</param>
        private void DnsCmd(UserArgumentValues arg)
        {
            string addrs;
            if (arg.GetValueForArgument("dnsaddrs", out addrs))
            {                
                Console.WriteLine("Setting DNS addresses {0}", addrs);
                // The list is split on single spaces, so "a b" gives two entries. Two spaces in a
                // row produce an empty entry, which is passed on unchanged.
                m_config.SetFixedDns(addrs.Split(' '));
            }
            else
            {
                // With no argument, a one-element array holding an empty string is passed, which
                // this command uses as its clear request.
                m_config.SetFixedDns(new[] { "" });
            }
        }
        
        /// <summary>        
        /// Set a fixed netmask.
        /// </summary>
        private void SubnetCmd(UserArgumentValues arg)
        {
            string mask;
            if (arg.GetValueForArgument("netmask", out mask))
            {
                mask = mask.Replace(" ", string.Empty);
                Console.WriteLine("Setting netmask {0}", mask);
                m_config.SetFixedNetmask(mask);
            }
        }

        /// <summary>
        /// Add a route to the default gateway.
        /// </summary>
        private void GatewayCmd(UserArgumentValues arg)
        {
            string gateway;
            if( arg.GetValueForArgument("gateway", out gateway))
            {
                // As with the mask, spaces are stripped so that one address remains. When the
                // argument is missing, the gateway is cleared instead.
                gateway = gateway.Replace(" ", string.Empty);
                Console.WriteLine("Setting gateway {0}", gateway);
                m_config.SetFixedGateway(gateway);
            }
            else
            {
                m_config.ClearGateway();                
            }
        }

        /// <summary>                   
        /// Enable/disable the interface.
        /// </summary>
        private void EnableCmd(UserArgumentValues arg)
        {
            int setEnable;
            if (arg.GetInt32ValueForArgument("state", out setEnable))
            {
                Console.WriteLine("Setting interface state to {0}", setEnable);
                m_config.SetAdapterEnabled(setEnable > 0);
            }
        }

        /// <summary>
        /// Restarts the USB hub, but only when the adapter's PnP device id shows that it is a USB
        /// device.
        /// </summary>
        private void RestartUsbHubCmd()
        {
            // The null check comes before Contains so that a missing id prints "Command not
            // available". Contains is case-sensitive, so only the upper-case "USB" matches.
            if (m_config.PnpDeviceId != null && m_config.PnpDeviceId.Contains("USB"))
            {
                Console.WriteLine("Restarting hub, please wait.");
                // This passes a fixed id string rather than m_config.PnpDeviceId, so the same
                // target is restarted whichever USB adapter this config describes.
                ConfigDspAdapter.RestartAdapter("USB\\VID_2109&PID_2811\\");
                Console.WriteLine("OK.");
            }
            else
                Console.WriteLine("Command not available");
        }

        private void RestartDeviceCmd()
        {
            // An id that is blank or all whitespace is treated as unavailable, the same as null.
            if (string.IsNullOrWhiteSpace(m_config.PnpDeviceId) == false)
            {
                Console.WriteLine("Restarting adapter, please wait.");
                ConfigDspAdapter.RestartAdapter(m_config.PnpDeviceId);
                Console.WriteLine("OK.");
            }
            else
            {
                Console.WriteLine("Device PNP ID is not available.");
            }            
        }

        #endregion // Console Commands

        #endregion // Private Functions
    }
}

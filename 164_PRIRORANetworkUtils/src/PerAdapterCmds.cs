/*
 * Registers a console command menu for one adapter under a parent command level. The constructor
 * creates a sub-level titled with the adapter ID and adds one command per action. The actions are
 * showing configuration or WMI data, switching between fixed and DHCP addressing, setting address,
 * mask, DNS and gateway, enabling or disabling, and restarting the device or a USB hub. Each
 * handler reads its argument, trims spaces where needed and hands the value to the AdapterConfig.
 * The class holds no state beyond that config.
 */
using System;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkUtils
{
    public class PerAdapterCmds
    {
        private readonly AdapterConfig m_config;

        /// <summary>
        /// Registration happens in the constructor, so creating the object is enough to add the
        /// commands under level.
        /// </summary>
        public PerAdapterCmds(AdapterConfig config, CmdLevel level)
        {
            m_config = config;
            AddCommands(level);
        }

        private void AddCommands(CmdLevel parentlevel)
        {
            var title = m_config.Id.ToString();

            // Each adapter gets its own level named by its ID, so the same command names can
            // repeat for every adapter.
            var level = new CmdLevel(title, title + " adapter setup");
            parentlevel.AddCmd(level);

            level.AddCmd(new Cmd("SHOW", "Show adapter configuration.", ShowInfoCmd));
            level.AddCmd(new Cmd("WMI", "Show WMI data for adapter.", AllInfoCmd));
            level.AddCmd(new Cmd("FIXED", "Set interface Fixed addressing mode.", FixedCmd));
            level.AddCmd(new Cmd("DHCP", "Set interface DHCP addressing mode.", DhcpCmd));
            // The argument is declared mandatory here, yet the handler still acts only if a value
            // comes back.
            level.AddCmd(new Cmd("IP", "Set interface fixed IP address.", IpCmd, new MandatoryArgument("ipaddr", "Fixed IP address.")));
            level.AddCmd(new Cmd("DNS", "Set or clear interface DNS server addresses. ", DnsCmd, new OptionalArgument("dnsaddrs", "DNS addresses separated by spaces, or leave blank for clear")));
            level.AddCmd(new Cmd("MASK", "Set interface subnet mask.", SubnetCmd, new MandatoryArgument("netmask", "Netmask address.")));
            level.AddCmd(new Cmd("GATEway", "Set or clear default gateway (route) for interface.", GatewayCmd, new OptionalArgument("gateway", "default gateway address, or leave blank for clear.")));
            level.AddCmd(new Cmd("ENABLE", "Set Interface On/Off state.", EnableCmd, new MandatoryArgument("state", "State of interface (0 or 1).")));

            level.AddCmd(new Cmd("RESTARTDEV", "Restart adapter.", RestartDeviceCmd));
            level.AddCmd(new Cmd("RESTARTUSBHUB", "Restart adapter USB hub, if a USB adapter.", RestartUsbHubCmd));
        }

        private void ShowInfoCmd() { m_config.WriteConfigToConsole(); }
        private void AllInfoCmd() { m_config.WriteWmiInfoToConsole(); }
        private void FixedCmd() { m_config.SetFixedMode(null, null); }
        private void DhcpCmd() { m_config.SetDhcpMode(); }

        private void IpCmd(UserArgumentValues arg)
        {
            string ip;
            if (arg.GetValueForArgument("ipaddr", out ip))
            {
                Console.WriteLine("Setting fixed IP address " + ip);
                m_config.SetFixedIpAddress(ip);
            }
        }

        private void DnsCmd(UserArgumentValues arg)
        {
            string dnsArg;
            if (arg.GetValueForArgument("dnsaddrs", out dnsArg))
            {
                Console.WriteLine("Setting DNS addresses {0}", dnsArg);
                // Empty entries from repeated spaces are dropped, e.g. "a  b" yields two items.
                m_config.SetFixedDns(dnsArg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries), false);
            }
            else // No address given, clear the dns
            {
                // The list is passed as one empty entry rather than as an empty array.
                m_config.SetFixedDns(new string[]{""}, false);
            }
        }

        private void SubnetCmd(UserArgumentValues arg)
        {
            string str;
            if ( arg.GetValueForArgument("netmask", out str) )
            {
                str = str.Replace(" ", String.Empty);
                Console.WriteLine("Setting netmask {0}", str);
                m_config.SetFixedNetmask(str);
            }
        }

        private void GatewayCmd(UserArgumentValues arg)
        {
            string gateway;
            if (arg.GetValueForArgument("gateway", out gateway) )
            {
                // Same space stripping as the netmask command, before the value is set.
                gateway = gateway.Replace(" ", String.Empty);
                Console.WriteLine("Setting gateway {0}", gateway);
                m_config.SetFixedGateway(gateway);
            }
            else // No gateway given, clear the gateway
            {
                m_config.ClearGateway();
            }
        }

        private void EnableCmd(UserArgumentValues arg)
        {
            int name;
            // Any value above zero enables the adapter, so 1 or 5 enable while 0 or -1 disable.
            // When no integer comes back, nothing happens.
            if ( arg.GetInt32ValueForArgument("state", out name) )
            {
                Console.WriteLine("Setting interface state to {0}", name);
                m_config.SetAdapterEnabled(name > 0);
            }
        }

        private void RestartUsbHubCmd()
        {
            // Available only when the adapter's PnP ID contains "USB". The restart then targets
            // the fixed hub ID string below, not this adapter's own ID.
            if (m_config.PnpDeviceId != null && m_config.PnpDeviceId.Contains("USB"))
            {
                Console.WriteLine("Restarting hub, please wait.");
                ConfigDspAdapter.RestartAdapter(@"USB\VID_2109&PID_2811\");
                Console.WriteLine("OK.");
            }
            else
                Console.WriteLine("Command not available");
        }

        private void RestartDeviceCmd()
        {
            // A null, empty or blank PnP ID is reported to the console instead of being passed to
            // RestartAdapter.
            if (string.IsNullOrWhiteSpace(m_config.PnpDeviceId))
            {
                Console.WriteLine("Device PNP ID is not available.");
            }
            else
            {
                Console.WriteLine("Restarting adapter, please wait.");
                ConfigDspAdapter.RestartAdapter(m_config.PnpDeviceId);
                Console.WriteLine("OK.");
            }
        }
    }
}

/*
 * Builds one command-interpreter level for a single adapter under a parent level and routes each
 * command to the matching AdapterConfig action. Registration happens inside the constructor, so
 * constructing the object is what adds the commands. Handlers with arguments act only when the
 * argument is present, except DNS and GATEway, where a missing value clears the setting.
 */
using System;
using PRIRORA.CmdInterp;

namespace PRIRORA.NetworkUtils.Platform
{
	public class PerAdapterCmds
	{
		private readonly AdapterConfig m_config;

		public PerAdapterCmds(AdapterConfig config, CmdLevel level)
		{
			m_config = config;

			AddCommands(level);
		}

		private void AddCommands(CmdLevel parentlevel)
		{
			// The level name is built only from ConnectionName, e.g. "Eth1" gives "Eth1(GUID:
			// Eth1)".
			var name = m_config.ConnectionName + "(GUID: " + m_config.ConnectionName + ")";

			var levelAdapter = new CmdLevel(name, name + " adapter setup");
			parentlevel.AddCmd(levelAdapter);

			levelAdapter.AddCmd(new Cmd("SHOW", "Show adapter configuration.", ShowInfoCmd));

			levelAdapter.AddCmd(new Cmd("WMI", "Show WMI data for adapter.", AllInfoCmd));

			levelAdapter.AddCmd(new Cmd("FIXED", "Set interface Fixed addressing mode.", FixedCmd));
			levelAdapter.AddCmd(new Cmd("DHCP", "Set interface DHCP addressing mode.", DhcpCmd));

			levelAdapter.AddCmd(new Cmd("IP",
				"Set interface fixed IP address.",
				IpCmd,
				new MandatoryArgument("ipaddr", "Fixed IP address.")));

			levelAdapter.AddCmd(new Cmd("DNS",
				"Set or clear interface DNS server addresses. ",
				DnsCmd,
				new OptionalArgument("dnsaddrs",
					"DNS addresses separated by spaces, or leave blank for clear")));

			levelAdapter.AddCmd(new Cmd("MASK",
				"Set interface subnet mask.",
				SubnetCmd,
				new MandatoryArgument("netmask", "Netmask address.")));

			levelAdapter.AddCmd(new Cmd("GATEway",
				"Set or clear default gateway (route) for interface.",
				GatewayCmd,
				new OptionalArgument("gateway",
					"default gateway address, or leave blank for clear.")));

			levelAdapter.AddCmd(new Cmd("ENABLE",
				"Set Interface On/Off state.",
				EnableCmd,
				new MandatoryArgument("state", "State of interface (0 or 1).")));

			levelAdapter.AddCmd(new Cmd("RESTARTDEV", "Restart adapter.", RestartDeviceCmd));
		}


		private void ShowInfoCmd()
		{
			m_config.WriteConfigToConsole();
		}

		private void AllInfoCmd()
		{
			m_config.WriteWmiInfoToConsole();
		}

		private void FixedCmd()
		{
			m_config.SetFixedMode();
		}

		private void DhcpCmd()
		{
			m_config.SetDhcpMode();
		}

		/// <summary>
		/// Without an ipaddr value nothing is changed or printed.
		/// </summary>
		private void IpCmd(UserArgumentValues arg)
		{
			if (arg.GetValueForArgument("ipaddr", out string ipaddr))
			{
				Console.WriteLine("Setting fixed IP address " + ipaddr);

				m_config.SetFixedIpAddress(ipaddr);
			}
		}

		private void DnsCmd(UserArgumentValues arg)
		{
			// No value clears DNS by passing a single empty string.
			if (!arg.GetValueForArgument("dnsaddrs", out string dnsaddrs))
			{
				m_config.SetFixedDns(new[] { "" });
			}
			else
			{
				Console.WriteLine("Setting DNS addresses {0}", dnsaddrs);
				// Empty entries from repeated spaces are dropped, e.g. "a  b" yields two items.
				m_config.SetFixedDns(dnsaddrs.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
			}
		}

		private void SubnetCmd(UserArgumentValues arg)
		{
			if (arg.GetValueForArgument("netmask", out string netmask))
			{
				netmask = netmask.Replace(" ", string.Empty);
				Console.WriteLine("Setting netmask {0}", netmask);
				m_config.SetFixedNetmask(netmask);
			}
		}

		/// <summary>
		/// Spaces are stripped as for the netmask; no value removes the gateway instead of setting
		/// one.
		/// </summary>
		private void GatewayCmd(UserArgumentValues arg)
		{
			if (arg.GetValueForArgument("gateway", out string gateway))
			{
				gateway = gateway.Replace(" ", string.Empty);
				Console.WriteLine("Setting gateway {0}", gateway);

				m_config.SetFixedGateway(gateway);
			}
			else
			{
				m_config.ClearGateway();
			}
		}

		private void EnableCmd(UserArgumentValues arg)
		{
			// Any positive number enables the adapter and 0 or a negative number disables it; if
			// no integer is obtained, nothing happens.
			if (arg.GetInt32ValueForArgument("state", out int state))
			{
				Console.WriteLine("Setting interface state to {0}", state);

				m_config.SetAdapterEnabled(state > 0);
			}
		}

		private void RestartDeviceCmd()
		{
			// A restart needs the PnP device ID, so the command stops early when it is blank.
			if (string.IsNullOrWhiteSpace(m_config.PnpDeviceId))
			{
				Console.WriteLine("Device PNP ID is not available.");
				return;
			}

			Console.WriteLine("Restarting adapter, please wait.");
			m_config.RestartAdapter();
			Console.WriteLine("OK.");
		}
	}
}

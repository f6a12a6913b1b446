/*
 * Prints, for each given routing device, a table of the switch VLAN configurations that its
 * handler supports. VlanConfigEntry.FromDevice reads the device's switch VLAN handler and wraps
 * each supported configuration with two flags: whether it is the current configuration and whether
 * it is the one applied on reboot. PublishAssistant pairs each device with its entries and passes
 * them to the shared Tabulator. If the handler reports no configurations, it prints a notice
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolteRen.ConMon;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	static class DiskScope
	{
		/// <summary>
		/// In the port masks column, each mask is written in uppercase hex and the masks are joined
		/// by spaces, so masks 255 and 16 print as "FF 10".
		/// </summary>
		static readonly Tabulator<VlanConfigEntry> configTable = new Tabulator<VlanConfigEntry>
		(
			new ColumnDefinition<VlanConfigEntry>("name",d => d.Config.Name),
			new ColumnDefinition<VlanConfigEntry>("ID", d => d.Config.Id),
			new ColumnDefinition<VlanConfigEntry>("current", d => d.IsCurrent.ToCheckMarkString()),
			new ColumnDefinition<VlanConfigEntry>("on reboot", d => d.IsOnReboot.ToCheckMarkString()),
			new ColumnDefinition<VlanConfigEntry>("port masks", d => d.Config.VlanPortMasks.Select(m => m.ToString("X")).AsString(false, false, " "))
		);

		public static void  PublishAssistant(IEnumerable<RoutingDevice> devices, bool tabulatorOption)
		{
			foreach(var panes in devices.Select(d => new StreamScope<RoutingDevice, VlanConfigEntry[]>(d, VlanConfigEntry.FromDevice(d))))
			{
				// FromDevice returns a null array when the handler's SupportedSwitchVlanConfigs is
				// null. In that case the device gets only the notice and the loop moves on.
				if(panes.configs == null)
				{
					Console.WriteLine("No switch VLAN configurations available for {0}.", panes.device);
					continue;
				}

				Console.WriteLine("Switch VLAN configuration for {0}:", panes.device);
				Console.WriteLine(configTable.Tabulate(panes.configs, tabulatorOption));
			}
		}

		class VlanConfigEntry 
		{
			SwitchVlanConfig config;
			bool isCurrent;
			bool isOnReboot;

			VlanConfigEntry(SwitchVlanConfig config, bool isCurrent, bool isOnReboot)
			{
				Config      = config;
				IsCurrent   = isCurrent;
				IsOnReboot  = isOnReboot;
			}

			public static VlanConfigEntry[] FromDevice(RoutingDevice device)
			{
				var factory = new EntryFactory();
				factory.handler = device.SwitchVlanConfigHandler;
				var configs     = factory.handler.SupportedSwitchVlanConfigs;
				if(configs == null) return null;

				return configs.Select(factory.Create).ToArray();
			}
			
			public SwitchVlanConfig Config
			{
				get
				{ 
					return config;
				}
				private set
				{ 
					config = value;
				}
			}
			
			public bool IsCurrent
			{
				get
				{ 
					return isCurrent;
				}
				private set
				{ 
					isCurrent = value;
				}
			}
			
			public bool IsOnReboot
			{
				get
				{ 
					return isOnReboot;
				}
				private set
				{ 
					isOnReboot = value;
				}
			}

			sealed class EntryFactory 
			{
				public DeviceSwitchVlanConfigHandler handler;

				/// <summary>
				/// Both flags come from Equals against the handler's current and on-reboot
				/// configurations, so one entry can be marked both, one or neither. EntryFactory
				/// holds the handler so that Create can be passed straight to Select.
				/// </summary>
				internal VlanConfigEntry Create(SwitchVlanConfig config)
				{
					return new VlanConfigEntry
					(
						config,
						config.Equals(this.handler.CurrentSwitchVlanConfig),
						config.Equals(this.handler.SwitchVlanConfigOnReboot)
					);
				}
			}
		}
	}
}

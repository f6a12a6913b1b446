/*
 * Provides the CONFIGSWITCHVLAN command, which finds an existing device by name and asks its
 * switch VLAN config handler to apply a SwitchVlanId parsed from the second argument. The help
 * text of the id argument lists every SwitchVlanId name, filled into its {0} placeholder.
 */
using PRIRORA.CmdInterp;
using System;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.Routing;
using System.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	internal sealed class ConfigureDeviceSwitchVlanCommand : Command
	{
		/// <summary>
		/// The source level of Information lets the Information event traced below pass the
		/// source's filter.
		/// </summary>
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("ConfigureDeviceSwitchVlanCommand", SourceLevels.Information);

		private static readonly Argument deviceNameArgument = new MandatoryArgument
		(
			"device name",
			"Exact name of the device whose switch VLAN config is to be changed."
		);

		private static readonly Argument switchVlanIdArgument = new MandatoryArgument
		(
			"id",
			"Switch VLAN config to switch to; options are: {0}.",
			Enum.GetNames(typeof(SwitchVlanId)).AsString()
		);

		public override Cmd Cmd => new Cmd
		(
			"CONFIGSWITCHVLAN",
			"Configure switch VLAN at a given device.",
			ConfigureSwitchVlan,
			deviceNameArgument,
			switchVlanIdArgument
		);

		private void ConfigureSwitchVlan(UserArgumentValues args)
		{
			RoutingDevice device = GetExistingDeviceFromArg(args);
			// A null device ends the command before the VLAN argument is read.
			if (device == null)
			{
				return;
			}

			// If the id does not parse as a SwitchVlanId, nothing is traced or requested.
			if (args.GetEnumValueForArgument<SwitchVlanId>(switchVlanIdArgument.Name, out var switchVlanId))
			{
				trace.TraceEvent(TraceEventType.Information, 0, "Attempting to change the switch VLAN config of {0} to {1} via the command line.", device, switchVlanId);
				device.SwitchVlanConfigHandler.RequestSetSwitchVlanConfig(switchVlanId);
			}
		}
	}
}

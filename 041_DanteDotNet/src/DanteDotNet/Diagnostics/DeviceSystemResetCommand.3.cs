/*
 * Implements the SYSTEMRESET console command. Execute resolves an existing device from the device
 * name argument, parses the mode argument into a SystemResetMode, writes a warning-level trace and
 * then asks the device to reset. It returns without sending anything if either argument fails to
 * resolve.
 */
using System;
using System.Diagnostics;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	sealed class DeviceSystemResetCommand : Command
	{
		static readonly SeverityTraceSource trace    = new SeverityTraceSource("DeviceSystemResetCommand", SourceLevels.Information);
		static readonly Argument deviceNameArg     = new MandatoryArgument("device name", "Exact name of the device to which a system reset instruction is to be sent.");
		/// <summary>
		/// The help text is built from every SystemResetMode name joined with ", ", so the listed
		/// options always match the enum.
		/// </summary>
		static readonly Argument modeArg           = new MandatoryArgument("mode",        "System reset mode to undertake; options are: {0}.", Enum.GetNames(typeof(SystemResetMode)).AsString(false, false, ", "));

		public override Cmd Cmd
		{
			get
			{
				return new Cmd(
					         "SYSTEMRESET",
					         "Sends a system reset command to a device.",
					         Execute,
					         deviceNameArg,
					         modeArg
				         );
			}
		}

		void Execute(UserArgumentValues args)
		{
			var device = GetExistingDeviceFromArg(args);
			if(device == null) return;

			SystemResetMode mode;
			if(!args.GetEnumValueForArgument(modeArg.Name, out mode)) return;

			trace.TraceEvent(TraceEventType.Warning, 0, "Sending system reset command to {0} with mode {1}.", device, mode);
			device.RequestSystemReset(mode, "CmdCallback");
		}
	}
}

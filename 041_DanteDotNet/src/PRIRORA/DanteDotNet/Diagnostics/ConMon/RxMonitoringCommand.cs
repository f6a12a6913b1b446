/*
 * Groups monitoring subcommands such as START and STOP under RXMONitoring. A subcommand joins by
 * exporting the nested SubCommand type, which CommandGroup imports.
 */
using PRIRORA.CmdInterp;

namespace PRIRORA.DanteDotNet.Diagnostics.ConMon
{
	[System.ComponentModel.Composition.Export(typeof(Command))]
	internal class RxMonitoringCommand : CommandGroup<RxMonitoringCommand.SubCommand>
	{
        public RxMonitoringCommand()
		{
		}

		public override CmdLevel Level
		{
			get
			{
				return new CmdLevel("RXMONitoring",
					"Commands that configure the reception of monitoring messages.");
			}
		}

		public abstract class SubCommand : ConMon.Command
		{
		}
	}
}

/*
 * Shows or sets the ConMon client's control message timeout in milliseconds. With a usable
 * timeoutMs argument it writes the new value to DanteAPI.ConMonClient; otherwise it prints the
 * current value.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
	using System;

	using PRIRORA.CmdInterp;
	using PRIRORA.DanteDotNet;
	using PRIRORA.DanteDotNet.Diagnostics.ConMon;

	using SolteRen.ConMon;
	using PRIRORA.DanteDotNet.ConMon;

	internal sealed class ControlMessageTimeoutCommand : Command
	{
		private const string timeoutMs = "timeoutMs";

		public ControlMessageTimeoutCommand()
		{
		}

		public override CmdBase Cmd
		{
			get
			{
				return new Cmd(keywords: "ControlMessageTimeout",
					           description: "Set/show the control message timeout in msecs.",
					           cmdDelegate: RunCommand,
												 new OptionalArgument(timeoutMs,
													"The timeout to set in msecs."));
			}
		}

		private static void RunCommand(UserArgumentValues args)
		{
			// An argument that is absent or fails to parse as a uint falls to the show branch.
			// Entering "abc" therefore prints the current timeout instead of reporting an error.
			if (args.ArgumentIsPresent(timeoutMs) &&
				args.GetUInt32ValueForArgument(timeoutMs, out uint newTimeout))
			{
				Console.WriteLine(string.Format("Setting control message timeout to {0} msec", newTimeout ));
				DanteAPI.ConMonClient.ControlMessageTimeoutMs = newTimeout;
			}
			else
			{
			    Console.WriteLine(string.Format("Control message timeout is {0} msec", DanteAPI.ConMonClient.ControlMessageTimeoutMs));
			}
		}
	}
}

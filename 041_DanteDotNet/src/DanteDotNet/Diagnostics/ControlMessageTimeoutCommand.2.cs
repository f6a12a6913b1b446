/*
 * Shows or sets ControlMessageTimeoutMs on the shared ConMon client, depending on whether a usable
 * timeout argument is given.
 */
using System;

namespace PRIRORA.DanteDotNet.Diagnostics
{
internal sealed class ControlMessageTimeoutCommand : PRIRORA.DanteDotNet.Diagnostics.ConMon.Command
{
	/// <summary>
	/// One constant serves both the argument definition and the lookups, so the names cannot drift
	/// apart.
	/// </summary>
	private const string TimeoutArgumentName = "timeoutMs";

	public ControlMessageTimeoutCommand()
	{
	}

	public override PRIRORA.CmdInterp.CmdBase Cmd
	{
		get
		{
			return new PRIRORA.CmdInterp.Cmd("ControlMessageTimeout", "Set/show the control message timeout in msecs.", SetOrShowTimeout, new PRIRORA.CmdInterp.Argument[] { new PRIRORA.CmdInterp.OptionalArgument(TimeoutArgumentName, "The timeout to set in msecs.", Array.Empty<object>()) });
		}
	}

	private static void SetOrShowTimeout(PRIRORA.CmdInterp.UserArgumentValues args)
	{
		uint value;
		// Both checks must pass to set the value. An absent argument, or text that does not parse
		// as a uint (for example "abc"), falls through to showing the current timeout. A value of
		// 0 is not rejected here.
		if (args.ArgumentIsPresent(TimeoutArgumentName) && args.GetUInt32ValueForArgument(TimeoutArgumentName, out value))
		{
			Console.WriteLine($"Setting control message timeout to {value} msec");
			PRIRORA.DanteDotNet.DanteAPI.ConMonClient.ControlMessageTimeoutMs = value;
		}
		else
		{
			Console.WriteLine($"Control message timeout is {PRIRORA.DanteDotNet.DanteAPI.ConMonClient.ControlMessageTimeoutMs} msec");
		}
	}
}
}

/*
 * Starts or stops the shared ConMon client's diagnostic summary thread from an optional True/False
 * argument.
 */
using System;

namespace PRIRORA.DanteDotNet.Diagnostics
{
internal sealed class DiagSummaryThreadCommand : PRIRORA.DanteDotNet.Diagnostics.ConMon.Command
{
	public DiagSummaryThreadCommand()
	{
	}

	public override PRIRORA.CmdInterp.CmdBase Cmd
	{
		get
		{
			return new PRIRORA.CmdInterp.Cmd("DiagSummaryThread", "Start and Stop Diagnostic Summary Thread.", RunDiagSummaryThread, new PRIRORA.CmdInterp.Argument[] { new PRIRORA.CmdInterp.OptionalArgument("shouldRun", "(True|False) Whether to run the thread.", Array.Empty<object>()) });
		}
	}

	private void RunDiagSummaryThread(PRIRORA.CmdInterp.UserArgumentValues args)
	{
		// With no argument the command starts the thread, the same as passing True.
		if (!args.ArgumentIsPresent("shouldRun"))
		{
			PRIRORA.DanteDotNet.DanteAPI.ConMonClient.StartDiagnosticSummaryThread();
			return;
		}
		args.GetBoolValueForArgument("shouldRun", out var value);
		// Only a false value stops the thread; true starts it.
		if (value)
		{
			PRIRORA.DanteDotNet.DanteAPI.ConMonClient.StartDiagnosticSummaryThread();
		}
		else
		{
			PRIRORA.DanteDotNet.DanteAPI.ConMonClient.StopDiagnosticSummaryThread();
		}
	}
}
}

/*
 * Prints the current State of DanteAPI's domain handler to the console.
 */
using System;

namespace PRIRORA.DanteDotNet.Diagnostics
{
internal sealed class DomainStateCommand : PRIRORA.DanteDotNet.Diagnostics.Domains.Command
{
	public DomainStateCommand()
	{
	}

	public override PRIRORA.CmdInterp.Cmd Cmd
	{
		get
		{
			return new PRIRORA.CmdInterp.Cmd("State", "Show state of domain handler", ShowState);
		}
	}

	private void ShowState()
	{
		Console.WriteLine("State is: {0}", PRIRORA.DanteDotNet.DanteAPI.DomainHandler.State);
	}
}
}

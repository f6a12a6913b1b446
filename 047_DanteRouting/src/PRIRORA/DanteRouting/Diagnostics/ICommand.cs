/*
 * Contract for composable diagnostic parts that each provide one interpreter command.
 */
using PRIRORA.CmdInterp;

namespace PRIRORA.DanteRouting.Diagnostics
{
	public interface ICommand
	{
		CmdBase Cmd { get; }
	}
}

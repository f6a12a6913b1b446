/*
 * Exposes one command definition for registration under ConsoleRouting.
 */
using PRIRORA.CmdInterp;
namespace PRIRORA.ConsoleRouting.Diagnostics
{
	public interface ICommand
	{
		CmdBase Cmd
		{
			get;
		}
	}
}

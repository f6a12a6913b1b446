/*
 * Contract for commands that TempestCommandLevel imports and adds to its level.
 */
#region

using PRIRORA.CmdInterp;

#endregion

namespace PRIRORA.TempestDante.Diagnostics
{
	interface ITempestCommand
	{
		CmdBase GetCommand();
	}
}

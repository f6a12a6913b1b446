/*
 * Gives an abstract ICommand base whose explicit Cmd property throws NotSupportedException
 * whenever it is read.
 */
using System;
using PRIRORA.LiveDanteExpansion.DualDomain.Diagnostics;

namespace LiveDanteExpansion.DualDomain
{
	internal abstract class BuilderSerializerDriveConverter : ICommand
	{
		PRIRORA.CmdInterp.CmdBase ICommand.Cmd => throw new NotSupportedException();
	}
}

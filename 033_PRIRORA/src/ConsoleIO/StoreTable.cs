/*
 * Abstract base for console IO commands whose Cmd property always throws NotSupportedException.
 */
using System;
using PRIRORA.ConsoleIO.Diagnostics;

namespace ConsoleIO
{
	internal abstract class StoreTable : IConsoleIOCommand
	{
		protected StoreTable()
		{
		}

		PRIRORA.CmdInterp.ToolbarStream IConsoleIOCommand.Cmd
		{
			get { throw new NotSupportedException(); }
		}
	}
}

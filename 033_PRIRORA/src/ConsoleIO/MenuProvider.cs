/*
 * Abstract base for console IO commands; reading Cmd always throws NotSupportedException.
 */
using PRIRORA.ConsoleIO.Diagnostics;
using System;

namespace ConsoleIO
{
	abstract class MenuProvider : IConsoleIOCommand
	{
		protected MenuProvider() {}

		PRIRORA.CmdInterp.CmdBase IConsoleIOCommand.Cmd { get { throw new NotSupportedException(); } }
	}
}

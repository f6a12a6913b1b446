/*
 * Base type whose subclasses each expose one command-tree node through the Cmd property.
 */
using PRIRORA.CmdInterp;

namespace PRIRORA.DanteDotNet.Diagnostics.Browsing
{
	public abstract class Command
	{
		public abstract Cmd Cmd { get; }
	}
}

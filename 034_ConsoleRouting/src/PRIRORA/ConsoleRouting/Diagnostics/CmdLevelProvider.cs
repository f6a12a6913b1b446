/*
 * Creates the single ConsoleRouting command level and adds it to the interpreter in the static
 * constructor, which runs once, before first use. Every instance returns that same level, so
 * commands added through any instance appear under one level.
 */
using System.ComponentModel.Composition;

using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConsoleRouting.Diagnostics
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	public sealed class CmdLevelProvider
	{
		static CmdLevelProvider()
		{
			CmdLevel onlyInstance = new CmdLevel("ConsoleRouting", "Commands related to ConsoleRouting.");
			Singleton<Interp>.Instance.AddCmd(onlyInstance);
			CmdLevelProvider.onlyInstance = onlyInstance;
		}

		public CmdLevel CmdLevel => CmdLevelProvider.onlyInstance;

		private static readonly CmdLevel onlyInstance;
	}
}

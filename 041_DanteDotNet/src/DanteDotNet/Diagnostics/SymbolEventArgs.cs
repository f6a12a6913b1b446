/*
 * Abstract ICommand base whose AddToLevel does nothing, so subclasses add nothing to a level.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	internal abstract class SymbolEventArgs : ICommand
	{
		protected SymbolEventArgs() { }
		public void AddToLevel(CmdLevel level) { }
	}
}

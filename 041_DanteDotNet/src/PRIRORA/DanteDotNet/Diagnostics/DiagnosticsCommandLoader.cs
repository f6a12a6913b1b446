/*
 * Creates the top-level DANTE scope and hands it to the DriveSerializer singleton during
 * construction. Once composition has supplied the ICommand exports, each one attaches its own
 * scope to it.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteDotNet.Diagnostics.Browsing;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	[Export(typeof(SymbolContextStubLoader))]
	internal sealed class DiagnosticsCommandLoader : NodeStreamStubLoader<ICommand>, SymbolContextStubLoader
	{
		private readonly SymbolScope scope = new SymbolScope("DANTE", "Dante diagnostics.");

		[ImportingConstructor]
		public DiagnosticsCommandLoader()
		{
			UtilsLib.Singleton<DriveSerializer>.Instance.InsertConditionAndTestStream(scope);
		}

		protected override void HandleImportsSatisfied()
		{
			// The base handling runs first, before JoinAndTestStream is read.
			base.HandleImportsSatisfied();
			
			foreach (ICommand command in JoinAndTestStream)
			{
				command.AddToLevel(scope);
			}
		}
	}
}

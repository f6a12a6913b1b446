/*
 * Creates the "DANTE" command level, registers it with the Interp singleton at construction, and
 * once composition has supplied every ICommand, adds each one to that level.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;
using System.ComponentModel.Composition;

namespace PRIRORA.DanteDotNet.Diagnostics {

	[Export(typeof(IServerBootstrapComponent))]
	sealed class XmlFileInvoker : InitComponentImporter<ICommand>, IServerBootstrapComponent {

		readonly CmdLevel valuesInstance = new CmdLevel("DANTE", "Dante diagnostics.");

		[ImportingConstructor]
		public XmlFileInvoker() {
			Singleton<Interp>.Instance.AddCmd(this.valuesInstance);
		}

		protected override void HandleImportsSatisfied() {
			base.HandleImportsSatisfied();
			// Runs after the base handling has filled Components, so all imported commands are
			// present.
			foreach (var columnHeaders in this.Components) {

				columnHeaders.AddToLevel(this.valuesInstance);
			}
		}
	}
}

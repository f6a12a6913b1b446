/*
 * Base for diagnostic commands whose level registration does nothing.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics {

	abstract class AspectAttribute : ICommand {
		protected AspectAttribute() {
		}
		public void AddToLevel(CmdLevel level) {

		}
	}
}

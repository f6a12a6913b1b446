/*
 * Exported device command that builds the STAGEbox command level. Once composition has satisfied
 * its imports, it runs the base handler and then lets each imported stagebox command add its own
 * commands to that level, so the level returned by BuildCmd fills in only after composition.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteStageBox.Driver.Diagnostics;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.DanteStageBox.Driver
{
    [Export(typeof(IDeviceCommand))]
    internal sealed class TextFileSetActivityQueue : InitComponentImporter<PRIRORA.DanteStageBox.Driver.Diagnostics.ICommand>, IDeviceCommand
    {
        private readonly CmdLevel stageboxLevel = new CmdLevel("STAGEbox", "Contoso Network IO Stage Box commands.");

        public CmdBase BuildCmd()
        {
            return stageboxLevel;
        }

        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();
            foreach (PRIRORA.DanteStageBox.Driver.Diagnostics.ICommand command in base.Components)
            {
                command.AddToLevel(stageboxLevel);
            }
        }
    }
}

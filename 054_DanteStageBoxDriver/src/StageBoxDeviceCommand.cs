/*
 * Builds the STAGEbox command level. Once composition has satisfied the imports of ICommand, each
 * imported command adds itself to the level, and BuildCmd returns that same level. A call to
 * BuildCmd before the imports are satisfied returns the level without those commands.
 */
using System.ComponentModel.Composition;
using JetBrains.Annotations;
using PRIRORA.CmdInterp;
using PRIRORA.DanteStageBox.Driver.Diagnostics;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.DanteStageBox.Driver
{
    [Export(typeof (IDeviceCommand))]
    internal sealed class StageBoxDeviceCommand
        : InitComponentImporter<ICommand>, IDeviceCommand
    {
        public CmdBase BuildCmd()
        {
            return commandLevel;
        }

        protected override void HandleImportsSatisfied()
        {
            // Base handling runs before the loop reads Components.
            base.HandleImportsSatisfied();

            foreach (ICommand command in Components)
            {
                command.AddToLevel(commandLevel);
            }
        }

        /// <summary>
        /// A field initializer, so the level exists before any import handling can add commands to
        /// it.
        /// </summary>
        private readonly CmdLevel commandLevel = new CmdLevel("STAGEbox", "PRIRORA Network IO Stage Box commands.");
    }
}

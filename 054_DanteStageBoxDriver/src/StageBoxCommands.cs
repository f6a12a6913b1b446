/*
 * Supplies the STAGEbox command level to the diagnostics console, and every BuildCmd call returns
 * the same CmdLevel field. Once the imported ICommand components are satisfied, each one adds its
 * own commands to that level. A BuildCmd call made before then returns the level without those
 * commands.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteStageBox.Driver.Diagnostics;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    ///     This class provides commands in the diagnostics console for the Dante StageBox Driver.
    /// </summary>
    [Export(typeof (IDeviceCommand))]
    internal sealed class StageBoxCommands : InitComponentImporter<ICommand>, IDeviceCommand
    {
        private readonly CmdLevel commandLevel = new CmdLevel("STAGEbox",
            "Ardent Network IO Stage Box commands.");

        #region IDeviceCommand Members

        public CmdBase BuildCmd()
        {
            return commandLevel;
        }

        #endregion

        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();

            foreach (ICommand t in Components)
            {
                t.AddToLevel(commandLevel);
            }
        }
    }
}

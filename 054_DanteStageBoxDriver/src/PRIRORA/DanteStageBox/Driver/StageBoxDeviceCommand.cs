/*
 * Groups every imported stagebox diagnostic command under one STAGEbox command level and exports
 * that level as a device command. Once the composition imports are satisfied, the base handling
 * runs first and then each imported ICommand adds itself to the level. BuildCmd returns that same
 * level instance on every call.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteStageBox.Driver.Diagnostics;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Provides an IDeviceCommand
    /// </summary>
    [Export(typeof(IDeviceCommand))]
    internal sealed class StageBoxDeviceCommand : InitComponentImporter<DanteStageBox.Driver.Diagnostics.ICommand>, IDeviceCommand
    {
        private readonly CmdLevel cmdLevel = new CmdLevel("STAGEbox", "PRIRORA Network IO Stage Box commands.");

        public CmdBase BuildCmd()
        {
            return cmdLevel;
        }

        protected override void HandleImportsSatisfied()
        {
            // We must call the base class first
            base.HandleImportsSatisfied();

            foreach (DanteStageBox.Driver.Diagnostics.ICommand c in Components)
            {
                c.AddToLevel(cmdLevel);
            }
        }
    }
}

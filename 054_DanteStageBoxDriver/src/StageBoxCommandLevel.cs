/*
 * Builds the "STAGEbox" command level and exports it as an IDeviceCommand. Once MEF has satisfied
 * the imports, every imported stage box ICommand is asked to add itself to the level. BuildCmd
 * returns that single level object.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.DanteStageBox.Driver
{
	[Export (typeof (IDeviceCommand))]
    internal sealed class StageBoxCommandLevel : InitComponentImporter<PRIRORA.DanteStageBox.Driver.Diagnostics.ICommand>, IDeviceCommand
    {
        private readonly CmdLevel level = new CmdLevel ("STAGEbox", "Contoso Network IO Stage Box commands.");

        public StageBoxCommandLevel ()
        {
        }

        public CmdBase BuildCmd ()
        {
            // This returns the same instance on every call. If it is called before imports are
            // satisfied, the level has no commands yet.
            return level;
        }

        protected override void HandleImportsSatisfied ()
        {
            base.HandleImportsSatisfied ();
            
            // Each imported command adds itself to the level, so the order of the commands comes
            // from the order of Components.
            foreach (PRIRORA.DanteStageBox.Driver.Diagnostics.ICommand command in base.Components) {
                command.AddToLevel (level);
            }
        }
    }
}

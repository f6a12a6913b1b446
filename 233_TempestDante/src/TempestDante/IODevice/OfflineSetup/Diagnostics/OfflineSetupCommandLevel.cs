/*
 * Groups every MEF-imported IOfflineSetupCommand under one OfflineSetup command level, and is
 * exported both as an IDeviceCommand and as its own type. Once imports are satisfied, each
 * component builds its command and the result is added to the level. BuildCmd then returns the
 * whole level.
 */
namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    using System.ComponentModel.Composition;
    using PRIRORA.CmdInterp;
    using PRIRORA.UtilsLib.Platform.Composition;
    using PRIRORA.TempestDante.IODevice.Diagnostics;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;

    [ Export(typeof(IDeviceCommand)) ]
    [ Export ]
    [ PartCreationPolicy(CreationPolicy.Shared) ]
    internal sealed class OfflineSetupCommandLevel
        :   InitComponentImporter<IOfflineSetupCommand>
        ,   IDeviceCommand
    {
        readonly CmdLevel cmdLevel=new CmdLevel("OfflineSetup","Dante I/O Device offline setup diagnostics.");

        public OfflineSetupCommandLevel()
        {
        }

        public CmdLevel CommandLevel
        {
            get
            {
                return this.cmdLevel;
            }
        }

        protected override void HandleImportsSatisfied()
        {
            // The base call runs before Components is read, so the imported commands are in place
            // when the loop builds them.
            base.HandleImportsSatisfied();

            foreach(IOfflineSetupCommand comp in this.Components)
            {
                this.cmdLevel.AddCmd(comp.BuildCmd());
            }
        }

        public CmdBase BuildCmd()
        {
            return this.cmdLevel;
        }
    }
}

/*
 * Builds the OfflineSetup command level and exports it as an IDeviceCommand. Once MEF has
 * satisfied the imports, each imported IOfflineSetupCommand builds its Cmd, and that Cmd is added
 * to the level. BuildCmd returns the same level object every time, so the level holds its
 * subcommands only after HandleImportsSatisfied has run.
 */
namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    using PRIRORA.TempestDante.IODevice.Diagnostics;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
    using System.ComponentModel.Composition;
    using PRIRORA.CmdInterp;
    using PRIRORA.UtilsLib.Platform.Composition;

    [ PartCreationPolicy( CreationPolicy.Shared )]
    [ Export ]
    [ Export( typeof( IDeviceCommand ))]
    internal sealed class OfflineSetupCommandLevel : InitComponentImporter< IOfflineSetupCommand >, IDeviceCommand
    {
        public OfflineSetupCommandLevel()
        {
        }

        public CmdLevel CommandLevel => commandLevel;

        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();

            foreach ( var command in Components )
            {
                commandLevel.AddCmd( command.BuildCmd());
            }
        }

        public CmdBase BuildCmd()
        {
            return ( commandLevel );
        }

        private readonly CmdLevel commandLevel = new CmdLevel( "OfflineSetup", "Dante I/O Device offline setup diagnostics." );
    }
}

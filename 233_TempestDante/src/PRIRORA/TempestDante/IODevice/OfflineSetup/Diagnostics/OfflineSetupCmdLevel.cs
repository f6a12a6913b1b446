/*
 * Gathers every MEF-exported IOfflineSetupCommand under one "OfflineSetup" command level. It
 * exports itself as an IDeviceCommand so that device diagnostics can include that level. When MEF
 * has satisfied its imports, each imported command builds its Cmd and the Cmd is added to the
 * level. With a shared creation policy, one instance and one level are used.
 */
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using PRIRORA.UtilsLib.Composition;
using System.ComponentModel.Composition;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    [PartCreationPolicy( CreationPolicy.Shared )]
    [Export]
    [Export( typeof( IDeviceCommand ) )]
    internal sealed class OfflineSetupCmdLevel : 
        InitComponentImporter<IOfflineSetupCommand>, IDeviceCommand
    {
        private readonly CmdLevel cmdLevel = new CmdLevel( "OfflineSetup", 
                "Dante I/O Device offline setup diagnostics." );

        public OfflineSetupCmdLevel() {
        }

        #region Imports

        /// <summary>
        /// The base handler runs first; the loop reads Components only after that.
        /// </summary>
        protected override void HandleImportsSatisfied() {
            base.HandleImportsSatisfied();

            foreach( IOfflineSetupCommand offlineSetupCommand in Components )
                cmdLevel.AddCmd( offlineSetupCommand.BuildCmd() );
        }

        #endregion

        #region IDeviceCommand

        /// <summary>
        /// Returns the same CmdLevel instance as BuildCmd.
        /// </summary>
        public CmdLevel ReduceOptionsAndAttachConnection {
            get {
                return cmdLevel;
            }
        }

        /// <summary>
        /// Hands back the populated level itself rather than building a new command.
        /// </summary>
        public CmdBase BuildCmd() {
            return cmdLevel;
        }

        #endregion
    }
}

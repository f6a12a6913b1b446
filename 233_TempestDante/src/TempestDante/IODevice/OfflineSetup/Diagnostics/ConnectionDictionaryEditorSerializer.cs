#region Using Directives

using System.ComponentModel.Composition;

using SSLPC = PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;

#endregion // Using Directives

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    /// <summary>
    /// A command for diagnostics on offline device configuration.
    /// </summary>
    [Export(typeof(IDeviceCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class ConnectionDictionaryEditorSerializer :
        SSLPC.InitComponentImporter<IOfflineSetupCommand>,
        IDeviceCommand
    {
        /// <summary>
        /// The command level for offline setup diagnostics.
        /// </summary>
        readonly CmdLevel cmdLevel =
            new CmdLevel("OfflineSetup", "Dante I/O Device offline setup diagnostics.");

        #region Public Properties

        /// <summary>
        /// This exposes the same level instance that BuildCmd returns, so any commands added to it
        /// show up through both.
        /// </summary>
        public CmdLevel EnableMemory
        {
            get { return cmdLevel; }
        }

        #endregion // Public Properties
        #region SSLPC.InitComponentImporter<IOfflineSetupCommand>

        /// <summary>
        /// The base call must run first, because it fills Components. Each imported command then
        /// becomes a subcommand of the shared OfflineSetup level.
        /// </summary>
        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();
            // The subcommand order follows the order MEF supplies the parts in. No sorting is done
            // here.
            foreach (IOfflineSetupCommand cmd in Components)
            {
                // Add the command as a equals-named command on our command level.
                cmdLevel.AddCmd(cmd.BuildCmd());
            }
        }

        #endregion // SSLPC.InitComponentImporter<IOfflineSetupCommand>
        #region IDeviceCommand

        /// <summary>
        /// The same level object is returned on every call, so it must not be attached to more than
        /// one parent.
        /// </summary>
        public CmdBase BuildCmd()
        {
            return cmdLevel;
        } // End CmdBase IDeviceCommand.BuildCmd()

        #endregion // IDeviceCommand
    } // End class ConnectionDictionaryEditorSerializer

} // End namespace TempestDante.IODevice.OfflineSetup.Diagnostics

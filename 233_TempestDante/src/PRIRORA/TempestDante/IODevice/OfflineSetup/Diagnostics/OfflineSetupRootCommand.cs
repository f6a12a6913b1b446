#region Using Directives

using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.UtilsLib.Composition;
using System.ComponentModel.Composition;

#endregion // Using Directives

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    /// <summary>
    /// Bootstrapping and all Dante I/O device diagnostics commands for the
    /// offline setup element.
    /// </summary>
    [ Export( typeof(IDeviceCommand) ) ]
    [ Export ]
    [ PartCreationPolicy( CreationPolicy.Shared ) ]
    internal sealed class OfflineSetupRootCommand
        : InitComponentImporter< IOfflineSetupCommand >
        , IDeviceCommand
    {
        //  Member variable(s) -------------------------------------------------

        #region Member Variables

        /// <summary>
        /// Command-level reference.
        /// </summary>
        private readonly CmdLevel cmdLevel = new CmdLevel( "OfflineSetup", "Dante I/O Device offline setup diagnostics." );

        #endregion // Member Variable(s)

        //  Properties ---------------------------------------------------------

        #region Properties

        /// <summary>
        /// Gets the command-level reference for these bootstrapping commands.
        /// </summary>
        public CmdLevel RootCmdLevel
        {
            get { return cmdLevel; }
        }

        #endregion // Properties

        //  Component initialization -------------------------------------------

        #region Component Initialization

        /// <summary>
        /// Performs handling for when the implementation of MEF import for
        /// a derived service has been completed.
        /// </summary>
        protected override void HandleImportsSatisfied ()
        {
            // The base call must come first: Components is read right after it, and the loop
            // depends on it being populated.
            base.HandleImportsSatisfied();

            // Build out the subtree of this root command element for all of
            // the imported offline setup commands...
            foreach ( var cmd in base.Components )
                cmdLevel.AddCmd( cmd.BuildCmd() );
        }

        #endregion // Component Initialization

        //  IDeviceCommand definition ------------------------------------------

        #region IDeviceCommand Definition

        /// <summary>
        /// Builds and returns this command element.
        /// </summary>
        /// <returns>
        /// The constructed command element.
        /// </returns>
        public CmdBase BuildCmd ()
        {
            // The same CmdLevel instance is returned on every call, and the part is Shared, so
            // subcommands are added to it only once, during import satisfaction.
            return cmdLevel;
        }

        #endregion // IDeviceCommand Definition
    }
}

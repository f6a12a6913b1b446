/*
 * Builds the root Live Dante Expansion diagnostics command level. Once composition satisfies
 * imports, it adds the Cmd of every imported command component beneath that level, and BuildCmd
 * returns this same shared object.
 */
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.UtilsLib.Platform.Composition;
using System.ComponentModel.Composition;
using ICommand = PRIRORA.LiveDanteExpansion.DualDomain.Diagnostics.ICommand;

namespace LiveDanteExpansion.DualDomain
{
    [Export( typeof( IDeviceCommand ) )]
    [PartCreationPolicy( CreationPolicy.Shared )]
    sealed class WindowConverterMethodTree
        :
            InitComponentImporter<ICommand>, IDeviceCommand
    {
        /// <summary>
        ///     Represents the LiveDanteExpansion root command.
        /// </summary>
        readonly CmdLevel rootCommand = new CmdLevel( "LiveDanteExpansion",
                                                          "PRIRORA Live Dante Expansion commands." );

        public WindowConverterMethodTree()
        {
        }

        #region IDeviceCommand Members

        /// <summary>
        /// Returns the same level on every call, so callers share one tree.
        /// </summary>
        public CmdBase BuildCmd()
        {
            return rootCommand;
        }

        #endregion

        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();

            // Commands are added in the order in which Components enumerates them.
            foreach( ICommand collector in Components )
            {
                rootCommand.AddCmd( collector.Cmd );
            }
        }
    }
}

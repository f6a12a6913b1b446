/*
 * Defines the PREPare command, which creates a new offline device configuration. The given
 * classification name, full or partial, is resolved to a Dante device classification. The imported
 * configuration service then creates a configuration with that classification as its contract, and
 * the result is printed. A failed resolution prints a message and creates nothing.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    [PartCreationPolicy( CreationPolicy.Shared )]
    [Export( typeof( IOfflineSetupCommand ) )]
    internal sealed class PrepareCommand : OfflineSetupCommandBase, IOfflineSetupCommand
    {
        /// <summary>
        /// This argument name is used both when the command is declared and when its value is read
        /// in Execute.
        /// </summary>
        private const string ClassificationArgument = "classification";

        public PrepareCommand() {
        }

        #region IOfflineSetupCommand

        CmdBase IOfflineSetupCommand.BuildCmd() {
            return new Cmd( "PREPare", "Prepares a new offline device configuration with a specified device contract.", Execute,
                new MandatoryArgument( PrepareCommand.ClassificationArgument, "Name (full or partial) of the device classification to form the linking contract of the offline configuration." )
            );
        }

        #endregion

        private void Execute( UserArgumentValues arguments ) {
            string classificationName;

            // Without the classification argument, Execute returns before any lookup is made.
            if( !arguments.GetValueForArgument( PrepareCommand.ClassificationArgument, out classificationName ) )
                return;

            // A null result means no supported classification matched the given name.
            DanteDeviceClassification deviceClassification = DeviceClassificationsResolver.ResolveNameToClassification( classificationName, true );

            if( deviceClassification == null ) {
                Console.WriteLine( "Failed to resolve a valid Dante device classification from \"{0}\".", classificationName );
                return;
            }

            // CreateConfiguration is reached only after a classification has resolved.
            ISpecifiesOfflineDevice configuration = OfflineDevicesConfig.CreateConfiguration( deviceClassification );

            // The configuration is formatted through its string form in the message.
            Console.WriteLine( "Prepared new offline device configuration {0}.", configuration );
        }
    }
}

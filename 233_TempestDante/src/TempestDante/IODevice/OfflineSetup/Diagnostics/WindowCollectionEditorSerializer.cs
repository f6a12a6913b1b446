#region Using Directives

using System;
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

using SLG = System.Linq.Enumerable;

#endregion // Using Directives

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    /// <summary>
    /// A diagnostics command to unmake the device assignment of a device configuration.
    /// </summary>
    [Export(typeof(IOfflineSetupCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class WindowCollectionEditorSerializer : ReferenceStackEditorSerializer, IOfflineSetupCommand
    {
        #region Construction

        /// <summary>
        /// There is no constructor state. The provider comes from the base class's imported
        /// property.
        /// </summary>
        public WindowCollectionEditorSerializer()
        {
            
        } // End Construction

        #endregion // Construction
        #region IOfflineSetupCommand

        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return new Cmd
            (
                "DEASSIGN",
                "Unmakes an existing assignment between an offline configuration and a device.",
                HandleDeassign,
                new MandatoryArgument
                (
                    cancelAvailable,
                    "UID (int) of the offline device configuration at which an assignment " +
                    "is to be unmade."
                )
            );
        } // End CmdBase IOfflineSetupCommand.BuildCmd()

        #endregion // IOfflineSetupCommand

        #region Private Member Methods

        // The UID of the configuration to be changed to null was provided.
        private void HandleDeassign(UserArgumentValues args)
        {
            int uid;
            // A missing or non-integer UID ends the command silently.
            if (!args.GetInt32ValueForArgument(cancelAvailable, out uid))
            {
                return;
            }

            // The UID is narrowed to ushort, so values outside that range are rejected before
            // narrowing. Only the link is removed, and the configuration itself remains.
            if (uid < ushort.MinValue || uid > ushort.MaxValue ||
                !OfflineDevicesConfig.DeassignConfiguration((ushort)uid))
            {
                Console.WriteLine
                (
                    "Failed to unmake any assignment with UID {0}.",
                    uid
                );
                return;
            }

            Console.WriteLine("Unmade assignment at {0}.", uid);

        } // End void HandleDeassign( UserArgumentValues args )

        #endregion // Private Member Methods
    } // End class WindowCollectionEditorSerializer

} // End namespace TempestDante.IODevice.OfflineSetup.Diagnostics

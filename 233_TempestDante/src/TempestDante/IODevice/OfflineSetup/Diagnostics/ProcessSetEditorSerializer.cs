#region Using Directives

using System;
using System.ComponentModel.Composition;

using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

#endregion // Using Directives

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    /// <summary>
    /// A diagnostics command to delete an existing offline device configuration.
    /// </summary>
    [Export(typeof(IOfflineSetupCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ProcessSetEditorSerializer : ReferenceStackEditorSerializer, IOfflineSetupCommand
    {
        #region Construction

        /// <summary>
        /// MEF builds this shared part through the private importing constructor, handing in the
        /// configuration provider before BuildCmd is ever called.
        /// </summary>
        [ImportingConstructor]
        private ProcessSetEditorSerializer(IConfiguresOfflineDevices dgobj)
        {
            offlineDevices = dgobj;
        }

        #endregion // Construction

        #region IOfflineSetupCommand

        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return new Cmd
            (
                "DELete",
                "Deletes an existing device configuration (unmakes any link in the process).",
                HandleDelete,
                new MandatoryArgument(cancelAvailable, "UID (int) of the configuration to be deleted.")
            );
        } // End CmdBase IOfflineSetupCommand.BuildCmd()

        #endregion // IOfflineSetupCommand

        #region Private Member Methods

        // The UID of the configuration to be deleted was provided.
        private void HandleDelete(UserArgumentValues args)
        {
            int uid;
            // A missing or non-integer uid argument ends the command here; nothing is printed by
            // this method in that case.
            if (!args.GetInt32ValueForArgument(cancelAvailable, out uid))
            {
                return;
            }

            // The cast keeps only the low 16 bits, so a negative value or one above 65535 is
            // rejected here rather than being allowed to wrap to a different UID.
            if (uid < ushort.MinValue || uid > ushort.MaxValue)
            {
                Console.WriteLine("UID {0} is out of range.", uid);
                return;
            }

            if (!offlineDevices.DeleteConfiguration((ushort)uid))
            {
                // A false return is all the detail available, so the message cannot say whether
                // the UID was absent or the delete was refused.
                Console.WriteLine
                (
                    "Failed to delete any device configuration with UID {0}.",
                    uid
                );
                return;
            }

            Console.WriteLine("Deleted device configuration with UID {0}.", uid);

        } // End void HandleDelete( UserArgumentValues args )

        #endregion // Private Member Methods

        #region Private Data Members

        /// <summary>
        /// The offline device configuration provider.
        /// </summary>
        private readonly IConfiguresOfflineDevices offlineDevices;

        #endregion // Private Data Members
    } // End class ProcessSetEditorSerializer

} // End namespace TempestDante.IODevice.OfflineSetup.Diagnostics

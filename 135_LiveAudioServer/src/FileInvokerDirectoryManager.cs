/*
 * Shared MEF part exported under both the BulkIO and Blacklight command-level interfaces. Both
 * return the CmdLevel of the single IoCommandLevel instance, so the two share one command level.
 */
using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.Blacklight.GenericControl.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.ConsoleIO.Diagnostics;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    [Export(typeof(IProvidesBulkIoCmdLevel))]
    [Export(typeof(IProvidesBlacklightCmdLevel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class FileInvokerDirectoryManager : IProvidesBulkIoCmdLevel, IProvidesBlacklightCmdLevel
    {
        public FileInvokerDirectoryManager()
        {
            
        }

        /// <summary>
        /// Explicit implementations are needed because both interfaces declare a member named
        /// CmdLevel.
        /// </summary>
        CmdLevel IProvidesBulkIoCmdLevel.CmdLevel
        {
            get { return Singleton<IoCommandLevel>.Instance.CmdLevel; }
        }

        CmdLevel IProvidesBlacklightCmdLevel.CmdLevel
        {
            get { return Singleton<IoCommandLevel>.Instance.CmdLevel; }
        }
    }
}

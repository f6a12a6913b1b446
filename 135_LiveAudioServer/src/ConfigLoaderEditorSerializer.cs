/*
 * Single shared MEF part that gives the bulk IO and Blacklight command hierarchies the same
 * command level, read from the IoCommandLevel singleton.
 */
using System.ComponentModel.Composition;
using PRIRORA.Blacklight.GenericControl.Diagnostics;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.ConsoleIO.Diagnostics;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    [Export(typeof(IProvidesBulkIoCmdLevel))]
    [Export(typeof(IProvidesBlacklightCmdLevel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ConfigLoaderEditorSerializer : IProvidesBulkIoCmdLevel, IProvidesBlacklightCmdLevel
    {
        public ConfigLoaderEditorSerializer()
        {
            
        }

        /// <summary>
        /// Both interfaces declare CmdLevel, so each is implemented explicitly; both read the
        /// singleton on every access.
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

/*
 * Answers both command-level interfaces with explicit implementations that read the same
 * IoCommandLevel singleton, so the two consumers see one value. The shared creation policy gives
 * both exports a single instance.
 */
using System.ComponentModel.Composition;
using PRIRORA.Blacklight.GenericControl.Diagnostics;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.ConsoleIO.Diagnostics;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    /// <summary>
    /// Provides the <see cref="IProvidesBulkIoCmdLevel"/> and <see cref="IProvidesBlacklightCmdLevel"/> services
    /// from the <see cref="IoCommandLevel"/> singleton.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesBulkIoCmdLevel))]
    [Export(typeof(IProvidesBlacklightCmdLevel))]
    internal sealed class DefaultIoCmdLevelProvider : IProvidesBulkIoCmdLevel, IProvidesBlacklightCmdLevel
    {
        public DefaultIoCmdLevelProvider()
        {

        }

        CmdLevel IProvidesBulkIoCmdLevel.CmdLevel
        {
            // The level is read on every get rather than cached, so a change in the singleton
            // shows at once through either interface.
            get { return Singleton<IoCommandLevel>.Instance.CmdLevel; }
        }

        CmdLevel IProvidesBlacklightCmdLevel.CmdLevel
        {
            get { return Singleton<IoCommandLevel>.Instance.CmdLevel; }
        }
    }
}

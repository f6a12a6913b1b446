/*
 * One shared instance answers both the bulk-IO and the Blacklight command-level interfaces. Each
 * interface is implemented explicitly, and both read the same IoCommandLevel singleton on every
 * get, so they report the same level.
 */
using System.ComponentModel.Composition;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.Blacklight.GenericControl.Diagnostics;
using PRIRORA.ConsoleIO.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
namespace LiveAudioServer
{
    [Export(typeof(IProvidesBulkIoCmdLevel))]
    [Export(typeof(IProvidesBlacklightCmdLevel)), PartCreationPolicy(CreationPolicy.Shared)]
    sealed class IoCmdLevelProvider : IProvidesBulkIoCmdLevel, IProvidesBlacklightCmdLevel
    {
        public IoCmdLevelProvider() { }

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

/*
 * A single shared instance that supplies the command level to both the bulk IO and Blacklight
 * diagnostics interfaces. Both explicit properties read the same IoCommandLevel singleton, so the
 * two interfaces always report the same level.
 */
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.Blacklight.GenericControl.Diagnostics;
using PRIRORA.ConsoleIO.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using System.ComponentModel.Composition;

namespace LiveAudioServer
{
    [Export(typeof(IProvidesBulkIoCmdLevel))]
    [Export(typeof(IProvidesBlacklightCmdLevel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class IoCmdLevelProvider : IProvidesBulkIoCmdLevel, IProvidesBlacklightCmdLevel
    {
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

/*
 * A single shared instance serves both command level interfaces; both properties return the same
 * CmdLevel from the IoCommandLevel singleton, read again on each access.
 */
using System.Runtime.CompilerServices;
using PRIRORA.CmdInterp;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.Blacklight.GenericControl.Diagnostics;
using PRIRORA.ConsoleIO.Diagnostics;
using PRIRORA.UtilsLib;
using System.ComponentModel.Composition;

namespace LiveAudioServer
{
    [Export( typeof( IProvidesBulkIoCmdLevel ) )]
    [Export( typeof( IProvidesBlacklightCmdLevel ) )]
    [PartCreationPolicy( CreationPolicy.Shared )]
    internal sealed class IoCmdLevelProvider : IProvidesBulkIoCmdLevel, IProvidesBlacklightCmdLevel
    {
        public IoCmdLevelProvider()
        {
        }

        CmdLevel IProvidesBulkIoCmdLevel.CmdLevel => Singleton<IoCommandLevel>.Instance.CmdLevel;

        CmdLevel IProvidesBlacklightCmdLevel.CmdLevel => Singleton<IoCommandLevel>.Instance.CmdLevel;
    }
}

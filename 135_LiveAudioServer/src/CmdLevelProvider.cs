/*
 * Exposes one command-level symbol scope through both IProvidesCmdLevel and
 * IProvidesBlacklightCmdLevel. The scope comes from the imported IoCommandLevel at construction,
 * and because the part is shared, every importer of either contract gets the same instance and the
 * same scope.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.Blacklight.GenericControl.Diagnostics;
using PRIRORA.ConsoleIO.Diagnostics;

namespace LiveAudioServer
{
    [PartCreationPolicy (CreationPolicy.Shared)]
    [Export (typeof (IProvidesCmdLevel))]
    [Export (typeof (IProvidesBlacklightCmdLevel))]
    internal sealed class CmdLevelProvider : IProvidesCmdLevel, IProvidesBlacklightCmdLevel
    {
        private readonly SymbolScope cmdLevel;

        [ImportingConstructor]
        private CmdLevelProvider (IoCommandLevel ioCommandLevel)
        {
            // The scope reference is read once here, so both properties return whatever CmdLevel
            // held at composition time.
            this.cmdLevel = ioCommandLevel.CmdLevel;
        }

        SymbolScope IProvidesCmdLevel.CmdLevel
        {
            get
            {
                return cmdLevel;
            }
        }

        SymbolScope IProvidesBlacklightCmdLevel.CmdLevel
        {
            get
            {
                return cmdLevel;
            }
        }
    }
}

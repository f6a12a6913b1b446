using System.Runtime.CompilerServices;
using PRIRORA.AudioEngineLib.IO;

namespace AudioEngine
{
    /// <summary>
    /// Written from its one caller, IOFirmwareUpdater's constructor ("Run a bunch of static
    /// constructors to make sure that we get debug output ASAP"); no file holds it. Making one
    /// runs the static constructors of the IO firmware update classes, so their trace sources
    /// exist before the first update is asked for.
    /// </summary>
    internal sealed class SymbolToken
    {
        public SymbolToken()
        {
            RuntimeHelpers.RunClassConstructor(typeof(IOFirmwareUpdater).TypeHandle);
            RuntimeHelpers.RunClassConstructor(typeof(RequiredVersionsCatalogue).TypeHandle);
        }
    }
}

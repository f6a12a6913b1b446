/*
 * Declares the contract for a component that exposes a GpioPort, can clear every GPO, and builds
 * and registers GPI I/O against a given environment and SubHost.
 */
using PRIRORA.AssignerLib.SSLV2;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.Severity;
using PRIRORA.SyncCard.Gpi;
using PRIRORA.SyncCard.Midi;
using PRIRORA.SyncCardHelper;
using PRIRORA.Timecode;
using PRIRORA.UtilsLib;
using PRIRORA.SyncCard;

namespace SyncCard
{
    internal interface EmulatorBuilderType
    {
        GpioPort GpioPort { get; }

        void ClearAllGpos();
        void BuildAndRegisterGpiIO(IEnvironment environment, SubHost gpiSubHostDomain);
    }
}

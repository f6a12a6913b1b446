/*
 * Describes a gain word as ResourceCollection implements it. It exposes a lock object
 * (ResourceCollection returns its syncRoot), the card's enable setting, the gain and achieved-gain
 * parameters, and a raw ushort write (RegisterEmulator) and read (TestConfig).
 */
using System.Linq.Expressions;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.RalneRen.SettingsViewer.IODevice;
using Utils.Mje.Facility;
using Io = PRIRORA.SolraLor.Domains.Io;

namespace PRIRORA.IOCard
{
    public interface DriveScope : EmulatorQueue
    {
        object ResolveMenu
        {
            get;
        }

        IRealValueSetting EnableEmulator
        {
            get;
        }

        MethodType ListSolution
        {
            get;
        }

        TeltanexStack DetachToolbar
        {
            get;
        }

        bool RegisterEmulator(ushort value);

        /// <summary>
        /// The read value is returned through the out parameter, with success as the result.
        /// </summary>
        bool TestConfig(out ushort value);
    }
}

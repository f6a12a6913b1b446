/*
 * Exposes a current PhysicalModel that implementers both return and accept.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration
{
    public interface IPhysicalModelStore
    {
        PhysicalModel CurPhysicalModel { get; set; }
    }
}

/*
 * Exposes a recorder together with its RecorderHostId.
 */
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.RehearseMode
{
    public interface IHostsRecorder
    {
        RecorderHostId RecorderHostId { get; }
        Recorder Recorder { get; }
    }
}

using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.IOCard
{
    /// <summary>
    /// A gain word in card memory that hosts a writable gain and its read-back (achieved) gain; gain
    /// writes and memory updates are serialised on its lock object.
    /// </summary>
    public interface IHostsGainParameters : IHostsDeviceParameters
    {
        object LockObject { get; }

        IProvidesOperatingLevel OperatingLevel { get; }

        GainDeviceParameter InputGainParameter { get; }

        AchievedGainDeviceParameter AchievedGainParameter { get; }

        bool SetGainInMemory(ushort nativeGain);

        bool ReadGainFromMemory(out ushort nativeGain);
    }
}

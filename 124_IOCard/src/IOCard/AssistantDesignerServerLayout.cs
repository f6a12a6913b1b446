/*
 * Declares what a gain host must expose: a shared lock object, the operating level, input and
 * achieved gain parameters, and raw gain-word writes and reads against memory.
 */
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.IOCard
{
// ReSharper disable InconsistentNaming

    public interface IHostsGainParameters : IHostsDeviceParameters
    {
        #region Properties

        object LockObject { get; }

        IProvidesOperatingLevel OperatingLevel { get; }

        GainDeviceParameter InputGainParameter { get; }

        AchievedGainDeviceParameter AchievedGainParameter { get; }

        #endregion

        #region Methods

        bool SetGainInMemory(ushort value);

        bool ReadGainFromMemory(out ushort value);

        #endregion
    }
}

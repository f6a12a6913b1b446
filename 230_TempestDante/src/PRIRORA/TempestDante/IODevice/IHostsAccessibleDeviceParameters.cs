using System;

using PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.TempestDante.IODevice
{
    public interface IHostsAccessibleDeviceParameters : IHostsDeviceParameters
    {
        /// <summary>
        /// Runs the action only on parameters for which the predicate returns true.
        /// </summary>
        void PerformActionOnDeviceParameters(Action<DeviceParameter> actionToPerform,
                                             Func<DeviceParameter, bool> predicate);

        /// <summary>
        /// Whether or not the values of <see cref="DeviceParameter"/>s are ready to be used.
        /// </summary>
        bool DeviceParametersReady {
            get;
        }

        /// <summary>
        /// Raised whenever <see cref="DeviceParametersReady"/> has been changed.
        /// </summary>
        event EventHandler DeviceParametersReadyChanged;
    }
}

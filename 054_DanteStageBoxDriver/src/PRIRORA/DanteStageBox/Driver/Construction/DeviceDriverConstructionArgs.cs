/*
 * Immutable bundle of the hosting object and the device's index on that host, set once by the
 * constructor and given to a driver constructor as a single argument.
 */
using System;
using JetBrains.Annotations;
using PRIRORA.IODevice;

namespace PRIRORA.DanteStageBox.Driver.Construction
{
    /// <summary>
    ///     Provides device driver construction arguments.
    /// </summary>
    public sealed class DeviceDriverConstructionArgs
    {
        private readonly IHostsDevices devicesHost;
        /// <summary>
        /// Position of this device among the host's devices, as passed to the factory's
        /// CreateDevice.
        /// </summary>
        private readonly UInt16 indexOnHost;


        public DeviceDriverConstructionArgs([NotNull] IHostsDevices devicesHost, UInt16 indexOnHost)
        {
            this.devicesHost = devicesHost;
            this.indexOnHost = indexOnHost;
        }


        public IHostsDevices DevicesHost
        {
            get
            {
                return devicesHost;
            }
        }

        public UInt16 IndexOnHost
        {
            get
            {
                return indexOnHost;
            }
        }
    }
}

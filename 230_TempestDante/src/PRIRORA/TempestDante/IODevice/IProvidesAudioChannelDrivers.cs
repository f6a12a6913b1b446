using System;
using System.Collections.Generic;

namespace PRIRORA.TempestDante.IODevice {
    /// <summary>
    /// Indicates that the class provides instances of <see cref="DanteDeviceIO"/> that represent channel-level
    /// Dante audio transmission and reception capabilities. 
    /// </summary>
    public interface IProvidesAudioChannelDrivers : IDisposable
    {
        /// <summary>
        /// Every channel, whether or not it appears in routing.
        /// </summary>
        IEnumerable<DanteDeviceIO> AllChannels {
            get;
        }

        /// <summary>
        /// Only channels that are mapped into routing, which can be fewer than AllChannels.
        /// </summary>
        IEnumerable<DanteDeviceIO> RoutingMappedChannels {
            get;
        }
    }
}

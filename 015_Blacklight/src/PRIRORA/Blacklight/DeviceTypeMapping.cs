using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.NetworkTypes.IODevice;

using PRIRORA.UtilsLib;

namespace PRIRORA.Blacklight
{
    /// <summary>
    /// For mapping BlacklightDeviceType to device driver IHandlesBlacklightDeviceType
    /// implementations.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeviceTypeMapping
    {
        /// <summary>
        /// Instantiates a new DeviceTypeMapping that handles devices represented by 
        /// handlers.
        /// </summary>
        [ImportingConstructor]
        DeviceTypeMapping([ImportMany] IEnumerable<IHandlesBlacklightDeviceType> handlers)
        {
            // ToDictionary throws ArgumentException if two handlers report the same
            // HandledDeviceType, so each device type may have only one handler.
            m_Handlers = handlers.ToDictionary(handler => handler.HandledDeviceType, handler => handler);
        }

        /// <summary>
        /// Gets the driver that handles devices of the given type.
        /// </summary>
        /// <param name="deviceType">Type of device to be handled.</param>
        /// <returns>The handler, or null if no handler exists for the device type.</returns>
        public IHandlesBlacklightDeviceType GetHandler(BlacklightDeviceType deviceType)
        {
            IHandlesBlacklightDeviceType handler;
            // A device type with no handler yields null rather than throwing; callers must check.
            if (!m_Handlers.TryGetValue(deviceType, out handler)) {
                return null;
            }

            return handler;
        }

        readonly Dictionary<BlacklightDeviceType, IHandlesBlacklightDeviceType> m_Handlers;
    }
}

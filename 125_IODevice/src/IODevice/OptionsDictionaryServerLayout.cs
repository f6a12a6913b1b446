/*
 * Maps Classification keys to Types and builds a DeviceOptionsServerLayout from a driver type, a
 * device and an index.
 */
namespace PRIRORA.IODevice
{
    using PRIRORA.NetworkTypes.IODevice;
    using System;
    using System.Collections.Generic;

    public interface OptionsDictionaryServerLayout
    {
        /// <summary>
        /// Dictionary keys are unique, so each Classification maps to one Type.
        /// </summary>
        Dictionary<Classification, Type> QuoteReference { get; }

        DeviceOptionsServerLayout UncheckMethod(Type driverType, RegistryScopeServerLayout device, int index);
    }
}

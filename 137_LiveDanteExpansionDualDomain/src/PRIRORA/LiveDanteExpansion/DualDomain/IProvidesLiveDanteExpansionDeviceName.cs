/*
 * Device name source; the configuration provider treats a null name as empty.
 */
using System;

namespace PRIRORA.LiveDanteExpansion.DualDomain
{
    public interface IProvidesLiveDanteExpansionDeviceName
    {
        string DeviceName { get; }

        event EventHandler DeviceNameChanged;
    }
}

/*
 * Describes a generic OSC device with no preset ports, editable name and ports, an empty address
 * prefix and custom addresses allowed; PreconfigureOscAddressSettings leaves the given settings
 * unchanged.
 */
using PRIRORA.NetworkTypes.OSC;

namespace PRIRORA.OscControl.Assigner
{
  internal sealed class GenericOscProtocol : IOscProtocol
  {
    public bool CustomAddressesAllowed { get; } = true;

    public OscDeviceType DeviceType => OscDeviceType.Generic;

    public int? DefaultIncomingPort { get; }

    public int? DefaultHostRxPort { get; }

    public bool IncomingPortIsReadonly { get; }

    public bool HostRxPortIsReadonly { get; }

    public bool DeviceNameIsReadonly { get; }

    public string DefaultName { get; } = "Generic OSC";

    public string AddressPrefix { get; } = string.Empty;

    /// <summary>
    /// Echo is Optional here, unlike the fixed device protocol, which sets Never.
    /// </summary>
    public ParameterEchoBehaviour ParameterEchoBehaviour { get; } = ParameterEchoBehaviour.Optional;

    public void PreconfigureOscAddressSettings(OscDeviceSettings oscDeviceSettings)
    {
    }
  }
}

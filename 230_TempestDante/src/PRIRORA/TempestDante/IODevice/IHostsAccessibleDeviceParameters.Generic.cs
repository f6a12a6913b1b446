/*
 * Extends the parameter host interfaces with parameters keyed by a struct identifier: a collection
 * by id and a lookup returning a requested DeviceParameter subtype.
 */
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.TempestDante.IODevice
{
  public interface IHostsAccessibleDeviceParameters<TParameterId> : IHostsAccessibleDeviceParameters, IHostsDeviceParameters
    where TParameterId : struct
  {
    EnumeratedParametersCollection<TParameterId> ParametersById { get; }

    TDeviceParameter GetDeviceParameter<TDeviceParameter>(TParameterId parameterId) where TDeviceParameter : DeviceParameter;
  }
}

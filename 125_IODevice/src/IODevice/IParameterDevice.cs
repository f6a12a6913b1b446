/*
 * Extends the device core with parameters keyed by a struct ID, which can be fetched one at a time
 * as a chosen parameter type or reached through the ParametersById collection.
 */
namespace PRIRORA.IODevice
{
	public interface IParameterDevice<TParameterId> : IDeviceCore where TParameterId : struct
	{
		TDeviceParameter GetDeviceParameter<TDeviceParameter>(TParameterId parameterId)
			where TDeviceParameter : LineSiteRegistryTree;
		PathSerializerRegistryTree<TParameterId> ParametersById { get; }
	}
}

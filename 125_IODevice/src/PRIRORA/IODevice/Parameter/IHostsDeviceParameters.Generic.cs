using PRIRORA.IODevice.Control;

namespace PRIRORA.IODevice.Parameter
{
	/// <summary>
	/// Maintains indexes of parameters by various characteristics.
	/// </summary>
	public interface IHostsDeviceParameters<TParameterId> : IHostsDeviceParameters
		where TParameterId : struct
	{
		/// <summary>
		/// The parameters, indexed by their identifier.
		/// </summary>
		EnumeratedParametersCollection<TParameterId> ParametersById { get; }

		/// <summary>
		/// Gets the specified device parameter if it exists, if it is of the specified
		/// generic type. Returns null if not found, or of a different type.
		/// </summary>
		/// <typeparam name="TDeviceParameter">The expected generic type of the parameter.</typeparam>
		/// <param name="parameterId">The identifier of the parameter to retrieve.</param>
		/// <returns>The specified parameter, or null if there is no such parameter, or it is
		/// of a different type.</returns>
		TDeviceParameter GetDeviceParameter<TDeviceParameter>(TParameterId parameterId)
			where TDeviceParameter : DeviceParameter;
	}
}

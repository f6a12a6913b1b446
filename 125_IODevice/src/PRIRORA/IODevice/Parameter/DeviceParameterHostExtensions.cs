/*
 * Builds full device parameter names and parameter contexts for a parameter host by wrapping a
 * bare name in the host's prefix and suffix.
 */
using PRIRORA.IODevice.Control;

namespace PRIRORA.IODevice.Parameter
{
public static class DeviceParameterHostExtensions
{
  public static string BuildDeviceParameterName( this IHostsDeviceParameters host, string parameterName)
  {
    // For example, prefix "Left." with name "Gain" and an empty suffix gives "Left.Gain".
    return host.ParameterNamePrefix + parameterName + host.ParameterNameSuffix;
  }

  public static ParameterContext BuildDeviceParameterContext( this IHostsDeviceParameters host, string parameterName)
  {
    return new ParameterContext()
    {
      Name = host.BuildDeviceParameterName( parameterName),
      Host = host
    };
  }
}
}

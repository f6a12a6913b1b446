/*
 * Returns the first port whose proxy's DeviceId equals the given string by ordinal comparison, or
 * null when none matches.
 */
namespace PRIRORA.TempestSerialProtocol
{
using System.Collections.Generic;
using System.Linq;

public static class Extensions
{
   public static SerialPort GetPortByRemoteDeviceId(this IEnumerable<SerialPort> ports, string deviceId)
   {
      return ports.FirstOrDefault(port => port.DeviceProxy.DeviceId == deviceId);
   }
}
}

/*
 * Lists device states, from Unknown as the zero default value to Faulted.
 */
namespace PRIRORA.IODevice
{
	public enum DeviceStatus
	{
        Unknown,
        Offline,
        Starting,
        Online,
		Faulted
	}
}

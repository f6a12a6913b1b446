/*
 * Gives a device two names: a system name and a user-friendly name.
 */
namespace PRIRORA.IODevice
{
	public interface INamedDevice
	{
		string SystemName { get; }
		string UserFriendlyName { get; }
	}
}

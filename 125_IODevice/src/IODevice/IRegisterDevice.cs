/*
 * Extends the device core with a parameter array and with reads and writes of 16-bit registers by
 * ushort address.
 */
namespace PRIRORA.IODevice
{
	public interface IRegisterDevice : IDeviceCore
	{
        LineSiteRegistryTree[] Parameters {get; }
        bool TryReadRegister(ushort address, out ushort value);
		bool WriteRegister(ushort address, ushort value);
	}
}

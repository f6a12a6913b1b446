/*
 * Abstract disposable builder that turns an I/O family profile into device I/O channels numbered
 * from one.
 */
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice
{
	public abstract class DeviceIOBuilder : DisposableObject
	{
		public const ushort FirstIONumber = 1;

		public abstract DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile);
	}
}

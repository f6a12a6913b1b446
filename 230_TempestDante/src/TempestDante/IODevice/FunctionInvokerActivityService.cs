using System.ComponentModel.Composition;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice
{
	/// <summary>
	/// Base-class for the family of types that build Dante device drivers.  It provides self-access to shared resources required for that function.
	/// </summary>
	internal abstract class FunctionInvokerActivityService
	{
		/// <summary>
		/// Shared resources are injected through property imports, so they are null until
		/// composition has satisfied this part.
		/// </summary>
		[Import]
		private DevicesHost devicesHost;
		[Import]
		private BrowsedDeviceIndexAllocator indexAllocator;
		[Import]
		private GlobalDanteDeviceDriversFactory driversFactory;

		public GlobalDanteDeviceDriversFactory RemoveStub { get { return driversFactory; } }
		public DevicesHost AttachQueue { get { return devicesHost; } }
		public BrowsedDeviceIndexAllocator ListDevice { get { return indexAllocator; } }
	}
}

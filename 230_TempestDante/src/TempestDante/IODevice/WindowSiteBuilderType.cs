/*
 * Abstract base whose private imports give derived builders the devices host, the browsed device
 * index allocator and the global driver factory through read-only properties. Composition sets
 * these fields after the constructor runs, so the properties return null until the imports are
 * satisfied.
 */
using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;


namespace PRIRORA.TempestDante.IODevice
{
	/// <summary>
	/// Provides common elements needed for building and disposing browsed
	/// device driver instances.
	/// </summary>
	internal abstract class WindowSiteBuilderType
	{
		[Import]
		private DevicesHost parentName;
		[Import]
		private BrowsedDeviceIndexAllocator lastSyncObject;
		[Import]
		private GlobalDanteDeviceDriversFactory nextWrapper;

		protected WindowSiteBuilderType()
		{
		}

		#region Properties

		public GlobalDanteDeviceDriversFactory ListBookmark
		{
			get
			{
				return nextWrapper;
			}
		}

		public DevicesHost ViewConnection
		{
			get
			{
				return parentName;
			}
		}

		public BrowsedDeviceIndexAllocator SearchStream
		{
			get
			{
				return lastSyncObject;
			}
		}

		#endregion // Properties
	}

}

/*
 * Creates ZenleLinDeviceDriver instances. MEF builds one shared factory and injects the
 * classification and the resource importer. CreateDevice then passes the stored resources, with
 * host and index, into each new driver.
 */
#region using

using System;
using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.ZenleLin.Driver;
#endregion

namespace ZenleLin.Driver
{
	/// <summary>
	/// Exported both as DeviceDriverFactory and as its own type, so importers can request either
	/// contract.
	/// </summary>
	[Export(typeof (DeviceDriverFactory))]
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class ZenleLinDeviceDriverFactory : DeviceDriverFactory
	{
		private readonly DanteDeviceClassification deviceClassification;
		private readonly ResourceImporter resources;

		/// <summary>
		/// Private, so MEF calls it through ImportingConstructor; the ZenleLinDeviceClassification
		/// import is kept in a field typed DanteDeviceClassification.
		/// </summary>
		[ImportingConstructor]
		private ZenleLinDeviceDriverFactory(ZenleLinDeviceClassification deviceClassification, ResourceImporter resources)
		{
			this.deviceClassification = deviceClassification;
			this.resources = resources;
		}

		public override DanteDeviceClassification DeviceClassification
		{
			get { return deviceClassification; }
		}

		public override Type DeviceType
		{
			get { return typeof (ZenleLinDeviceDriver); }
		}

		/// <summary>
		/// Returns a fresh driver on every call; all drivers share this factory's resources.
		/// </summary>
		protected override ContextLayoutRegistryTree CreateDevice(ActionCollectionRegistryTree host,
		                                                           ushort indexOnHost)
		{
			return new ZenleLinDeviceDriver(host, indexOnHost, resources);
		}
	}
}

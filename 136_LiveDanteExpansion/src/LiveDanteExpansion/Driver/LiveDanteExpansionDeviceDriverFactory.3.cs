/*
 * The MEF container builds this factory once and injects the classification and the resource
 * importer. The factory publishes that classification and the driver type. Each call to
 * CreateDevice builds a new LiveDanteExpansionDeviceDriver, and every driver gets the same
 * injected importer.
 */
using System;
using System.ComponentModel.Composition;

using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace LiveDanteExpansion.Driver {
	[Export]
	[PartCreationPolicy( CreationPolicy.Shared )]
	[Export( typeof( DeviceDriverFactory ) )]
	class LiveDanteExpansionDeviceDriverFactory : DeviceDriverFactory {

		[ImportingConstructor]
		LiveDanteExpansionDeviceDriverFactory( LiveDanteExpansionDeviceClassification classification, ResourceImporter resourceImporter ) {
			this.classification = classification;
			this.resourceImporter = resourceImporter;
		}

		public override DanteDeviceClassification DeviceClassification {
			get { return classification; }
		}

		public override Type DeviceType {
			get { return typeof( LiveDanteExpansionDeviceDriver ); }
		}

		protected override DeviceDriverBase CreateDevice( IHostsDevices host, ushort indexOnHost ) {
			return new LiveDanteExpansionDeviceDriver( host, indexOnHost, resourceImporter );
		}


		readonly LiveDanteExpansionDeviceClassification classification;
		readonly ResourceImporter resourceImporter;
	}
}

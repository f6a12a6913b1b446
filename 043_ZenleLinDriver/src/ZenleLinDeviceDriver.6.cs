/*
 * Defines the ZenleLin device driver. Its attributes describe it to the framework, the constructor
 * hands host, index and resources to DanteDeviceDriver, and an override supplies the GPI channel
 * builder.
 */
#region using

using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.ZenleLin.Annotations;
using PRIRORA.ZenleLin;
using PRIRORA.ZenleLin.Driver.Construction;
#endregion

namespace ZenleLin.Driver
{
	/// <summary>
	/// Declares 512 inputs and outputs, 12 by 12 audio channels, support for the RenraTro protocol
	/// and two power supplies.
	/// </summary>
	[DeviceSpecification(512, 512, 12, 12, ImplementsRenraTroProtocol = true,
	                     PsuCount = 2)
	]
	[ZenleLinDeviceContracts]
	[DeviceClassification("ZenleLin", false)]
	internal sealed class ZenleLinDeviceDriver : DanteDeviceDriver<DeviceParameterId>
	{
		/// <summary>
		/// ZenleLinDeviceDriverFactory.CreateDevice calls this, passing the resource importer that
		/// MEF injected into the factory.
		/// </summary>
		internal ZenleLinDeviceDriver(ActionCollectionRegistryTree host, ushort indexOnHost, ResourceImporter resources)
			: base(host, indexOnHost, resources)
		{
		}

		/// <summary>
		/// One trace source shared by every driver instance, returned through Trace.
		/// </summary>
		private static readonly SeverityTraceSource traceSource =
			new SeverityTraceSource("ZenleLin.Driver.ZenleLinDeviceDriver", true);

		public override SeverityTraceSource Trace
		{
			get { return traceSource; }
		}

		/// <summary>
		/// Builds a new GpiChannelsBuilder on each call from the resources argument, not from a
		/// stored field.
		/// </summary>
		protected override MenuCollectionRegistryTree GetGpiChannelsBuilder(ResourceImporter resources)
		{
			return new GpiChannelsBuilder(resources);
		}
	}
}

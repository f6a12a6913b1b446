/*
 * Implements the driver for the B variant of the SB 32.24 device, declared with 32 audio inputs
 * and no outputs. After the base class builds and registers the device I/O, it takes the RENSAVIA
 * streaming collection and passes the shared input level parameter to each input. It then collects
 * every input's meter and clip parameters into two logical-or switch parameters. Parameters added
 * to additionalParameters are attached after the base class's own parameters. A nested factory
 * creates instances of this driver.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.SB_32_24.Annotations;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.UtilsLib;
using SB_32_24_Specification = PRIRORA.SB_32_24.Driver.SB_32_24_SpecificationAttribute;
using SB_32_24_B_DeviceClassification =PRIRORA.SB_32_24.Driver.SB_32_24_B_DeviceClassification;

namespace SB_32_24.Driver
{
	/// <summary>
	/// Implementation of a device driver for SB 32.24 B devices
	/// </summary>
	[SB_32_24_Specification(inputAudioChannels: 32, outputAudioChannels: 0,
		ImplementsRenraTroProtocol = true)]
	[DeviceClassification("SB 32.24 B", false)]
	[DeviceContracts]
	internal sealed class CommandEditorSymbolSite : RegistryCollectionSymbolSite
	{
		/// <summary>
		/// Extra parameters attached after the base ones in AttachDeviceParameters; null entries
		/// are skipped there.
		/// </summary>
		private List<DeviceParameter> additionalParameters = new List<DeviceParameter>();
		private IBuildsRenraTroDeviceParameters renraTroParametersBuilder;
		/// <summary>
		/// Switch parameters that group per-input parameters through RegisterSwitchParameters: one
		/// for the meters, one for the clip indicators.
		/// </summary>
		private LogicalOrDeviceParameter inputMeterSwitch;
		private LogicalOrDeviceParameter inputClipSwitch;
		/// <summary>
		/// Returned both by LocalOwnershipParameter and by HidePartitionAndSaveStream, so the base
		/// class and callers see the same instance.
		/// </summary>
		private LocalOwnershipStateDeviceParameter localOwnershipParameter;
		/// <summary>
		/// Passed to every streaming input by LoadDeviceAndSaveStream.
		/// </summary>
		private IntDeviceParameter inputLevelParameter;

		/// <summary>
		/// Constructs a SB_32_24_B_DeviceDriver
		/// </summary>
		public CommandEditorSymbolSite(IHostsDevices host, ushort indexOnHost)
			: base(host, indexOnHost)
		{ }

		#region Trace

		private static readonly SeverityTraceSource TRACE = new SeverityTraceSource("SB_32_24.Driver.SB_32_24_B_DeviceDriver");

		/// <summary>
		/// Separate trace source fixed at the Information level, beside the default trace above.
		/// </summary>
		private static readonly SeverityTraceSource INFO_TRACE = 
			new SeverityTraceSource("SB_32_24.Driver.SB_32_24_B_DeviceDriver(info)", System.Diagnostics.SourceLevels.Information);


		public override SeverityTraceSource Trace { get { return TRACE; } }
		public override SeverityTraceSource InfoTrace { get { return INFO_TRACE; } }

		#endregion

		#region DeviceParameter building

		/// <summary>
		/// Prefix for the names of this variant's device parameters.
		/// </summary>
		public override string ParameterNamePrefix { get { return "SB_32_24.DeviceB."; } }

		#endregion


		/// <summary>
		/// Inputs from this builder are AssistantFactorySymbolSite objects, which the input methods
		/// below rely on when they cast the collection's inputs.
		/// </summary>
		protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
		{ return new DomainDesignerSymbolSite(); }

		/// <summary>
		/// PriroraCon network processed parameters for this PriroraCon counterpart device.
		/// </summary>
		public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
		{ return null; }

		#region DeviceIO Building

		/// <summary>
		/// The per-input wiring runs on the RENSAVIA streaming collection before the base handler,
		/// in this order: level, then meters, then clips.
		/// </summary>
		protected override void HandleBuiltAndRegisteredIO()
		{
			DeviceIOCollection collection=GetDeviceIOCollection(SubHostId.RensaviaStreaming);

			LoadDeviceAndSaveStream(collection);
			RegisterInputMeters(collection);
			CheckClientAndSaveStream(collection);

			base.HandleBuiltAndRegisteredIO();
		}

		#endregion

		#region Device Parameters Management

		/// <summary>
		/// Base parameters are attached first, then this variant's extras.
		/// </summary>
		protected override void AttachDeviceParameters(Host netHost)
		{
			base.AttachDeviceParameters(netHost);

			foreach ( var deviceParameter in additionalParameters.WhereNotNull( ) ) {
				AttachParameter(deviceParameter);
			}
		}

		protected override LocalOwnershipStateDeviceParameter LocalOwnershipParameter
		{ get { return localOwnershipParameter; } }

		protected override LocalOwnershipStateDeviceParameter HidePartitionAndSaveStream()
		{ return localOwnershipParameter; }

		#region Input Level and Metering

		public void LoadDeviceAndSaveStream(DeviceIOCollection collection)
		{
			PriroraAssert.Assert(collection != null);
			// Cast throws InvalidCastException if any input is not an AssistantFactorySymbolSite.
			foreach ( AssistantFactorySymbolSite input in collection.Inputs.Cast<AssistantFactorySymbolSite>( ) ) {
				input.PublishNetworkAndSaveStream(inputLevelParameter);
			}
		}
		private void RegisterInputMeters(DeviceIOCollection collection)
		{
			PriroraAssert.Assert(collection != null);
			// Takes each input's HideTeltanexAndSaveStream parameter, in input order, as one array
			// for the meter switch.
			BoolDeviceParameter<bool>[] meters = 
				new[]{
					collection.Inputs.Cast<AssistantFactorySymbolSite>().Select(input => input.HideTeltanexAndSaveStream)
				}.Flatten().ToArray();
			inputMeterSwitch.RegisterSwitchParameters(meters);
		}

		#endregion

		#region Input Clip Indicators

		public void CheckClientAndSaveStream(DeviceIOCollection collection)
		{
			PriroraAssert.Assert(collection != null);
			// SelectMany joins each input's sequence of clip parameters into one array; with 32
			// inputs of two clip parameters each, 64 would be registered.
			BoolDeviceParameter<bool>[] clips =
					collection.Inputs.Cast<AssistantFactorySymbolSite>( )
						.SelectMany(input => input.TestPackageAndSaveStream)
						.ToArray();
			inputClipSwitch.RegisterSwitchParameters(clips);
		}

		#endregion

		#endregion

		/// <summary>
		/// Driver factory for SB_32_24_B_DeviceDriver objects.
		/// </summary>
		internal sealed class DiskProviderSymbolSite : AspectTypeSymbolSite<CommandEditorSymbolSite>
		{
			/// <summary>
			/// Creates CommandEditorSymbolSite drivers for the given B classification;
			/// AspectTypeSymbolSite reports the device type.
			/// </summary>
			internal DiskProviderSymbolSite(SB_32_24_B_DeviceClassification classification)
				: base(classification)
			{ }

			protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
			{ return new CommandEditorSymbolSite(host, indexOnHost); }
		}
	}
}

/*
 * Drives the B variant of the SB 32.24 on top of the shared SB_32_24_DeviceDriver, using the full
 * analogue builder for its audio channels. After the base has built and registered IO, it links
 * the analogue inputs' control parameters into three driver-level parameters: channel switch,
 * Dante module control source and microphone number offset. It then lets the base handling
 * continue. It reports no RenraTro parameter builder and returns the same local ownership
 * parameter from two overrides. A nested Factory creates one driver per host and index.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.SB_32_24.Annotations;
using PRIRORA.SB_32_24.Driver;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.UtilsLib;

namespace SB_32_24.Driver
{
	// for SB32.24 B
	[DeviceClassification( "SB 32.24 B", false )]
	[SB_32_24_Specification( 32, 0, 0, 0, 0, 0, 0, 0, ImplementsRenraTroProtocol = true )]
	[DeviceContracts]
	internal sealed class SB_32_24_B_DeviceDriver : SB_32_24_DeviceDriver
	{
		private static readonly SeverityTraceSource trace = new SeverityTraceSource( "SB_32_24.Driver.SB_32_24_B_DeviceDriver" );
		private static readonly SeverityTraceSource infoTrace = new SeverityTraceSource( "SB_32_24.Driver.SB_32_24_B_DeviceDriver(info)", System.Diagnostics.SourceLevels.Information );

		private List<DeviceParameter> priroraDanteDeviceParametersHost = new List<DeviceParameter>();
		private IBuildsRenraTroDeviceParameters renraTroParametersBuilder;
		private LogicalOrDeviceParameter danteModuleControlSourceEnumParam;
		private LogicalOrDeviceParameter microphoneNumberOffsetParam;
		private LocalOwnershipStateDeviceParameter localOwnershipParam;
		private IntDeviceParameter channelSwitchSetChannelParam;

		public SB_32_24_B_DeviceDriver( IHostsDevices host, ushort indexOnHost ) : base( host, indexOnHost ) { }

		public override SeverityTraceSource Trace
		{
			get { return trace; }
		}

		public override SeverityTraceSource InfoTrace
		{
			get { return infoTrace; }
		}

		public override string ParameterNamePrefix
		{
			get { return "SB_32_24.DeviceB."; }
		}

		protected override LocalOwnershipStateDeviceParameter LocalOwnershipParameter
		{
			get { return this.localOwnershipParam; }
		}

		protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
		{
			return new SB_32_24_AnalogueBuilder();
		}

		public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
		{
			return null;
		}

		/// <summary>
		/// The three registrations run before base.HandleBuiltAndRegisteredIO, so the analogue
		/// inputs are already linked when the base handling continues.
		/// </summary>
		protected override void HandleBuiltAndRegisteredIO()
		{
			// All three register methods cast these inputs to SB_32_24_AnalogueInput, so one input
			// of another type throws InvalidCastException.
			var inputs = GetDeviceIOCollection( SubHostId.Analogue );
			RegisterChannelSwitchParameters( inputs );
			RegisterDanteModuleParameters( inputs );
			RegisterMicrophoneNumberParameters( inputs );
			base.HandleBuiltAndRegisteredIO();
		}

		protected override void AttachDeviceParameters( Host netHost )
		{
			// The base parameters are attached first, then this driver's own list.
			base.AttachDeviceParameters( netHost );

			// WhereNotNull drops null entries, so a null in the list is never passed to
			// AttachParameter.
			foreach ( var priroraDanteDeviceParameter in this.priroraDanteDeviceParametersHost.WhereNotNull() )
			{
				AttachParameter( priroraDanteDeviceParameter );
			}
		}

		protected override LocalOwnershipStateDeviceParameter GetOwnershipStateParameter()
		{
			return this.localOwnershipParam;
		}

		public void RegisterChannelSwitchParameters( DeviceIOCollection inputs )
		{
			PriroraAssert.Assert( inputs != null );
			foreach ( var chSwitch in inputs.Inputs.Cast<SB_32_24_AnalogueInput>() )
			{
				// Every input registers the same single channel switch parameter, so one
				// driver-level value ends up with all the inputs.
				chSwitch.RegisterControlParameter( this.channelSwitchSetChannelParam );
			}
		}

		private void RegisterDanteModuleParameters( DeviceIOCollection inputs )
		{
			PriroraAssert.Assert( inputs != null );
			// Each input's FaderLevelExCtrlSrcParam is a sequence, and Flatten joins them all in
			// input order; three inputs with two parameters each give six switch parameters.
			var paramArray = Enumerables.Flatten(
				inputs
					.Inputs.Cast<SB_32_24_AnalogueInput>()
					.Select( ch => ch.FaderLevelExCtrlSrcParam ) )
				.ToArray();
			this.danteModuleControlSourceEnumParam.RegisterSwitchParameters( paramArray );
		}

		public void RegisterMicrophoneNumberParameters( DeviceIOCollection inputs )
		{
			PriroraAssert.Assert( inputs != null );
			// SelectMany joins each input's microphone number parameters in input order, as
			// Flatten does above.
			var paramArray = inputs.Inputs.Cast<SB_32_24_AnalogueInput>()
				.SelectMany( ch => ch.MicrophoneNumberParam ).ToArray();
			this.microphoneNumberOffsetParam.RegisterSwitchParameters( paramArray );
		}

		/// <summary>
		/// Creates SB 32.24 B device drivers.
		/// </summary>
		internal sealed class Factory : SB_32_24_DeviceDriverFactory<SB_32_24_B_DeviceDriver>
		{
			/// <summary>
			/// The classification passed here is what the base factory reports as
			/// DeviceClassification.
			/// </summary>
			internal Factory( SB_32_24_B_DeviceClassification classification ) : base( classification ) { }

			/// <summary>
			/// Each call builds a new driver for the given host and index.
			/// </summary>
			protected override DeviceDriverBase CreateDevice( IHostsDevices host, ushort indexOnHost )
			{
				return new SB_32_24_B_DeviceDriver( host, indexOnHost );
			}
		}
	}
}

using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.SB_32_24;
using PRIRORA.SB_32_24.Annotations;
using PRIRORA.SB_32_24.Driver;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.UtilsLib;

namespace SB_32_24.Driver
{
	/// <summary>
	/// Input-only variant: 32 inputs with no outputs, ports or RENSAVIA. So it has no output overload
	/// flags, reset gain switch, ownership domains or channel count comparison.
	/// </summary>
	[SB_32_24_Specification(
		audioInputCount: 32,
		audioOutputCount: 0,
		rensaviaInputCount: 0,
		rensaviaOutputCount: 0,
		maxInputsPerInputChannel: 0,
		maxOutputsPerOutputChannel: 0,
		sendPorts: 0,
		receivePorts: 0,
		ImplementsRenraTroProtocol = true)]
	[DeviceClassification("SB 32.24 B", false)]
	[DeviceContracts]
	internal sealed class SB_32_24_B_DeviceDriver : SB_32_24_DeviceDriverBase<CompensatedDeviceParameterId>
	{
		#region Implementation of DeviceDriverBase

		private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource( "SB_32_24.Driver.SB_32_24_B_DeviceDriver" );
		private static readonly SeverityTraceSource InfoTraceSource = new SeverityTraceSource( "SB_32_24.Driver.SB_32_24_B_DeviceDriver(info)", SourceLevels.Information );

		public override SeverityTraceSource Trace => TraceSource;
		public override SeverityTraceSource InfoTrace => InfoTraceSource;

		#endregion

		/// <summary>
		/// Create a <see cref="SB_32_24_B_DeviceDriver"/> with the specified parent URI.
		/// Specify the index of the new device on the parent. Device indices are zero based.
		/// </summary>
		/// <param name="parentUri">Containing URI of new device.</param>
		/// <param name="indexOnHost">Index of new device.</param>
		public SB_32_24_B_DeviceDriver(IHostsDevices parentUri, ushort indexOnHost) : base(parentUri, indexOnHost)
		{
		}

		#region Implementation of SB_32_24_DeviceDriverBase<CompensatedDeviceParameterId>

		protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
		{
			return new SB_32_24_B_DeviceDriver_AudioDeviceIOBuilder();
		}

		/// <summary>
		/// This variant uses the B sub-host id enum and its compensated parameter ids. It keeps the
		/// collection in a local because no later handlers need it.
		/// </summary>
		protected override void BuildAndRegisterIO(Host netHost)
		{
			base.BuildAndRegisterIO(netHost);

			DeviceIOCollection inputChannelIOCollection = GetDeviceIOCollection( (SubHostId)SB_32_24_B_SubHostId.InputChannelIOCollection );

			BuildLogicalOrParametersForInputChannelSelect(inputChannelIOCollection);

			BuildSignalAttentionParameters(inputChannelIOCollection);
		}

		/// <summary>
		/// Provides the correct "Local Ownership State" device parameter for this device driver.
		/// </summary>
		/// <returns></returns>
		protected override LocalOwnershipStateDeviceParameter GetLocalOwnershipStateDeviceParameter()
		{
			return GetDeviceParameter<LocalOwnershipStateDeviceParameter>(CompensatedDeviceParameterId.LocalOwnershipState);
		}

		#endregion

		#region Private section

		/// <summary>
		/// Creates and registers <see cref="LogicalOrDeviceParameter"/>'s for the "Input Channel Select" parameters on each input channel.
		/// </summary>
		/// <param name="inputChannelIOCollection"></param>
		public void BuildLogicalOrParametersForInputChannelSelect(DeviceIOCollection inputChannelIOCollection)
		{
			// Ensure the needed parameters are there.
			PriroraAssert.Assert(inputChannelIOCollection != null);

			// Locate the device specific control parameter to prepare for registering the device specific parameters.
			IntDeviceParameter setBasedOnNumberOfInputChannels = ParametersById[CompensatedDeviceParameterId.NumberOfInputChannels] as IntDeviceParameter;

			// The cast assumes every input in this collection is a CompensatedInputChannel. Any
			// other input type throws InvalidCastException.
			foreach (CompensatedInputChannel inputChannel in inputChannelIOCollection.Inputs.Cast<CompensatedInputChannel>())
				inputChannel.CreateLogicalOrSelectParametersWithSetSize(setBasedOnNumberOfInputChannels);
		}

		/// <summary>
		/// Creates and registers a LogicalOrDeviceParameter for the signal flags of all inputs.
		/// </summary>
		/// <param name="inputChannelIOCollection"></param>
		public void BuildSignalAttentionParameters(DeviceIOCollection inputChannelIOCollection)
		{
			// Ensure the needed parameters exist.
			PriroraAssert.Assert(inputChannelIOCollection != null);

			// Only input signal flags are collected, because this variant has no outputs to add
			// overload flags from.
			BoolDeviceParameter<bool>[] signalAttentionParameters = inputChannelIOCollection.Inputs.Cast<CompensatedInputChannel>().SelectMany(input => input.SignalFlagParameters).ToArray();

			GetDeviceParameter<LogicalOrDeviceParameter>(CompensatedDeviceParameterId.SignalAttention).RegisterSwitchParameters(signalAttentionParameters);
		}

		#endregion

		#region Attendant classes

		/// <summary>
		/// Support class for the <see cref="DeviceClassification"/> descriptor.
		/// </summary>
		internal sealed class DeviceActivator : SB_32_24_DeviceActivator<SB_32_24_B_DeviceDriver>
		{
			internal DeviceActivator( SB_32_24_B_DeviceClassification parentUri ) : base( parentUri )
			{
			}

			protected override DeviceDriverBase CreateDevice( IHostsDevices host, ushort indexOnHost )
			{
				return new SB_32_24_B_DeviceDriver( host, indexOnHost );
			}
		}

		#endregion
	}
}

/*
 * Concrete SB 32.24 B driver keyed by CompensatedDeviceParameterId, created through its nested
 * DeviceFactory for a given host and index. It builds the base IO, then takes the AUDIO collection
 * and wires each analogue input to the selected-channel counter. It then gathers each input's
 * CloseStubAndPublishLine parameters into the combined analogue mode parameter. It also supplies
 * the owner-state parameter the base class uses for ownership, plus its own trace sources.
 */
using System.Diagnostics;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.SB_32_24;
using PRIRORA.SB_32_24.Annotations;
using PRIRORA.SB_32_24.Driver;
using PRIRORA.SB_32_24.Driver.Construction;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.UtilsLib;

namespace SB_32_24.Driver
{
	[SB_32_24_Specification(32, 0, 0, 0, 0, 0, 0, 0, ImplementsRenraTroProtocol = true)]
	[DeviceClassification("SB 32.24 B", false)]
	[DeviceContracts]
	sealed class SB_32_24_B_DeviceDriver : AbstractSB_32_24_B_DeviceDriver<CompensatedDeviceParameterId>
	{
		internal sealed class DeviceFactory : PartitionLayoutMethodTree<SB_32_24_B_DeviceDriver>
		{
			internal DeviceFactory(SB_32_24_B_DeviceClassification classification) : base(classification)
			{
			}

			protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
			{
				return new SB_32_24_B_DeviceDriver(host, indexOnHost);
			}
		}

		public SB_32_24_B_DeviceDriver(IHostsDevices host, ushort indexOnHost)
			: base(host, indexOnHost)
		{
		}

		static readonly SeverityTraceSource trace = new SeverityTraceSource("SB_32_24.Driver.SB_32_24_B_DeviceDriver");

        /// <summary>
        /// Separate source fixed at Information level, distinct from the default-level trace above.
        /// </summary>
        static readonly SeverityTraceSource infoTrace = new SeverityTraceSource("SB_32_24.Driver.SB_32_24_B_DeviceDriver(info)", SourceLevels.Information);

        public override SeverityTraceSource Trace
		{
			get { return trace; }
		}

		public override SeverityTraceSource InfoTrace
		{
			get { return infoTrace; }
		}

		protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
		{
			return new WindowSiteMethodTree();
		}

		protected override void BuildAndRegisterIO(Host netHost)
		{
			// Order matters: the AUDIO collection is fetched only after the base build has run.
			base.BuildAndRegisterIO(netHost);
			DeviceIOCollection deviceIO = GetDeviceIOCollection(SubHostId.AUDIO);
			AttachChannelSelection(deviceIO);
            RegisterOverloadSwitches(deviceIO);
		}

		protected override LocalOwnershipStateDeviceParameter GetOwnerStateParameter()
		{
			return GetDeviceParameter<LocalOwnershipStateDeviceParameter>(CompensatedDeviceParameterId.OWNER_STATE);
		}

		public void AttachChannelSelection(DeviceIOCollection deviceIO)
		{
			PriroraAssert.Assert(deviceIO != null);
			// The as cast yields null if the parameter is not an IntDeviceParameter, and that null
			// is what each input would then receive.
			IntDeviceParameter counter = ParametersById[CompensatedDeviceParameterId.SELECTED_ANALOGUE_CHANNEL] as IntDeviceParameter;
			// Cast throws on the first input that is not an EmulatorServiceMethodTree.
			foreach (EmulatorServiceMethodTree item in deviceIO.Inputs.Cast<EmulatorServiceMethodTree>())
				item.DeploySelectionAndPublishLine(counter);
		}

		public void RegisterOverloadSwitches(DeviceIOCollection deviceIO)
		{
			PriroraAssert.Assert(deviceIO != null);
			// Only inputs contribute here, and SelectMany flattens each channel's sequence into
			// one array; the extension method in CombinedAnalogModeExtensions also reads outputs.
			var parameters = deviceIO.Inputs.Cast<EmulatorServiceMethodTree>().SelectMany(channel => channel.CloseStubAndPublishLine).ToArray();
			GetDeviceParameter<LogicalOrDeviceParameter>(CompensatedDeviceParameterId.COMBINED_ANALOG_MODE_ID).RegisterSwitchParameters(parameters);
		}
	}
}

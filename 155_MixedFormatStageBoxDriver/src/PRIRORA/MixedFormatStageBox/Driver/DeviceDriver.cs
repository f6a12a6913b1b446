/*
 * Provides the shared driver for the mixed-format stage box, with each concrete device described
 * by a `DeviceSpecificationAttribute` on its class. The attribute's counts and flags choose the
 * audio, Rensavia, GPIO and clock-domain I/O builders. `BuildDeviceParameters` builds the
 * `DeviceParameterId` parameter set and keeps typed references to selected entries.
 * `BuildIOParameters` captures the analogue collection. `HandleBuiltAndRegisteredIO` then uses
 * both: it ties analogue inputs to the global operating level and clip flag, and registers the
 * ownership macros against channel and GPO domains. Snapshots of device parameters are taken and
 * applied through the same parameter collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.WelveZo;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.IO;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;
using PRIRORA;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    /// <summary>
    /// Concrete subclasses supply their I/O shape only through the attribute read by the overrides
    /// below.
    /// </summary>
    public abstract class DeviceDriver : PriroraDanteDeviceDriver, IOwnable
    {
        #region Fields

        private DeviceIOCollection analogueDeviceIO;
        private LocalOwnershipEnforcer ownershipEnforcer;

        private List<DeviceParameter> deviceParameters;
        private IBuildsRenraTroDeviceParameters conMonParametersBuilder;
        private EnumeratedParametersCollection<DeviceParameterId> snapshotParameters;
        private LogicalOrDeviceParameter globalSignalOverloadParameter;
        private OwnershipMacroDeviceParameter usbOwnershipMacro1;
        private OwnershipMacroDeviceParameter usbOwnershipMacro2;
        private OwnershipMacroDeviceParameter usbOwnershipMacro3;
        private OwnershipMacroDeviceParameter analogueOwnershipMacro1;
        private OwnershipMacroDeviceParameter analogueOwnershipMacro2;
        private OwnershipMacroDeviceParameter analogueOwnershipMacro3;
        private LocalOwnershipStateDeviceParameter localOwnershipState;
        private IntDeviceParameter globalInputParameter;

        #endregion

        protected DeviceDriver(IHostsDevices host, ushort indexOnHost) : base(host, indexOnHost) { FinishInit(); }

        #region Properties

        // IOwnable
        IOwnershipContext IOwnable.OwnershipContext { get { return ownershipEnforcer.OwnershipContext; } }

        public override string ParameterNamePrefix { get { return "MixedFormatStageBox.Device."; } }

        protected override LocalOwnershipStateDeviceParameter LocalOwnershipParameter { get { return localOwnershipState; } }

        #endregion

        protected override string NameFromSubHostId(SubHostId subHostId)
        {
            // Only the audio sub-host gets the local name; all other sub-hosts keep the base
            // naming.
            return subHostId == SubHostId.Audio ? "Analogue" : base.NameFromSubHostId(subHostId);
        }

        protected override ushort GetAudioInputCount()
        {
            // The value is read from this object's attribute, with `default(TValue)` passed as the
            // fallback.
            return DeviceSpecificationAttribute.GetValue(this, spec => spec.AudioInputCount);
        }

        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            // This may be null, which is the attribute's default when no mic inputs are listed.
            var inputsWithMic = DeviceSpecificationAttribute.GetValue(this, spec => spec.AudioInputsWithMic);
            var lineOnlyInputsHaveGain = DeviceSpecificationAttribute.GetValue(this, spec => spec.LineOnlyInputsHaveGain);

            return new ActionScopeDriveConverter
            {
                InputsWithMic = inputsWithMic, LineOnlyInputsHaveGain = lineOnlyInputsHaveGain
            };
        }

        protected override AudioDeviceIOBuilder GetRensaviaChannelsBuilder()
        {
            return new IconInfoDriveConverter();
        }


        protected override DeviceIOBuilder GetGpiChannelsBuilder()
        {
            var inputCount = DeviceSpecificationAttribute.GetValue(this, spec => spec.GpiInputCount);
            var outputCount = DeviceSpecificationAttribute.GetValue(this, spec => spec.GpiOutputCount);
            var outputsHaveOwnership = DeviceSpecificationAttribute.GetValue(this, spec => spec.GposHaveOwnership);

            // `OutputsHaveOwnership` follows the attribute, which defaults to true when not given.
            return new DirectoryServiceDriveConverter {InputCount = inputCount, OutputCount = outputCount, OutputsHaveOwnership = outputsHaveOwnership};
        }

        #region Network Interplay

        public override IProvidesAudioChannelDrivers GetInputAudioChannelDrivers()
        {
            // A new provider is created on each call; `MeteredComponents` therefore gets fresh
            // providers every time it is read.
            return new InputAudioChannelDriversProvider(this);
        }

        public override IProvidesAudioChannelDrivers GetOutputAudioChannelDrivers()
        {
            return new OutputAudioChannelDriversProvider(this);
        }

        #endregion

        #region Parameter Building / Registration

        protected override void BuildDeviceParameters()
        {
            // The same collection backs snapshots, Renra-Tro parameter building, attachment and
            // the ownership context lookup.
            snapshotParameters = ParameterRangeBuilder.Instance.BuildParameters<DeviceParameterId>(this);
            deviceParameters = snapshotParameters.Values.ToList();
            // Nulls are skipped because the collection's values may contain null entries.
            deviceParameters.WhereNotNull().ConfigureStatePropagationPolicy();
            conMonParametersBuilder = new RenraTroDeviceParametersBuilder<DeviceParameterId>(snapshotParameters);

            // Each `as` cast yields null when the id maps to a parameter of a different type. The
            // ownership macro fields are filtered for null before use.
            globalInputParameter = snapshotParameters[DeviceParameterId.OperatingLevel] as IntDeviceParameter;
            globalSignalOverloadParameter = snapshotParameters[DeviceParameterId.AnySignalClipped] as LogicalOrDeviceParameter;
            localOwnershipState = snapshotParameters[DeviceParameterId.LocalOwnership] as LocalOwnershipStateDeviceParameter;
            usbOwnershipMacro1 = snapshotParameters[DeviceParameterId.OwnAllUnownedChannels] as OwnershipMacroDeviceParameter;
            usbOwnershipMacro2 = snapshotParameters[DeviceParameterId.OwnOrTakeAllChannels] as OwnershipMacroDeviceParameter;
            usbOwnershipMacro3 = snapshotParameters[DeviceParameterId.ReleaseAllOwnedChannels] as OwnershipMacroDeviceParameter;
            analogueOwnershipMacro1 = snapshotParameters[DeviceParameterId.OwnAllUnownedGpos] as OwnershipMacroDeviceParameter;
            analogueOwnershipMacro2 = snapshotParameters[DeviceParameterId.OwnOrTakeAllGpos] as OwnershipMacroDeviceParameter;
            analogueOwnershipMacro3 = snapshotParameters[DeviceParameterId.ReleaseAllOwnedGpos] as OwnershipMacroDeviceParameter;

            // The device-level context gates the device parameters marked SubjectToOwnership.
            ownershipEnforcer = new LocalOwnershipEnforcer<DeviceParameterId>(
                new OwnershipContext<DeviceParameterId>(Enumerable.Empty<PRIRORA.SolraLor.Domains.Domain>(), id => snapshotParameters[id]));

            // The fields are assigned before the base runs, so overrides such as
            // `LocalOwnershipParameter` and `GetRenraTroDeviceParametersBuilder` return built
            // values if the base uses them.
            base.BuildDeviceParameters();
        }

        protected override void BuildIOParameters()
        {
            // This must be captured before `HandleBuiltAndRegisteredIO`, which passes it to the
            // global analogue wiring.
            analogueDeviceIO = GetDeviceIOCollection(SubHostId.Audio);
            base.BuildIOParameters();
        }

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return conMonParametersBuilder;
        }

        protected override void HandleBuiltAndRegisteredIO()
        {
            // Devices with no audio inputs skip the global gain and clip wiring entirely.
            if (GetAudioInputCount() > 0)
            {
                AttachGlobalParametersToAnalogueInputs(analogueDeviceIO);
                ConfigureGlobalAudioSignalClipHandling(analogueDeviceIO);
            }

            // Management I/O Ownership Resource Ordering
            var usbOwnershipResources =
                new[]
                {
                    usbOwnershipMacro1, usbOwnershipMacro2,
                    usbOwnershipMacro3
                }
                    .WhereNotNull()
                    .ToArray();
            // The same three channel macros are registered for both analogue and digital input
            // channel domains. Their order is own-unowned, own-or-take, then release, minus any
            // null entries.
            this.RegisterOwnershipContexts(usbOwnershipResources, DomainId.AnalogueInputChannel);
            this.RegisterOwnershipContexts(usbOwnershipResources, DomainId.DigitalInputChannel);

            // Analogue I/O Ownership Resource Ordering
            var analogueOwnershipResources =
                new[]
                {
                    analogueOwnershipMacro1, analogueOwnershipMacro2,
                    analogueOwnershipMacro3
                }
                    .WhereNotNull()
                    .ToArray();
            // The GPO macros are registered only for the GPO domain, in the same own, take,
            // release order.
            this.RegisterOwnershipContexts(analogueOwnershipResources, DomainId.Gpo);

            // Handle Device Parameters
            base.HandleBuiltAndRegisteredIO();
        }

        #endregion

        #region Build & Register Misc I/O

        /// <summary>
        /// Builds the clock-domain I/O and attaches it under the `ChannelSwitch` sub-host.
        /// </summary>
        private void BuildAndRegisterRensaviaClockDomainIO()
        {
            // Each RENSAVIA clock domain channel covers two RENSAVIA inputs, so an input count of 8 gives 4
            // channels; an odd count rounds down, and fewer than two inputs builds nothing.
            var channelCount =
                (ushort) (DeviceSpecificationAttribute.GetValue(this, spec => spec.RensaviaInputCount) / 2);
            if (channelCount != 0)
            {
                // The builder is disposed once the collection has been built and attached.
                using (var deviceIO = new ClientSiteDriveConverter { Count = channelCount})
                {
                    BuildAndAttachDeviceIOCollection(SubHostId.ChannelSwitch, deviceIO);
                }
            }
        }

        protected override void BuildAndRegisterMiscIO()
        {
            // Clock-domain I/O is the only miscellaneous I/O this driver adds.
            BuildAndRegisterRensaviaClockDomainIO();
        }

        #endregion

        #region Device Recall

        public override Snapshot TakeSnapshotOfDeviceParameters()
        {
            // Returns null when the parameters have not been built yet.
            return snapshotParameters?.TakeSnapshotOfParameters();
        }

        protected override void ApplySnapshotToDeviceParameters(Snapshot snapshot)
        {
            // Parameters are reordered for recall before the snapshot is applied. A call made
            // before building does nothing.
            snapshotParameters?.OrderForSnapshotRecall().ApplySnapshot(snapshot);
        }

        #endregion

        #region Attach/detach Parameters to control

        protected override void AttachDeviceParameters(Host netHost)
        {
            // Base device parameters are attached first, then each non-null parameter of this
            // device's own set.
            base.AttachDeviceParameters(netHost);

            foreach (var param in deviceParameters.WhereNotNull())
            {
                AttachParameter(param);
            }
        }

        #endregion

        /// <summary>
        /// Both line-gain and mic input drivers receive the same device operating-level parameter
        /// as their gain range modifier. Inputs of other driver types are left unchanged.
        /// </summary>
        protected void AttachGlobalParametersToAnalogueInputs(DeviceIOCollection analogueIO)
        {
            var gain = globalInputParameter;

            var sourcesWithMic = analogueIO.Inputs.OfType<AnalogueInputWithLineGainChannelDriver>();
            foreach (var source in sourcesWithMic)
            {
                source.ConfigureDeviceGainRangeModifiers(gain);
            }


            
            var linelevelSources = analogueIO.Inputs.OfType<AnalogueInputWithMicChannelDriver>();
            foreach (var source in linelevelSources)
            {
                source.ConfigureDeviceGainRangeModifiers(gain);
            }
        }

        protected void ConfigureGlobalAudioSignalClipHandling(DeviceIOCollection analogueIO)
        {
            // Gathers the overload flags of plain, mic and line-gain analogue inputs and of
            // analogue outputs into one array, in that order.
            var switchParameters =
                Enumerables.Flatten(new IEnumerable<BoolDeviceParameter<bool>>[]
                {
                    from input in analogueIO.Inputs.OfType<AnalogueInputChannelDriver>() select input.SignalOverloadFlagParameter,
                    from input in analogueIO.Inputs.OfType<AnalogueInputWithMicChannelDriver>() select input.SignalOverloadFlagParameter,
                    from input in analogueIO.Inputs.OfType<AnalogueInputWithLineGainChannelDriver>() select input.SignalOverloadFlagParameter,
                    from output in analogueIO.Outputs.OfType<AnalogueOutputChannelDriver>() select output.SignalOverloadFlagParameter
                })
                .ToArray();
            // These flags become the switch parameters of the device's `AnySignalClipped`
            // parameter.
            globalSignalOverloadParameter.RegisterSwitchParameters(switchParameters);
        }



        public override IEnumerable<IMeterable> MeteredComponents
        {
            get
            {
                // Combines input then output channels from their routing maps; these are the only
                // metered components reported.
                return
                    GetInputAudioChannelDrivers().RoutingMappedChannels
                        .Concat(GetOutputAudioChannelDrivers().RoutingMappedChannels)
                        .Cast<IMeterable>();
            }
        }

    } // class DeviceDriver

    /// <summary>
    /// Extends the base specification with the mic input list, the line-only gain flag, the GPO
    /// ownership flag and the sensor, PSU and fan counts. Every argument is optional, and
    /// `gposHaveOwnership` alone defaults to true.
    /// </summary>
    public class DeviceSpecificationAttribute : PRIRORA.TempestDante.IODevice.DeviceSpecificationAttribute
    {

        private readonly ushort[] m_audioInputsWithMic;
        private readonly bool m_lineOnlyInputsHaveGain;
        private readonly bool m_gposHaveOwnership;
        public DeviceSpecificationAttribute(
            ushort audioInputCount = 0,
            ushort audioOutputCount = 0,
            ushort[] audioInputsWithMic = null,
            bool lineOnlyInputsHaveGain = false,
            ushort gpiInputCount = 0,
            ushort gpiOutputCount = 0,
            bool gposHaveOwnership = true,
            ushort rensaviaInputCount = 0,
            ushort rensaviaOutputCount = 0,
            ushort temperatureSensorCount = 0, 
            ushort psuCount = 0, 
            ushort fanCount = 0
        )
            : base(audioInputCount, audioOutputCount, gpiInputCount, gpiOutputCount, rensaviaInputCount, rensaviaOutputCount)
        {
            TemperatureSensorCount = temperatureSensorCount;
            PsuCount = psuCount;
            FanCount = fanCount;

            m_lineOnlyInputsHaveGain = lineOnlyInputsHaveGain;
            // The array reference is stored as passed, so a null argument stays null.
            m_audioInputsWithMic = audioInputsWithMic;
            m_gposHaveOwnership = gposHaveOwnership;
        }

        public ushort[] AudioInputsWithMic { get { return m_audioInputsWithMic; } }

        public bool LineOnlyInputsHaveGain { get { return m_lineOnlyInputsHaveGain; } }

        public bool GposHaveOwnership { get { return m_gposHaveOwnership; } }

        public static TValue GetValue<TValue>(object obj, Func<DeviceSpecificationAttribute, TValue> valueGetter)
        { 
            // Reads one value from `obj`'s specification attribute through `valueGetter`, passing
            // `default(TValue)` as the fallback.
            return AttributeHelpers.GetValueFromAttribute(obj, valueGetter, default(TValue));
        }
    }

} // namespace PRIRORA.MixedFormatStageBox.Driver

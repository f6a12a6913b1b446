using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary> Base for the Dante StageBox models with analogue gain conditioning </summary>
    internal abstract class DiskAttributeActivityQueue : DeploymentActivityQueue
        , IProvidesAnalogueGainConditioning, IHasRecalibrateAllParameter
    {
        /// <summary> The Gpio channels. </summary>
        private DeviceIOCollection gpioChannels;

        /// <summary> Gets the optional custom device parameters (not related to specific channel count) </summary>
        private List<DeviceParameter> optionalParameters;

        /// <summary> Service for constructing device parameters requiring RENRATRO context </summary>
        private IBuildsRenraTroDeviceParameters renraTroParametersBuilder;

        /// <summary> The  Device Parameter Id Device Parameters associated with current device instance </summary>
        private EnumeratedParametersCollection<DeviceParameterId> enumeratedParameters;

        /// <summary> gets the analogue input token </summary>
        private LogicalOrDeviceParameter analogueInputToken;

        /// <summary> gets the signal in present token </summary>
        private LogicalOrDeviceParameter signalInPresentToken;

        /// <summary> gets the clear all attention parameter </summary>
        private MultiSwitchStateDeviceParameter clearAllAttention;

        /// <summary>
        /// gets the recalibrate all parameter.
        /// </summary>
        private MultiSwitchStateDeviceParameter recalibrateAll;

        /// <summary> gets the analogue input clip parameter </summary>
        private MultiSwitchStateDeviceParameter analogueInputClip;

        /// <summary> gets the operating level parameter </summary>
        private IntDeviceParameter operatingLevel;

        /// <summary> gets the auto pad enable parameter </summary>
        private SwitchDeviceParameter autoPadEnable;

        /// <summary> gets the Local device set parameter </summary>
        private LocalOwnershipStateDeviceParameter localOwnership;

        /// <summary> gets the Output device set </summary>
        private OwnershipMacroDeviceParameter outputDeviceSet;

        /// <summary>
        /// gets the propagate characteristics device set parameter
        /// </summary>
        private OwnershipMacroDeviceParameter propagateCharacteristicsDeviceSet;

        /// <summary> gets the input device set parameter </summary>
        private OwnershipMacroDeviceParameter inputDeviceSet;

        /// <summary> gets the output channel device set parameter </summary>
        private OwnershipMacroDeviceParameter outputChannelDeviceSet;

        /// <summary> gets the set format instance parameter </summary>
        private OwnershipMacroDeviceParameter setFormatDeviceSet;

        /// <summary> gets the clock glitch set-- clock selection target </summary>
        private OwnershipMacroDeviceParameter clockSelectionDeviceSet;

        /// <summary>
        /// Initializes a new instance of the <see cref="DiskAttributeActivityQueue" /> class
        /// </summary>
        /// <param name="constructionArgs"> The construction args. </param>
        /// <param name="channelRanges"> The channel ranges. </param>
        protected DiskAttributeActivityQueue(DeviceDriverConstructionArgs constructionArgs, DanteChannelRanges channelRanges)
            : base(constructionArgs, channelRanges)
        {
            // Both arguments are passed straight to the base constructor, so these asserts only
            // trip in builds where PriroraAssert is active; the base has already run by then.
            PriroraAssert.Assert(constructionArgs != null);
            PriroraAssert.Assert(channelRanges != null);
        }

        /// <summary> Gets local device ownership parameter </summary>
        protected override LocalOwnershipStateDeviceParameter LocalOwnershipParameter => localOwnership;

        /// <summary> gets the analogue input operating level </summary>
        public IntDeviceParameter OperatingLevel => operatingLevel;

        /// <summary> Gets the auto pad enable  parameter </summary>
        public SwitchDeviceParameter AutoPadEnable => autoPadEnable;

        /// <summary> Gets the recalibrate all parameter </summary>
        public MultiSwitchStateDeviceParameter RecalibrateAllParameter => recalibrateAll;

        /// <summary> Gets the clear latchs (`Clear All Attention) parameter. </summary>
        /// <returns> The clear all attention device param. </returns>
        public override DeviceParameter GetClearAllAttentionDeviceParameter()
        {
            return clearAllAttention;
        }

        /// <summary> Gets the gpi channels builder. </summary>
        /// <returns> The gpi channels builder. </returns>
        protected override DeviceIOBuilder GetGpiChannelsBuilder()
        {
            return new PaneHelperActivityQueue
            {
                InputCount = DeviceSpecificationAttribute.GetValue(this, specification => specification.GpiInputCount),
                OutputCount = DeviceSpecificationAttribute.GetValue(this, specification => specification.GpiOutputCount)
            };
        }

        /// <summary> Gets the diagnostic events builder. </summary>
        /// <returns> The diagnostic events builder. </returns>
        protected override DeviceIOBuilder GetDiagnosticEventsBuilder()
        {
            return new MethodLayoutActivityQueue();
        }

        /// <summary> Gets the RENRATRO device parameters builder. </summary>
        /// <returns> The RENRATRO device parameters builder. </returns>
        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return renraTroParametersBuilder;
        }

        /// <summary> Handles the built and registered io.   </summary>
        protected override void HandleBuiltAndRegisteredIO()
        {
            // GPIO inputs are published before any switch registration below, so listeners see the
            // inputs even if a later registration step fails.
            AspectEditorActivityQueue.PublishDeployment(gpioChannels.Inputs.Cast<CommandConverterActivityQueue>(), this);
            // The clear-all and analogue-input tokens share one array, so both watch the same
            // input and output switches in the same order.
            RegisterAttentionSwitchParameters();
            RegisterAnalogueInputModeHandlers();
            // Signal-present gathers several flags per input (SelectMany) but only one overload
            // flag per output, so its switch count is not simply inputs plus outputs.
            RemovePageAndFindStore(gpioChannels);
            ReduceConnectionAndFindStore(gpioChannels);

            // WhereNotNull drops sets that were never assigned, so a model without some set
            // publishes a shorter array rather than null entries.
            OwnershipMacroDeviceParameter[] ownershipMacroDeviceParameters
                = EnumerableExtensions.WhereNotNull(new[] { outputDeviceSet, propagateCharacteristicsDeviceSet, inputDeviceSet }).ToArray();

            // Channel-domain sets (output, propagate characteristics, input) are published apart
            // from the meta-domain sets below; mixing them would put a set under the wrong domain.
            TeltanexSetActivityQueue.PublishDeployment(this, ownershipMacroDeviceParameters, DomainId.Channels);

            OwnershipMacroDeviceParameter[] deviceParameters
                = EnumerableExtensions.WhereNotNull(new[] { outputChannelDeviceSet, setFormatDeviceSet, clockSelectionDeviceSet }).ToArray();

            TeltanexSetActivityQueue.PublishDeployment(this, deviceParameters, DomainId.Meta);
            // The base handler runs last, after every device-wide parameter has its switches
            // registered.
            base.HandleBuiltAndRegisteredIO();
        }

        /// <summary> Builds the IO parameters. </summary>
        protected override void BuildIOParameters()
        {
            // gpioChannels must be set before the base build, because HandleBuiltAndRegisteredIO
            // reads it and would throw if it were still null.
            gpioChannels = GetDeviceIOCollection(SubHostId.Gpio);
            base.BuildIOParameters();
        }

        /// <summary> Take Snapshot of Device Parameters </summary>
        /// <returns> The snapshot. </returns>
        public override Snapshot TakeSnapshotOfDeviceParameters()
        {
            EnumeratedParametersCollection<DeviceParameterId> value = enumeratedParameters;

            // Returns null rather than an empty snapshot when the enumerated parameters were never
            // set.
            return value?.TakeSnapshotOfParameters();
        }

        /// <summary> Apply Snapshot To Device Parameters </summary>
        /// <param name="snapshot"> The snapshot. </param>
        protected override void ApplySnapshotToDeviceParameters(Snapshot snapshot)
        {
            EnumeratedParametersCollection<DeviceParameterId> value = enumeratedParameters;

            // Recall goes through OrderForSnapshotRecall, so parameters are applied in that order
            // and not in collection order; with no parameters the snapshot is ignored.
            value?.OrderForSnapshotRecall().ApplySnapshot(snapshot);
        }

        /// <summary> Registers the channel switches with the clear all attention and analogue input parameters. </summary>
        private void RegisterAttentionSwitchParameters()
        {
            // Inputs come first, then outputs. With 8 inputs and 8 outputs this gives 16 switches,
            // inputs at indexes 0 to 7.
            BoolDeviceParameter<bool>[] allSwitchArgs =
                Enumerables.Flatten(new IEnumerable<BoolDeviceParameter<bool>>[]
                    {
                        gpioChannels.Inputs.Cast<DiskCollectionActivityQueue>()
                            .Select(input => input.SaveTextFileAndFindStore),
                        gpioChannels.Outputs.Cast<ImageTokenActivityQueue>()
                            .Select(output => output.SaveTextFileAndFindStore)
                    }).ToArray();

            // Cast throws InvalidCastException if a GPIO channel is not of the expected type, so
            // the builders must create only those types.
            clearAllAttention.RegisterSwitchParameters(allSwitchArgs);
            analogueInputToken.RegisterSwitchParameters(allSwitchArgs);
        }

        /// <summary> Subscribes to the analogue input mode parameters. </summary>
        private void RegisterAnalogueInputModeHandlers()
        {
            // Registers once up front so recalibrate-all has its switches before any mode change
            // arrives.
            UpdateRecalibrateAllSwitchParameters();

            foreach (EnumDeviceParameter<AnalogueInputMode> modeParameter
                in Enumerables.Flatten(new IEnumerable<EnumDeviceParameter<AnalogueInputMode>>[]
                       {
                           gpioChannels.Inputs.Cast<DiskCollectionActivityQueue>()
                               .Select(input => input.SplitLineAndFindStore)
                       }).ToArray())
            {
                // Each mode change rebuilds the whole recalibrate-all switch list; the handlers
                // are added here and never removed.
                modeParameter.ValueUpdated += OnAnalogueInputModeUpdated;
            }
        }

        /// <summary> Handles a update to one of the associated parameters   </summary>
        /// <param name="sender"> The sender. </param>
        /// <param name="e"> The event arguments. </param>
        private void OnAnalogueInputModeUpdated(object sender, EventArgs e)
        {
            UpdateRecalibrateAllSwitchParameters();
        }

        /// <summary> Updates the switch parameters of the recalibrate all parameter. </summary>
        private void UpdateRecalibrateAllSwitchParameters()
        {
            ResetGainCompensationDeviceParameter[] resetGainCompensationParameters =
                Enumerables.Flatten(new IEnumerable<ResetGainCompensationDeviceParameter>[]
                    {
                        gpioChannels.Inputs.Cast<DiskCollectionActivityQueue>()
                            .Select(input => input.SelectToolbarAndFindStore)
                    }).ToArray();

            // Deregistering first stops repeated updates from adding the same reset parameters
            // again.
            recalibrateAll.DeregisterAllSwitchParameters();
            recalibrateAll.RegisterSwitchParameters(resetGainCompensationParameters);
        }

        /// <summary> Registers the signal present switch parameters.   </summary>
        /// <param name="ioCollection"> The ios destination elements. </param>
        public void RemovePageAndFindStore(DeviceIOCollection ioCollection)
        {
            // Overload flags come from the outputs cast to AudioChannel, so an output that is not
            // an AudioChannel throws here.
            BoolDeviceParameter<bool>[] allOtherSwitchParameters =
                Enumerables.Flatten(new IEnumerable<BoolDeviceParameter<bool>>[]
                    {
                        ioCollection.Inputs.Cast<DiskCollectionActivityQueue>()
                            .SelectMany(input => input.FreeDirectoryAndFindStore),
                        ioCollection.Outputs.Cast<ImageTokenActivityQueue>()
                            .Select(output => ((AudioChannel)output).SignalOverloadFlagParameter)
                    }).ToArray();

            signalInPresentToken.RegisterSwitchParameters(allOtherSwitchParameters);
        }

        /// <summary> Updates the analogue input clip switch parameters   </summary>
        /// <param name="ioCollection"> The ios element collection to get the switch parameters from. </param>
        public void ReduceConnectionAndFindStore(DeviceIOCollection ioCollection)
        {
            // Only inputs feed the clip parameter; outputs add nothing to it.
            BoolDeviceParameter<bool>[] switchSwitchParameters =
                ioCollection.Inputs.Cast<DiskCollectionActivityQueue>()
                    .SelectMany(input => input.GenerateDeploymentAndFindStore)
                    .ToArray();

            analogueInputClip.RegisterSwitchParameters(switchSwitchParameters);
        }

        /// <summary>  Attaches the device parameters.  </summary>
        /// <param name="netHost"> The driver device host. </param>
        protected override void AttachDeviceParameters(Host netHost)
        {
            // Base parameters attach first, then the optional extras. A null list or null entries
            // are skipped.
            base.AttachDeviceParameters(netHost);

            foreach (DeviceParameter param in EnumerableExtensions.WhereNotNull(optionalParameters))
            {
                AttachParameter(param);
            }
        }

        /// <summary> Get audio device IO builder </summary>
        /// <returns> The audio device IO builder. </returns>
        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            return new WindowStreamActivityQueue();
        }
    }
}

/*
 * An abstract driver base that gathers per-channel parameters from the analogue IO collection and
 * registers them with aggregate parameters such as bypass, signal overload, input flags and
 * recalibrate-all. BuildIOParameters stores the collection first, and HandleBuiltAndRegisteredIO
 * later reads it, so the collection must be built before IO is handled. The recalibrate aggregate
 * is rebuilt whenever an input's mode parameter changes, via a handler subscribed during
 * registration. Snapshot calls and additional-parameter attachment are passed to optional
 * collections, and GPI counts come from the concrete type's specification attribute.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.IODevice.Snapshotting;

namespace PRIRORA.DanteStageBox.Driver
{
    internal abstract class StoreDictionaryOutlineAttribute : AssemblyContextOutlineAttribute, PRIRORA.DanteStageBox.Driver.IProvidesAnalogueGainConditioning, IHasRecalibrateAllParameter
    {
        /// <summary>
        /// Assigned in BuildIOParameters and read by every registration method below, so none of
        /// them can run before it.
        /// </summary>
        private DeviceIOCollection                                   analogueIO;
        private List<DeviceParameter>                                additionalParameters;
        private IBuildsRenraTroDeviceParameters                     renraTroParametersBuilder;
        private EnumeratedParametersCollection<DeviceParameterId>    snapshotParameters;
        private LogicalOrDeviceParameter                             anyBypassActive;
        private LogicalOrDeviceParameter                             anySignalOverload;
        private MultiSwitchStateDeviceParameter                      clearAllAttention;
        private MultiSwitchStateDeviceParameter                      recalibrateAll;
        private MultiSwitchStateDeviceParameter                      inputFlagsState;
        private IntDeviceParameter                                   operatingLevel;
        private SwitchDeviceParameter                                autoPadEnable;
        private LocalOwnershipStateDeviceParameter                   localOwnership;
        private OwnershipMacroDeviceParameter                        inAttentionMacro1;
        private OwnershipMacroDeviceParameter                        inAttentionMacro2;
        private OwnershipMacroDeviceParameter                        inAttentionMacro3;
        private OwnershipMacroDeviceParameter                        outAttentionMacro1;
        private OwnershipMacroDeviceParameter                        outAttentionMacro2;
        private OwnershipMacroDeviceParameter                        outAttentionMacro3;

        protected StoreDictionaryOutlineAttribute(DeviceDriverConstructionArgs constructionArgs, DanteChannelRanges channelRanges) :
            base(constructionArgs, channelRanges)
        {
            PriroraAssert.Assert(constructionArgs != null);
            PriroraAssert.Assert((object)channelRanges != null);
        }

        protected override LocalOwnershipStateDeviceParameter LocalOwnershipParameter => localOwnership;

        public IntDeviceParameter OperatingLevel => operatingLevel;

        public SwitchDeviceParameter AutoPadEnable => autoPadEnable;
        public MultiSwitchStateDeviceParameter RecalibrateAllParameter => recalibrateAll;

        public override DeviceParameter GetClearAllAttentionDeviceParameter()
        {
            return clearAllAttention;
        }

        /// <summary>
        /// Both counts are read through DeviceSpecificationAttribute.GetValue on the concrete
        /// instance, so each derived type's specification attribute sets its own GPI input and
        /// output counts.
        /// </summary>
        protected override DeviceIOBuilder GetGpiChannelsBuilder()
        {
            return new FormTypeOutlineAttribute
            {
                InputCount  = DeviceSpecificationAttribute.GetValue(this, (DeviceSpecificationAttribute specification) => specification.GpiInputCount),
                OutputCount = DeviceSpecificationAttribute.GetValue(this, (DeviceSpecificationAttribute specification) => specification.GpiOutputCount)
            };
        }

        protected override DeviceIOBuilder GetDiagnosticEventsBuilder()
        {
            return new RegistryFactoryOutlineAttribute();
        }

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return renraTroParametersBuilder;
        }

        /// <summary>
        /// Every analogue input is cast both to ActionCollectionOutlineAttribute (here) and to
        /// DomainProviderOutlineAttribute (in the helpers), and LINQ Cast throws
        /// InvalidCastException on a mismatch, so inputs must satisfy both types; outputs must be
        /// TextFileHelperOutlineAttribute.
        /// </summary>
        protected override void HandleBuiltAndRegisteredIO()
        {
            DialogServiceOutlineAttribute.SearchActivity(analogueIO.Inputs.Cast<ActionCollectionOutlineAttribute>(), this);
            RegisterBypassParameters();
            RegisterRecalibrateParameters();
            QuoteViewAndReplacePage(analogueIO);
            FreeStreamAndReplacePage(analogueIO);
            // WhereNotNull drops unset macros, so zero to three parameters reach SearchActivity;
            // if all three are null an empty array is passed.
            var attentionMacroDeviceParameters = new[]
                    {
                        inAttentionMacro1,
                        inAttentionMacro2,
                        inAttentionMacro3
                    }
                    .WhereNotNull()
                    .ToArray();
            DiskDesignerOutlineAttribute.SearchActivity(this, attentionMacroDeviceParameters, DomainId.InAttentionGroup);

            var clearAllParameters = new[]
                    {
                        outAttentionMacro1,
                        outAttentionMacro2,
                        outAttentionMacro3
                    }
                    .WhereNotNull()
                    .ToArray();
            DiskDesignerOutlineAttribute.SearchActivity(this, clearAllParameters, DomainId.OutAttentionGroup);

            // The base call comes last, after all of this type's aggregates have been registered.
            base.HandleBuiltAndRegisteredIO();
        }

        protected override void BuildIOParameters()
        {
            // The collection is fetched before the base call, so it is already stored by the time
            // the base continues building.
            analogueIO = GetDeviceIOCollection(SubHostId.AnalogueOut);
            base.BuildIOParameters();
        }

        /// <summary>
        /// Returns null when no snapshot collection exists instead of throwing.
        /// </summary>
        public override Snapshot TakeSnapshotOfDeviceParameters()
        {
            return snapshotParameters?.TakeSnapshotOfParameters();
        }

        protected override void ApplySnapshotToDeviceParameters(Snapshot snapshot)
        {
            // Parameters are reordered by OrderForSnapshotRecall before the snapshot is applied;
            // when the collection is null nothing is applied.
            snapshotParameters?.OrderForSnapshotRecall()
                              .ApplySnapshot(snapshot);
        }

        /// <summary>
        /// One flag is taken from each input and each output and put into a single array; for
        /// example, 8 inputs and 8 outputs give 16 parameters. The same array is registered with
        /// both clearAllAttention and anyBypassActive, so the two aggregates always cover the same
        /// set.
        /// </summary>
        private void RegisterBypassParameters()
        {
            var separateByInputAndOutputParameters = Enumerables.Flatten(new IEnumerable<BoolDeviceParameter<bool>>[]
                                                                 {
                                                                     analogueIO.Inputs.Cast<DomainProviderOutlineAttribute>()
                                                                               .Select(input => input.PrintMenuItemAndReplacePage),
                                                                     analogueIO.Outputs.Cast<TextFileHelperOutlineAttribute>()
                                                                               .Select(output => output.PrintMenuItemAndReplacePage)
                                                                 })
                                                                 .ToArray();

            clearAllAttention.RegisterSwitchParameters(separateByInputAndOutputParameters);
            anyBypassActive.RegisterSwitchParameters(separateByInputAndOutputParameters);
        }

        /// <summary>
        /// Registers the recalibrate set once, then subscribes to each input's
        /// SaveDirectoryAndReplacePage so that any later value change rebuilds it. Each call adds
        /// another handler per input, and the shown code calls this only from
        /// HandleBuiltAndRegisteredIO.
        /// </summary>
        private void RegisterRecalibrateParameters()
        {
            RefreshRecalibrateAllParameter();

            foreach (var switchDeviceParameter in Enumerables.Flatten(new[]
                                                             {
                                                                 analogueIO.Inputs.Cast<DomainProviderOutlineAttribute>()
                                                                           .Select(input => input.SaveDirectoryAndReplacePage)
                                                             })
                                                             .ToArray())
            {
                switchDeviceParameter.ValueUpdated += OnInputModeUpdated;
            }
        }

        private void OnInputModeUpdated(object sender, System.EventArgs eventArgs)
        {
            RefreshRecalibrateAllParameter();
        }

        /// <summary>
        /// Each input's ResolveAssemblyAndReplacePage is read again on every refresh, so the
        /// registered set follows whatever each input returns at that moment.
        /// </summary>
        private void RefreshRecalibrateAllParameter()
        {
            var resetGainCompensationDeviceParameters = Enumerables.Flatten(new[]
                                                                {
                                                                    analogueIO.Inputs.Cast<DomainProviderOutlineAttribute>()
                                                                              .Select(input => input.ResolveAssemblyAndReplacePage)
                                                                })
                                                                .ToArray();

            // Deregistering first makes each refresh replace the set; registering alone would add
            // the same parameters again on every mode change.
            recalibrateAll.DeregisterAllSwitchParameters();
            recalibrateAll.RegisterSwitchParameters(resetGainCompensationDeviceParameters);
        }

        /// <summary>
        /// Inputs go through SelectMany, so each may contribute any number of flags, including
        /// none, while each output contributes exactly one overload flag through an explicit
        /// AudioChannel cast, which throws if the output is not one. For example, 8 inputs with 2
        /// flags each plus 8 outputs register 24 parameters.
        /// </summary>
        public void QuoteViewAndReplacePage(DeviceIOCollection ioCollection)
        {
            var switchDeviceParameters = Enumerables.Flatten(new IEnumerable<BoolDeviceParameter<bool>>[]
                                               {
                                                   ioCollection.Inputs.Cast<DomainProviderOutlineAttribute>()
                                                               .SelectMany(input => input.ProcessClientAndReplacePage),
                                                   ioCollection.Outputs.Cast<TextFileHelperOutlineAttribute>()
                                                               .Select(output => ((AudioChannel)output).SignalOverloadFlagParameter)
                                               })
                                               .ToArray();

            anySignalOverload.RegisterSwitchParameters(switchDeviceParameters);
        }

        /// <summary>
        /// Only inputs are gathered here, each contributing any number of flags; outputs are not
        /// included.
        /// </summary>
        public void FreeStreamAndReplacePage(DeviceIOCollection ioCollection)
        {
            var boolDeviceParameters = ioCollection.Inputs.Cast<DomainProviderOutlineAttribute>()
                                                   .SelectMany(input => input.SplitReferenceAndReplacePage)
                                                   .ToArray();

            inputFlagsState.RegisterSwitchParameters(boolDeviceParameters);
        }

        /// <summary>
        /// Base parameters are attached first, then each non-null extra parameter in list order.
        /// </summary>
        protected override void AttachDeviceParameters(Host netHost)
        {
            base.AttachDeviceParameters(netHost);

            foreach (var deviceParameter in additionalParameters.WhereNotNull())
            {
                AttachParameter(deviceParameter);
            }
        }

        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            return new OptionsServiceOutlineAttribute();
        }
    }
}

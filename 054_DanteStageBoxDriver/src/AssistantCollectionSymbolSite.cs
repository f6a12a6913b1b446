/*
 * Abstract base for stage box drivers that, once IO is built, wires each channel's device
 * parameters into shared aggregate parameters. BuildIOParameters stores the Host1 IO collection in
 * rootUserData before calling the base, and the private registration helpers later read that
 * field, so the build step must come first. HandleBuiltAndRegisteredIO registers input and output
 * flags with the clear-all, combined, overload and underrun aggregates. It keeps the
 * recalibrate-all parameter matched to the inputs' reset gain parameters and passes two groups of
 * ownership macro parameters to StoreQueueSymbolSite for the MainDebt and Mdi domains. Snapshot
 * take and recall both go through managerPosition and do nothing when it is null.
 */
namespace PRIRORA.DanteStageBox.Driver {
    using System.Linq;
    using System.Collections.Generic;
    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Ownership;
    using PRIRORA.DanteStageBox;
    using PRIRORA.DanteStageBox.Driver;
    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Control;
    using PRIRORA.IODevice.Parameter;
    using PRIRORA.IODevice.Snapshotting;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.DanteStageBox.Driver.Construction;
    using PRIRORA.TempestDante;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Control;
    using PRIRORA.TempestDante.IODevice.Ownership;
    using PRIRORA.TempestDante.IODevice.Ownership.Control;
    using PRIRORA.TempestDante.IODevice.Snapshotting;
    using PRIRORA.UtilsLib;

    /// <summary>
    ///     Base class for stage box device drivers.
    /// </summary>
    internal abstract class AssistantCollectionSymbolSite
        : ConfigAttributeSymbolSite
        , IProvidesAnalogueGainConditioning
        , IHasRecalibrateAllParameter
    {
        #region Private Data

        /// <summary>
        /// IO collection for SubHostId.Host1, set in BuildIOParameters. ViewDomainAndSaveStream,
        /// RegisterReferenceAndSaveStream and ToggleGroupAndSaveStream dereference it, and
        /// HandleBuiltAndRegisteredIO passes it to the two public registration methods.
        /// </summary>
        private DeviceIOCollection rootUserData;
        /// <summary>
        /// Extra parameters attached to the host after the base attachment; null entries are
        /// skipped.
        /// </summary>
        private List<DeviceParameter> namesToken;
        /// <summary>
        /// Returned unchanged by GetRenraTroDeviceParametersBuilder.
        /// </summary>
        private IBuildsRenraTroDeviceParameters uriDisposed;

        /// <summary>
        /// Parameter collection behind snapshot take and recall; when it is null, taking returns
        /// null and applying returns at once.
        /// </summary>
        private EnumeratedParametersCollection<DeviceParameterId> managerPosition;
        /// <summary>
        /// Combined switch parameter; it receives the same input and output hide parameters as the
        /// clear-all parameter.
        /// </summary>
        private LogicalOrDeviceParameter managerCache;
        /// <summary>
        /// Receives each input's flag parameters and each output's overload flag.
        /// </summary>
        private LogicalOrDeviceParameter cancelInstance;
        /// <summary>
        /// Clear-all attention parameter, returned by GetClearAllAttentionDeviceParameter.
        /// </summary>
        private MultiSwitchStateDeviceParameter versionID;
        /// <summary>
        /// Recalibrate-all parameter; its members are rebuilt from the inputs' reset gain
        /// parameters whenever an analogue input mode changes.
        /// </summary>
        private MultiSwitchStateDeviceParameter lastKeywords;
        /// <summary>
        /// Receives each input's underrun switch parameters.
        /// </summary>
        private MultiSwitchStateDeviceParameter reasonList;
        private IntDeviceParameter timerCache;
        private SwitchDeviceParameter timerMap;

        private LocalOwnershipStateDeviceParameter childVariable;
        /// <summary>
        /// This field, lineAvailable and window make up the MainDebt ownership group; null members
        /// are dropped before registration.
        /// </summary>
        private OwnershipMacroDeviceParameter nextData;
        private OwnershipMacroDeviceParameter lineAvailable;
        private OwnershipMacroDeviceParameter window;
        /// <summary>
        /// This field, colorInstance and namesCollection make up the Mdi ownership group and are
        /// filtered the same way.
        /// </summary>
        private OwnershipMacroDeviceParameter optionsInstance;
        private OwnershipMacroDeviceParameter colorInstance;
        private OwnershipMacroDeviceParameter namesCollection;

        #endregion

        #region Constructors

        /// <summary>
        ///     Initialises a new instance of the
        ///     <see cref="AssistantCollectionSymbolSite" /> type.
        /// </summary>
        /// <param name="activeSession">
        ///     The device driver construction arguments.
        /// </param>
        /// <param name="parentLock">
        ///     The channel ranges.
        /// </param>
        protected AssistantCollectionSymbolSite(
            DeviceDriverConstructionArgs activeSession,
            DanteChannelRanges parentLock)
            : base(activeSession, parentLock)
        {
            // These asserts run after the base constructor has already received both arguments.
            PriroraAssert.Assert(activeSession != null);
            PriroraAssert.Assert(parentLock != null);
        }

        #endregion

        #region Properties

        /// <inheritdoc/>
        protected override LocalOwnershipStateDeviceParameter LocalOwnershipParameter
        {
            get { return childVariable; }
        }

        /// <inheritdoc/>
        public IntDeviceParameter OperatingLevel
        {
            get { return timerCache; }
        }

        /// <inheritdoc/>
        public SwitchDeviceParameter AutoPadEnable
        {
            get { return timerMap; }
        }

        /// <inheritdoc/>
        public MultiSwitchStateDeviceParameter RecalibrateAllParameter
        {
            get { return lastKeywords; }
        }

        #endregion

        #region Public Methods and Operators

        /// <inheritdoc />
        public override DeviceParameter GetClearAllAttentionDeviceParameter()
        {
            return versionID;
        }

        #endregion

        #region Methods

        /// <inheritdoc />
        protected override DeviceIOBuilder GetGpiChannelsBuilder()
        {
            // Both GPI counts are read through DeviceSpecificationAttribute.GetValue for this
            // driver instance, and a new builder is created on each call.
            return new PackageInfoSymbolSite
            {
                InputCount = DeviceSpecificationAttribute.GetValue<ushort>(
                    this,
                    specification => specification.GpiInputCount),
                OutputCount = DeviceSpecificationAttribute.GetValue<ushort>(
                    this,
                    specification => specification.GpiOutputCount)
            };
        }

        /// <inheritdoc />
        protected override DeviceIOBuilder GetDiagnosticEventsBuilder()
        {
            return new StreamInvokerSymbolSite();
        }

        /// <inheritdoc />
        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return uriDisposed;
        }

        /// <inheritdoc />
        protected override void HandleBuiltAndRegisteredIO()
        {
            // Inputs are cast to AspectTreeSymbolSite, so an input of any other type makes the
            // cast throw when the sequence is enumerated.
            ComponentDictionarySymbolSite.TogglePlugin(
                rootUserData.Inputs.Cast<AspectTreeSymbolSite>(),
                this);
            // Clear-all and combined switches are registered before the reset gain handling, and
            // both come before the flag and underrun registrations.
            this.ViewDomainAndSaveStream();
            this.RegisterReferenceAndSaveStream();

            this.CheckClientAndSaveStream(rootUserData);
            this.PublishPaneAndSaveStream(rootUserData);

            // WhereNotNull drops unset parameters, so the array can be shorter than three or
            // empty.
            var totalDebtOwnershipParameters =
                new[]
                    {
                        this.nextData,
                        this.lineAvailable,
                        this.window
                    }.WhereNotNull().ToArray();
            StoreQueueSymbolSite.TogglePlugin(
                this,
                totalDebtOwnershipParameters,
                DomainId.MainDebt);

            var mdiOwnershipParameters =
                new[]
                    {
                        this.optionsInstance,
                        this.colorInstance,
                        this.namesCollection
                    }.WhereNotNull().ToArray();
            StoreQueueSymbolSite.TogglePlugin(
                this,
                mdiOwnershipParameters,
                DomainId.Mdi);

            // The base handling runs last, after every aggregate holds its members.
            base.HandleBuiltAndRegisteredIO();
        }

        /// <inheritdoc />
        protected override void BuildIOParameters()
        {
            // Stored before the base build runs, so the IO collection is already set when the
            // registration helpers read it.
            rootUserData = this.GetDeviceIOCollection(SubHostId.Host1);
            base.BuildIOParameters();
        }

        /// <inheritdoc />
        public override Snapshot TakeSnapshotOfDeviceParameters()
        {
            // Read once into a local so the null check and the call use the same reference.
            var deviceParameters = managerPosition;
            return deviceParameters == null
                ? null
                : deviceParameters.TakeSnapshotOfParameters();
        }

        /// <inheritdoc />
        protected override void ApplySnapshotToDeviceParameters(
            Snapshot snapshot)
        {
            var deviceParameters = managerPosition;
            if (deviceParameters == null)
            {
                return;
            }

            // OrderForSnapshotRecall reorders the parameters before the snapshot is applied, so
            // values are restored in the order that method defines.
            deviceParameters
                .OrderForSnapshotRecall()
                .ApplySnapshot(snapshot);
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Registers the input and output switch parameters with the
        ///     clear-all and combined switch parameters.
        /// </summary>
        private void ViewDomainAndSaveStream()
        {
            // Input hide parameters come first, then output ones, flattened into one array. Inputs
            // must be WindowStackSymbolSite and outputs RegistryHelperSymbolSite for the casts to
            // succeed.
            BoolDeviceParameter<bool>[] parameters = new[]
            {
                rootUserData.Inputs.Cast<WindowStackSymbolSite>()
                    .Select(io => io.HideTeltanexAndSaveStream),
                rootUserData.Outputs.Cast<RegistryHelperSymbolSite>()
                    .Select(io => io.HideTeltanexAndSaveStream)
            }.Flatten().ToArray();
            // The same array goes to both aggregates, so the clear-all and combined parameters
            // cover identical members.
            versionID.RegisterSwitchParameters(parameters);
            managerCache.RegisterSwitchParameters(parameters);
        }

        /// <summary>
        ///     Registers the reset gain parameters and re-registers them
        ///     whenever an analogue input mode changes.
        /// </summary>
        private void RegisterReferenceAndSaveStream()
        {
            // Performs the first registration; the ValueUpdated handlers below repeat it after
            // each mode change.
            this.ToggleGroupAndSaveStream();

            // The single-element array wrapping the sequence is flattened back into one entry per
            // input.
            var analogueInputModeParameters =
                new[]
                    {
                        rootUserData.Inputs.Cast<WindowStackSymbolSite>()
                            .Select(io => io.BuildTextFileAndSaveStream)
                    }.Flatten().ToArray();
            // The explicit loop type casts each element to EnumDeviceParameter<AnalogueInputMode>,
            // which throws if an element has another type.
            foreach (EnumDeviceParameter<AnalogueInputMode> analogueInputModeParameter in analogueInputModeParameters)
            {
                analogueInputModeParameter.ValueUpdated +=
                    this.UnregisterFileAndSaveStream;
            }
        }

        /// <summary>
        /// Handles an analogue input mode update.
        /// </summary>
        /// <param name="activeSession">
        /// The event sender.
        /// </param>
        /// <param name="parentLock">
        /// The event arguments.
        /// </param>
        private void UnregisterFileAndSaveStream(
            object activeSession,
            System.EventArgs parentLock)
        {
            // Sender and arguments are ignored; any mode change rebuilds the whole registration.
            this.ToggleGroupAndSaveStream();
        }

        /// <summary>
        /// Re-registers the reset gain parameters with the recalibrate all parameter.
        /// </summary>
        private void ToggleGroupAndSaveStream()
        {
            ResetGainCompensationDeviceParameter[] resetGainParameters = new[]
            {
                rootUserData.Inputs.Cast<WindowStackSymbolSite>()
                    .Select(io => io.OpenSolutionAndSaveStream)
            }.Flatten().ToArray();
            // Deregistering first means the recalibrate-all parameter ends up holding exactly the
            // current reset gain parameters, with none left from earlier passes.
            lastKeywords.DeregisterAllSwitchParameters();
            lastKeywords.RegisterSwitchParameters(resetGainParameters);
        }

        /// <summary>
        /// Registers the input flags and output overload flags.
        /// </summary>
        /// <param name="activeSession">
        /// The device IO collection.
        /// </param>
        public void CheckClientAndSaveStream(
            DeviceIOCollection activeSession)
        {
            // Each input adds a sequence of flags through SelectMany, and each output adds a
            // single overload flag; input flags come first in the array.
            BoolDeviceParameter<bool>[] convergenceParameters = new[]
            {
                activeSession.Inputs.Cast<WindowStackSymbolSite>()
                    .SelectMany(i => i.TestPackageAndSaveStream),
                activeSession.Outputs.Cast<RegistryHelperSymbolSite>()
                    .Select(o => o.SignalOverloadFlagParameter)
            }.Flatten().ToArray();
            cancelInstance.RegisterSwitchParameters(
                convergenceParameters);
        }

        /// <summary>
        /// Registers the input switch parameters.
        /// </summary>
        /// <param name="activeSession">
        /// The device IO collection.
        /// </param>
        public void PublishPaneAndSaveStream(
            DeviceIOCollection activeSession)
        {
            // With no inputs, an empty array is registered.
            BoolDeviceParameter<bool>[] underrunConditionsParameters =
                activeSession.Inputs.Cast<WindowStackSymbolSite>()
                    .SelectMany(i => i.CloseConnectionAndSaveStream)
                    .ToArray();
            reasonList.RegisterSwitchParameters(underrunConditionsParameters);
        }

        /// <inheritdoc />
        protected override void AttachDeviceParameters(Host netHost)
        {
            base.AttachDeviceParameters(netHost);

            // The base attachment runs first, then each non-null extra parameter is attached
            // through the base AttachParameter.
            foreach (var deviceParameter in namesToken.WhereNotNull())
            {
                base.AttachParameter(deviceParameter);
            }
        }


        /// <summary>
        /// Returns a new audio IO builder on each call.
        /// </summary>
        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            return new DialogAttributeSymbolSite();
        }

        #endregion
    }
}

/*
 * Builds the driver for an SB 32.24 device variant. An abstract base adds Dante modules and
 * channel-switch inputs as extra IO when the specification counts are non-zero, and supplies
 * builders for RENSAVIA channels and diagnostic events. The sealed subclass builds analogue
 * channels and, once IO is built, hands each analogue input the int control parameter and
 * registers the inputs' switch parameters with two logical-OR parameters, all before the base
 * handler runs. Disposal releases the shared ownership enforcer before the base. A generic factory
 * creates the subclass, and an extension method registers ownership contexts of Dante IO in one
 * domain with ownership macro parameters.
 */
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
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
using System;
using System.Collections.Generic;
using System.Linq;

namespace SB_32_24.Driver
{
    internal abstract class ProjectDriveConverter : PriroraDanteDeviceDriver, IOwnable
    {
        /// <summary>
        /// Shared ownership enforcer: its context is exposed through IOwnable, and it is disposed
        /// with the driver.
        /// </summary>
        protected LocalOwnershipEnforcer dataPosition;

        protected ProjectDriveConverter(IHostsDevices host, ushort indexOnHost)
            : base(host, indexOnHost)
        {
            // Runs before the derived constructor body, but after derived field initializers such
            // as deviceParameters, because C# runs those before the base constructor call.
            FinishInit();
        }

        public override bool ShouldAnnounceOverheating
        {
            get { return false; }
        }

        IOwnershipContext IOwnable.OwnershipContext
        {
            // The null-conditional returns a null context instead of throwing while no enforcer is
            // set.
            get { return dataPosition?.OwnershipContext; }
        }

        /// <summary>
        /// RENSAVIA channels use their own builder types, which differ from the analogue builder
        /// returned by GetAudioDeviceIOBuilder.
        /// </summary>
        protected override AudioDeviceIOBuilder GetRensaviaChannelsBuilder()
        {
            return new WindowHelperDriveConverter();
        }

        protected override DeviceIOBuilder GetDiagnosticEventsBuilder()
        {
            // A new builder on each call, creating one DiagnosticEvent per event id and slot.
            return new FileConverterDriveConverter();
        }

        private void BuildChannelSwitchInputs()
        {
            // The count comes from the SB_32_24 specification attribute on the concrete driver
            // type.
            var count = SB_32_24_SpecificationAttribute.GetValue(this, spec => spec.ChannelSwitchCount);
            // A zero count attaches no collection at all. The using block disposes the builder
            // once the collection is built and attached.
            if (count != 0)
                using (var builder = new SelectionAttributeDriveConverter {Count = count})
                    BuildAndAttachDeviceIOCollection(SubHostId.B_ChannelSwitchIoSubHostId, builder);
        }

        private void BuildDanteModules()
        {
            // Same pattern as BuildChannelSwitchInputs, using the Dante module count and the Dante
            // subhost.
            var count = SB_32_24_SpecificationAttribute.GetValue(this, spec => spec.DanteModuleCount);
            if (count != 0)
                using (var builder = new ConnectionQueueDriveConverter {Count = count})
                    BuildAndAttachDeviceIOCollection(SubHostId.B_DanteIoSubHostId, builder);
        }

        protected override void BuildAndRegisterMiscIO()
        {
            // Dante modules are built and attached before the channel-switch inputs.
            BuildDanteModules();
            BuildChannelSwitchInputs();
        }

        protected override string NameFromSubHostId(SubHostId subHostId)
        {
            // Only the analogue subhost gets a fixed name here; every other id is named by the
            // base.
            return subHostId == SubHostId.B_AnalogueIoSubHostId
                ? "Analogue"
                : base.NameFromSubHostId(subHostId);
        }

        public override IProvidesAudioChannelDrivers GetInputAudioChannelDrivers()
        {
            // Each call returns a fresh provider bound to this driver.
            return new InputAudioChannelDriversProvider(this);
        }

        public override IProvidesAudioChannelDrivers GetOutputAudioChannelDrivers()
        {
            return new OutputAudioChannelDriversProvider(this);
        }

        /// <summary>
        /// Every access builds two new providers and yields routing-mapped inputs followed by
        /// outputs. Cast throws InvalidCastException during enumeration if a channel is not
        /// IMeterable.
        /// </summary>
        public override IEnumerable<IMeterable> MeteredComponents =>
            GetInputAudioChannelDrivers().RoutingMappedChannels.Concat(
                    GetOutputAudioChannelDrivers().RoutingMappedChannels)
                .Cast<IMeterable>();

        protected override void Dispose(bool disposing)
        {
            // The finally block makes base disposal run even if disposing the enforcer throws. The
            // enforcer is touched only when disposing is true.
            try
            {
                if (disposing)
                    dataPosition.Dispose();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Subclasses return their local ownership parameter; NodeTreeDriveConverter returns its
        /// field.
        /// </summary>
        protected abstract LocalOwnershipStateDeviceParameter GenerateMethodAndAddCommand();
    }

    [SB_32_24_Specification(32, 0, 0, 0, 0, 0, 0, 0, ImplementsRenraTroProtocol = true)]
    [DeviceClassification("SB 32.24 B", false)]
    [DeviceContracts]
    internal sealed class NodeTreeDriveConverter : ProjectDriveConverter
    {
        /// <summary>
        /// Extra parameters attached after the base ones in AttachDeviceParameters; null entries
        /// are skipped.
        /// </summary>
        private List<DeviceParameter> deviceParameters = new List<DeviceParameter>();

        /// <summary>
        /// Static, so one trace source is shared by every instance of this driver.
        /// </summary>
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("SB_32_24.Driver.SB_32_24_B_DeviceDriver");

        /// <summary>
        /// Separate source fixed at Information level.
        /// </summary>
        private static readonly SeverityTraceSource infoTrace =
            new SeverityTraceSource("SB_32_24.Driver.SB_32_24_B_DeviceDriver(info)", System.Diagnostics.SourceLevels.Information);

        private IBuildsRenraTroDeviceParameters renraTroParametersBuilder;

        /// <summary>
        /// Logical OR over the single primary switch of each analogue input.
        /// </summary>
        private LogicalOrDeviceParameter primarySwitchesOrParameter;

        /// <summary>
        /// Logical OR over every secondary switch of every analogue input.
        /// </summary>
        private LogicalOrDeviceParameter secondarySwitchesOrParameter;

        private LocalOwnershipStateDeviceParameter localOwnershipParameter;

        /// <summary>
        /// Handed to each analogue input by ViewDialogAndAddCommand.
        /// </summary>
        private IntDeviceParameter inputControlParameter;

        public NodeTreeDriveConverter(IHostsDevices host, ushort indexOnHost)
            : base(host, indexOnHost)
        {
        }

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
            get { return localOwnershipParameter; }
        }

        /// <summary>
        /// Builds analogue inputs as AssistantEventArgsDriveConverter, the type the handlers below
        /// cast to.
        /// </summary>
        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            return new DirectoryTokenDriveConverter();
        }

        /// <summary>
        /// No ConMon parameter builder is supplied, even though the specification sets
        /// ImplementsRenraTroProtocol.
        /// </summary>
        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return null;
        }

        protected override void HandleBuiltAndRegisteredIO()
        {
            // The three wiring steps use the analogue collection and run before the base handler.
            var collection = GetDeviceIOCollection(SubHostId.B_AnalogueIoSubHostId);
            ViewDialogAndAddCommand(collection);
            RegisterPrimarySwitches(collection);
            OrderIconAndAddCommand(collection);
            base.HandleBuiltAndRegisteredIO();
        }

        protected override void AttachDeviceParameters(Host netHost)
        {
            // Base parameters are attached first, then this driver's own list.
            base.AttachDeviceParameters(netHost);

            foreach (var parameter in deviceParameters.WhereNotNull())
                AttachParameter(parameter);
        }

        protected override LocalOwnershipStateDeviceParameter GenerateMethodAndAddCommand()
        {
            return localOwnershipParameter;
        }

        public void ViewDialogAndAddCommand(DeviceIOCollection collection)
        {
            PriroraAssert.Assert(collection != null);
            // Cast throws InvalidCastException if any input is not
            // AssistantEventArgsDriveConverter, the type DirectoryTokenDriveConverter builds.
            foreach (var input in collection.Inputs.Cast<AssistantEventArgsDriveConverter>())
                input.FindProjectAndAddCommand(inputControlParameter);
        }

        private void RegisterPrimarySwitches(DeviceIOCollection collection)
        {
            PriroraAssert.Assert(collection != null);
            // Flattening a one-element array yields exactly the inner sequence, one switch per
            // input. ToArray takes a snapshot before registration.
            var switches = Enumerables.Flatten(new[]
                {
                    collection.Inputs.Cast<AssistantEventArgsDriveConverter>()
                        .Select(input => input.SortPaneAndAddCommand)
                }).ToArray();
            primarySwitchesOrParameter.RegisterSwitchParameters(switches);
        }

        public void OrderIconAndAddCommand(DeviceIOCollection collection)
        {
            PriroraAssert.Assert(collection != null);
            // SelectMany merges each input's sequence, so 32 inputs with two switches each would
            // register 64.
            var switches =
                collection.Inputs.Cast<AssistantEventArgsDriveConverter>()
                    .SelectMany(input => input.EnableProjectAndAddCommand)
                    .ToArray();
            secondarySwitchesOrParameter.RegisterSwitchParameters(switches);
        }

        /// <summary>
        /// Factory tying the SB 32.24 B classification to NodeTreeDriveConverter.
        /// </summary>
        internal sealed class MenuItemServiceDriveConverter
            : MenuItemDictionaryDriveConverter<NodeTreeDriveConverter>
        {
            internal MenuItemServiceDriveConverter(SB_32_24_B_DeviceClassification classification)
                : base(classification)
            {
            }

            protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
            {
                return new NodeTreeDriveConverter(host, indexOnHost);
            }
        }
    }

    internal static class AssemblyCollectionDriveConverter
    {
        /// <summary>
        /// Extension method giving every ownership macro parameter the same contexts, gathered from
        /// the driver's Dante IO.
        /// </summary>
        public static void OrderResource(this QueueStreamDriveConverter driver,
            OwnershipMacroDeviceParameter[] ownershipParameters, DomainId domainId = DomainId.AudioDomain)
        {
            // IO with no domain id or a different domain is skipped, and OfType drops IO that is
            // not IOwnable. A context may still be null when the owner returns null.
            var contexts =
               driver.DanteDeviceIO.Where(io => io.OwnershipDomainId.HasValue && io.OwnershipDomainId.Value == domainId)
                    .OfType<IOwnable>()
                    .Select(owner => owner.OwnershipContext)
                    .ToArray();
            // Each parameter receives the same array instance.
            foreach (var parameter in ownershipParameters)
                parameter.RegisterOwnershipContexts(contexts);
        }
    }

    /// <summary>
    /// Analogue builder pairing AssistantEventArgsDriveConverter inputs with
    /// EditorAttributeDriveConverter outputs.
    /// </summary>
    internal sealed class DirectoryTokenDriveConverter : AudioDeviceIOBuilder<AssistantEventArgsDriveConverter, EditorAttributeDriveConverter>
{
    public DirectoryTokenDriveConverter()
    {
    }

    protected override IEnumerable<AssistantEventArgsDriveConverter> BuildInputChannels(Slot slot)
    {
        // Called with the slot, 1 and the builder's InputCount.
        return AssistantEventArgsDriveConverter.CheckBookmarkAndAddCommand(slot, 1, InputCount);
    }

    protected override IEnumerable<EditorAttributeDriveConverter> BuildOutputChannels(Slot slot)
{
    return EditorAttributeDriveConverter.CheckBookmarkAndAddCommand(slot, 1, OutputCount);
}
}

    /// <summary>
    /// Like DirectoryTokenDriveConverter, but inputs are AspectScopeDriveConverter channels.
    /// </summary>
    internal sealed class ToolboxManagerDriveConverter : AudioDeviceIOBuilder<AspectScopeDriveConverter, EditorAttributeDriveConverter>
{
    public ToolboxManagerDriveConverter()
    {
    }

    protected override IEnumerable<AspectScopeDriveConverter> BuildInputChannels(Slot slot)
    {
        return AspectScopeDriveConverter.CheckBookmarkAndAddCommand(slot, 1, InputCount);
    }

    protected override IEnumerable<EditorAttributeDriveConverter> BuildOutputChannels(Slot slot)
{
    return EditorAttributeDriveConverter.CheckBookmarkAndAddCommand(slot, 1, OutputCount);
}
}

    /// <summary>
    /// Builds one ChannelSwitchInput per slot and number.
    /// </summary>
    internal sealed class SelectionAttributeDriveConverter : SourceDeviceIOBuilder<ChannelSwitchInput>
    {
        protected override ChannelSwitchInput BuildOne(Slot slot, int number)
        {
            return new ChannelSwitchInput(slot, number);
        }
    }

    internal sealed class ConnectionQueueDriveConverter : SourceDeviceIOBuilder<DanteDeviceIO>
    {
        protected override DanteDeviceIO BuildOne(Slot slot, int number)
        {
            // Only the module numbered 2 is built as DanteModuleWithSrc; for example, numbers 1
            // and 3 give plain DanteModule.
            return number == 2
                ? new DanteModuleWithSrc(slot, number)
                : new DanteModule(slot, number);
        }
    }

    /// <summary>
    /// Builder for RENSAVIA channels, returned by GetRensaviaChannelsBuilder.
    /// </summary>
    internal sealed class WindowHelperDriveConverter : AudioDeviceIOBuilder<AspectAttributeDriveConverter, FormEditorDriveConverter>
    {

        protected override IEnumerable<AspectAttributeDriveConverter> BuildInputChannels(Slot slot)
        {
            return AspectAttributeDriveConverter.CheckBookmarkAndAddCommand(slot, 1, InputCount);
        }

        protected override IEnumerable<FormEditorDriveConverter> BuildOutputChannels(Slot slot)
        {
            return FormEditorDriveConverter.CheckBookmarkAndAddCommand(slot, 1, OutputCount);
        }
    }

    internal sealed class FileConverterDriveConverter : DiagnosticEventsBuilder<DiagnosticEvent>
    {
        protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot)
        {
            return new DiagnosticEvent(eventId, slot);
        }
    }

    /// <summary>
    /// Factory base: stores the classification and reports T0 as the device type.
    /// </summary>
    internal abstract class MenuItemDictionaryDriveConverter<T0> : DeviceDriverFactory
    {
        private readonly DanteDeviceClassification classification;

        protected MenuItemDictionaryDriveConverter(DanteDeviceClassification classification)
        {
            this.classification = classification;
        }

        public override DanteDeviceClassification DeviceClassification => classification;

        public override Type DeviceType => typeof(T0);
    }
}

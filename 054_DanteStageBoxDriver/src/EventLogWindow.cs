/*
 * Maps the device's parameter-id enums to factory types, builds the device I/O objects for each
 * I/O style, and supplies extension methods that start the ownership macro queues. Each
 * ParameterFactoryLookup subclass fills one static dictionary and returns it from its overridden
 * ParameterFactories property, so every instance shares that one table. The DeviceIO builders
 * switch on the profile's IoStyle. They either build channels from counts and the slot, or return
 * an empty array, or throw when the style does not apply. The two extension methods pass arrays of
 * macro ids, computed once when the type is initialized, to EnableQueue together with a domain id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    using PRIRORA.DanteStageBox;
    using PRIRORA.TempestDante.IODevice;

    internal static partial class MenuItemInvokerDatabaseEditor
    {
        /// <summary>
        /// Keeps only the DeviceParameterId entries whose ChannelOwnershipMacroAttribute lookup
        /// gave a non-null value, then stores their keys. The LINQ runs once, during static
        /// initialization, and the array is reused after that.
        /// </summary>
        private static readonly DeviceParameterId[] channelOwnershipMacroIds =
            AttributeHelpers.GetFromEnumEntries<DeviceParameterId, ChannelOwnershipMacroAttribute>()
            .Where(entry => entry.Value != null)
            .Select(entry => entry.Key).ToArray();

        /// <summary>
        /// Built the same way as the channel array, but filtered on GpoOwnershipMacroAttribute. Ids
        /// with a null value for this attribute are left out.
        /// </summary>
        private static readonly DeviceParameterId[] gpoOwnershipMacroIds =
            AttributeHelpers.GetFromEnumEntries<DeviceParameterId, GpoOwnershipMacroAttribute>()
            .Where(entry => entry.Value != null)
            .Select(entry => entry.Key).ToArray();

        /// <summary>
        /// Hands EnableQueue the device, DomainId.DeviceLabel and the channel ownership macro ids.
        /// The same static array instance goes in on every call, so if the callee changed its
        /// contents, later calls would see the change. The constraint requires the device to
        /// provide both accessible parameters and Dante I/O.
        /// </summary>
        public static void InsertXmlFile<TDevice>(this TDevice device) where TDevice : IHostsAccessibleDeviceParameters<DeviceParameterId>, IHostsDanteDeviceIO
        {
            EnableQueue(device, DomainId.DeviceLabel, MenuItemInvokerDatabaseEditor.channelOwnershipMacroIds);
        }

        /// <summary>
        /// Works like InsertXmlFile, but pairs DomainId.Channels with the GPO ownership macro ids
        /// instead.
        /// </summary>
        public static void BatchBuildMemory<TDevice>(this TDevice device) where TDevice : IHostsAccessibleDeviceParameters<DeviceParameterId>, IHostsDanteDeviceIO
        {
            EnableQueue(device, DomainId.Channels, gpoOwnershipMacroIds);
        }
    }
    /// <summary>
    /// Maps only DiagnosticEventParameterId.EventCount. No other diagnostic event id has a factory
    /// type in this table.
    /// </summary>
    internal sealed class ProjectSiteDatabaseEditor : ParameterFactoryLookup<DiagnosticEventParameterId>
    {
        /// <summary>
        /// Static, so every instance of the lookup shares this one table. The collection
        /// initializer calls Add, so a repeated key would throw during type initialization.
        /// </summary>
        private static readonly Dictionary<DiagnosticEventParameterId, Type> parameterFactories =
            new Dictionary<DiagnosticEventParameterId, Type>() {
                { DiagnosticEventParameterId.EventCount, typeof(EventCountDeviceParameter.Factory) }
            };

        /// <summary>
        /// Returns the shared static dictionary itself, not a copy. Any change made through this
        /// property would reach every instance.
        /// </summary>
        protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories
        {
            get
            {
                return ProjectSiteDatabaseEditor.parameterFactories;
            }
        }
    }
    /// <summary>
    /// Builds diagnostic events one at a time. Each BuildOne call makes a new DiagnosticEvent from
    /// the event id and slot it is given.
    /// </summary>
    internal sealed class ActivitySiteDatabaseEditor : DiagnosticEventsBuilder<PRIRORA.DanteStageBox.Driver.DiagnosticEvent>
    {
        protected override PRIRORA.DanteStageBox.Driver.DiagnosticEvent BuildOne(PRIRORA.WelveZo.EventId eventId, PRIRORA.SolraLor.Domains.Slot slot)
        {
            return new PRIRORA.DanteStageBox.Driver.DiagnosticEvent(eventId, slot);
        }
    }
    /// <summary>
    /// Builds Dante I/O for one slot using the channel ranges given at construction. Only the Input
    /// style produces channels.
    /// </summary>
    internal sealed class PageServiceDatabaseEditor : PRIRORA.TempestDante.IODevice.Construction.AudioDeviceIOBuilder
    {
        /// <summary>
        /// Stored as given and passed on, unchanged, to every input build.
        /// </summary>
        private readonly PRIRORA.TempestDante.DanteChannelRanges channelRanges;

        public PageServiceDatabaseEditor(PRIRORA.TempestDante.DanteChannelRanges channelRanges)
        {
            this.channelRanges = channelRanges;
        }

        /// <summary>
        /// The switch decides the result. Input passes the slot, the inherited InputCount and the
        /// stored channel ranges to
        /// DatabaseDesignerDatabaseEditor.NavigateFunctionAndExtractControl. Output returns no
        /// channels, NotApplicable throws ArgumentException, and any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public override PRIRORA.IODevice.DeviceIO[] BuildDeviceIO(PRIRORA.SolraLor.IoFamilyProfile ioFamilyProfile)
        {
            PRIRORA.SolraLor.Domains.Slot slot = ioFamilyProfile.Slot;
            switch (ioFamilyProfile.IoStyle)
            {
                case PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.NotApplicable:
                    throw new ArgumentException();

                case PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Input:
                    // ToArray with the DeviceIO type argument runs the sequence at once and widens
                    // the element type, giving a new array on each call.
                    return DatabaseDesignerDatabaseEditor.NavigateFunctionAndExtractControl(slot, this.InputCount, this.channelRanges)
                        .ToArray<PRIRORA.IODevice.DeviceIO>();

                case PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Output:
                    // A new zero-length array is made on each call, so callers never share the
                    // returned array.
                    return new PRIRORA.IODevice.DeviceIO[0];
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
    /// <summary>
    /// Maps the compensated input channel ids to factory types. Many ids share one factory:
    /// GainParameterFactory serves remote gain, in-preamp gain, line drive and drive service
    /// output. TRIM, Delay and the Engage ids all use SwitchParameterFactory. An id missing from
    /// this table has no factory here.
    /// </summary>
    internal sealed class PaneTypeDatabaseEditor : ParameterFactoryLookup<CompensatedAudioInputChannelParameterId>
    {
        private static readonly Dictionary<CompensatedAudioInputChannelParameterId, Type> parameterFactories =
            new Dictionary<CompensatedAudioInputChannelParameterId, Type>() {
                { CompensatedAudioInputChannelParameterId.SetOriginalLabel, typeof(StringParameterFactory) },
                { CompensatedAudioInputChannelParameterId.SetModifiedLabel, typeof(StringParameterFactory) },
                { CompensatedAudioInputChannelParameterId.ResetInputLabelToDefault, typeof(ResetLabelMacroDeviceParameter.Factory) },
                { CompensatedAudioInputChannelParameterId.Meter, typeof(MeterSlotParameterFactory) },
                { CompensatedAudioInputChannelParameterId.Clip, typeof(SignalOverloadFlagParameterFactory) },
                { CompensatedAudioInputChannelParameterId.EngagePhantom, typeof(SwitchParameterFactory) },
                { CompensatedAudioInputChannelParameterId.AnalogueInputMode, typeof(AnalogueInputModeDeviceParameter.ParameterFactory) },
                { CompensatedAudioInputChannelParameterId.SetCompensatedRemoteGainValue, typeof(GainParameterFactory) },
                { CompensatedAudioInputChannelParameterId.SetCompensatedInPreampGain, typeof(GainParameterFactory) },
                { CompensatedAudioInputChannelParameterId.TRIM,  typeof(SwitchParameterFactory) },
                { CompensatedAudioInputChannelParameterId.EngageTrim, typeof(SwitchParameterFactory) },
                { CompensatedAudioInputChannelParameterId.Delay, typeof(SwitchParameterFactory) },
                { CompensatedAudioInputChannelParameterId.EngageArc, typeof(SwitchParameterFactory) },
                { CompensatedAudioInputChannelParameterId.EngageDelay, typeof(SwitchParameterFactory) },
                { CompensatedAudioInputChannelParameterId.EngageGain, typeof(SwitchParameterFactory) },
                { CompensatedAudioInputChannelParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory) },
                { CompensatedAudioInputChannelParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
                { CompensatedAudioInputChannelParameterId.DrivePreamp, typeof(CompensatedGainParameterFactory) },
                { CompensatedAudioInputChannelParameterId.LineDrive, typeof(GainParameterFactory) },
                { CompensatedAudioInputChannelParameterId.DriveServiceOutputCompensated, typeof(CompensatedGainParameterFactory) },
                { CompensatedAudioInputChannelParameterId.DriveServiceOutput, typeof(GainParameterFactory) },
                { CompensatedAudioInputChannelParameterId.IsSignalLatched, typeof(LatchingFlagDeviceParameter.Factory) }
            };

        protected override Dictionary<CompensatedAudioInputChannelParameterId, Type> ParameterFactories
        {
            get
            {
                return PaneTypeDatabaseEditor.parameterFactories;
            }
        }
    }
    /// <summary>
    /// Maps the compensated device-level ids. Unlike the other lookups here, it is not sealed, so
    /// subclasses can inherit this table through the property.
    /// </summary>
    internal class ControlTokenDatabaseEditor : ParameterFactoryLookup<CompensatedDeviceParameterId>
    {
        /// <summary>
        /// ToneGeneratorMaster and SignalMeteringMode both use LogicalOrParameterFactory.
        /// SignalLatchingMaster is a plain switch.
        /// </summary>
        private static readonly Dictionary<CompensatedDeviceParameterId, Type> parameterFactories =
            new Dictionary<CompensatedDeviceParameterId, Type>() {
                { CompensatedDeviceParameterId.SetToneGeneratorFrequency, typeof(IntParameterFactory) },
                { CompensatedDeviceParameterId.EngageTone, typeof(SwitchParameterFactory) },
                { CompensatedDeviceParameterId.ToneGeneratorMaster, typeof(LogicalOrParameterFactory) },
                { CompensatedDeviceParameterId.SignalMeteringMode, typeof(LogicalOrParameterFactory) },
                { CompensatedDeviceParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory) },
                { CompensatedDeviceParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
                { CompensatedDeviceParameterId.SignalLatchingMaster, typeof(SwitchParameterFactory) }
            };

        protected override Dictionary<CompensatedDeviceParameterId, Type> ParameterFactories
        {
            get
            {
                return ControlTokenDatabaseEditor.parameterFactories;
            }
        }
    }
    /// <summary>
    /// Supplies input and output channel sequences to the generic AudioDeviceIOBuilder base. Both
    /// methods pass the slot and the inherited count to the channel type's own
    /// NavigateFunctionAndExtractControl.
    /// </summary>
    internal sealed class ConfigStackDatabaseEditor : AudioDeviceIOBuilder<WindowSiteDatabaseEditor, MenuSerializerDatabaseEditor>
    {
        protected override IEnumerable<WindowSiteDatabaseEditor> BuildInputChannels(PRIRORA.SolraLor.Domains.Slot slot)
        {
            // The sequence is returned as it is, without being materialized here, so when it is
            // evaluated is up to the caller.
            return WindowSiteDatabaseEditor.NavigateFunctionAndExtractControl(slot, this.InputCount);
        }

        protected override IEnumerable<MenuSerializerDatabaseEditor> BuildOutputChannels(PRIRORA.SolraLor.Domains.Slot slot)
        {
            // Mirrors the input path, using OutputCount and the output channel type.
            return MenuSerializerDatabaseEditor.NavigateFunctionAndExtractControl(slot, this.OutputCount);
        }
    }
    /// <summary>
    /// Maps the analogue input ids. The compensated entries come in matching triples of gain, trim
    /// gain and reset command: one triple for the main gain and one for the drive output. Both
    /// latching flags share LatchingFlagDeviceParameter.Factory.
    /// </summary>
    internal sealed class MenuManagerDatabaseEditor : ParameterFactoryLookup<AnalogueInputParameterId>
    {
        private static readonly Dictionary<AnalogueInputParameterId, Type> parameterFactories =
            new Dictionary<AnalogueInputParameterId, Type>() {
                { AnalogueInputParameterId.SetOriginalLabel, typeof(StringParameterFactory) },
                { AnalogueInputParameterId.SetModifiedLabel, typeof(StringParameterFactory) },
                { AnalogueInputParameterId.ResetInputLabelToDefault, typeof(ResetLabelMacroDeviceParameter.Factory) },
                { AnalogueInputParameterId.Meter, typeof(MeterSlotParameterFactory) },
                { AnalogueInputParameterId.Clip, typeof(SignalOverloadFlagParameterFactory) },
                { AnalogueInputParameterId.EngagePhantom, typeof(SwitchParameterFactory) },
                { AnalogueInputParameterId.AnalogueInputMode, typeof(AnalogueInputModeDeviceParameter.ParameterFactory) },
                { AnalogueInputParameterId.SetBaseGainLevel, typeof(GainParameterFactory) },
                { AnalogueInputParameterId.SetPreampGainLevel, typeof(GainParameterFactory) },
                { AnalogueInputParameterId.EngageInputSwitching, typeof(SwitchParameterFactory) },
                { AnalogueInputParameterId.EngagePreampGainControl, typeof(SwitchParameterFactory) },
                { AnalogueInputParameterId.SelectDolbyInputLevel, typeof(IntParameterFactory) },
                { AnalogueInputParameterId.EngageDolbySwitching, typeof(SwitchParameterFactory) },
                { AnalogueInputParameterId.InputDelaySwitch, typeof(SwitchParameterFactory) },
                { AnalogueInputParameterId.DigitalToAnalogueConversionMute, typeof(SwitchParameterFactory) },
                { AnalogueInputParameterId.TriggerMuteIfClipping, typeof(SwitchParameterFactory) }, 
                { AnalogueInputParameterId.PressMute, typeof(SwitchWithMomentaryParameterFactory) },
                { AnalogueInputParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory) },
                { AnalogueInputParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
                { AnalogueInputParameterId.CompensatedGain, typeof(CompensatedGainParameterFactory) },
                { AnalogueInputParameterId.CompensatedTrimGain, typeof(CompensatingTrimGainParameterFactory) },
                { AnalogueInputParameterId.CompensatedResetGainCommand, typeof(ResetGainCompensationDeviceParameterFactory) },
                { AnalogueInputParameterId.CompensatedDriveOutputGain, typeof(CompensatedGainParameterFactory) },
                { AnalogueInputParameterId.CompensatedDriveOutputTrimGain, typeof(CompensatingTrimGainParameterFactory) },
                { AnalogueInputParameterId.CompensatedResetDriveOutputGainCommand, typeof(ResetGainCompensationDeviceParameterFactory) },
                { AnalogueInputParameterId.IsSignalLatched, typeof(LatchingFlagDeviceParameter.Factory) },
                { AnalogueInputParameterId.IsSignalLatchedUnlessReset, typeof(LatchingFlagDeviceParameter.Factory) }
            };

        protected override Dictionary<AnalogueInputParameterId, Type> ParameterFactories
        {
            get
            {
                return MenuManagerDatabaseEditor.parameterFactories;
            }
        }
    }
    /// <summary>
    /// Maps the analogue output ids. The table has seven entries: labels, meter, clip and two
    /// switches. It includes ResetInputLabelToDefault and input-switching ids under the output
    /// enum.
    /// </summary>
    internal sealed class DriveServiceDatabaseEditor : ParameterFactoryLookup<AnalogueOutputParameterId>
    {
        private static readonly Dictionary<AnalogueOutputParameterId, Type> parameterFactories =
            new Dictionary<AnalogueOutputParameterId, Type>() {
                { AnalogueOutputParameterId.SetOriginalLabel, typeof(StringParameterFactory) },
                { AnalogueOutputParameterId.SetModifiedLabel, typeof(StringParameterFactory) },
                { AnalogueOutputParameterId.ResetInputLabelToDefault, typeof(ResetLabelMacroDeviceParameter.Factory) },
                { AnalogueOutputParameterId.Meter, typeof(MeterSlotParameterFactory) },
                { AnalogueOutputParameterId.Clip, typeof(SignalOverloadFlagParameterFactory) },
                { AnalogueOutputParameterId.EngageInputSwitching, typeof(SwitchParameterFactory) },
                { AnalogueOutputParameterId.EngagePreampGainControl, typeof(SwitchParameterFactory) }
            };

        protected override Dictionary<AnalogueOutputParameterId, Type> ParameterFactories
        {
            get
            {
                return DriveServiceDatabaseEditor.parameterFactories;
            }
        }
    }
    /// <summary>
    /// Builds plain input and output channels from two counts that callers set through the
    /// properties. One channel object is made for each index in the slot.
    /// </summary>
    internal sealed class BuilderContextDatabaseEditor : PRIRORA.IODevice.DeviceIOBuilder
    {
        /// <summary>
        /// Starts at zero, so Input builds an empty array until a count is set.
        /// </summary>
        private ushort inputCount;

        private ushort outputCount;

        public ushort InputCount
        {
            get
            {
                return this.inputCount;
            }
            set
            {
                this.inputCount = value;
            }
        }

        public ushort OutputCount
        {
            get
            {
                return this.outputCount;
            }
            set
            {
                this.outputCount = value;
            }
        }

        /// <summary>
        /// Input and Output each run Enumerable.Range from 1 up to the count. For example,
        /// OutputCount = 3 gives indices 1, 2 and 3 and three OptionsContextDatabaseEditor objects,
        /// all on the profile's slot. A count of zero gives an empty array. NotApplicable and
        /// unknown styles throw, as in the Dante builder.
        /// </summary>
        public override PRIRORA.IODevice.DeviceIO[] BuildDeviceIO(PRIRORA.SolraLor.IoFamilyProfile ioFamilyProfile)
        {
            switch (ioFamilyProfile.IoStyle)
            {
                case PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.NotApplicable:
                    throw new ArgumentException();

                case PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Input:
                    // Indices are 1-based. The ushort-to-int cast keeps even 65535 inside the
                    // range that Range accepts, so the count cannot overflow.
                    return Enumerable.Range(1, (int)this.InputCount)
                        .Select(index => new DialogFactoryDatabaseEditor(ioFamilyProfile.Slot, index))
                        .ToArray<PRIRORA.IODevice.DeviceIO>();

                case PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Output:
                    return Enumerable.Range(1, (int)this.OutputCount)
                        .Select(index => new OptionsContextDatabaseEditor(ioFamilyProfile.Slot, index))
                        .ToArray<PRIRORA.IODevice.DeviceIO>();
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
    /// <summary>
    /// Maps the device-level ids. Domain ownership comes as own-unowned, own-or-take and release
    /// macros, with one set for general domains and a second set for monitoring domains. The set
    /// reuses the same three factory types.
    /// </summary>
    internal class IconSettingsDatabaseEditor : ParameterFactoryLookup<DeviceParameterId>
    {
        private static readonly Dictionary<DeviceParameterId, Type> parameterFactories =
            new Dictionary<DeviceParameterId, Type>() {
                { DeviceParameterId.SetToneGeneratorFrequency, typeof(IntParameterFactory) },
                { DeviceParameterId.EngageTone, typeof(SwitchParameterFactory) },
                { DeviceParameterId.ToneGeneratorMaster, typeof(LogicalOrParameterFactory) },
                { DeviceParameterId.SpectrumAnalyserChannelSelect, typeof(MultiSwitchStateParameterFactory) },
                { DeviceParameterId.SelectedMonitoringOutput, typeof(MultiSwitchStateParameterFactory) },
                { DeviceParameterId.SignalMeteringMode, typeof(LogicalOrParameterFactory) },
                { DeviceParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory) },
                { DeviceParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
                { DeviceParameterId.OwnAllUnownedDomains, typeof(OwnAllUnownedDomainsDeviceParameter.Factory) },
                { DeviceParameterId.OwnOrTakeAllDomains, typeof(OwnOrTakeAllDomainsDeviceParameter.Factory) },
                { DeviceParameterId.ReleaseAllOwnedDomains, typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory) },
                { DeviceParameterId.MonitoringControlModeLevels, typeof(MultiSwitchStateParameterFactory) },
                { DeviceParameterId.OwnAllUnownedDomainsMonitoring, typeof(OwnAllUnownedDomainsDeviceParameter.Factory) },
                { DeviceParameterId.OwnOrTakeAllDomainsMonitoring, typeof(OwnOrTakeAllDomainsDeviceParameter.Factory) },
                { DeviceParameterId.ReleaseAllOwnedDomainsMonitoring, typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory) },
                { DeviceParameterId.SignalLatchingMaster, typeof(SwitchParameterFactory) },
                { DeviceParameterId.ResetSignalLatches, typeof(ResetDeviceMacroDeviceParameter.Factory) }
            };

        protected override Dictionary<DeviceParameterId, Type> ParameterFactories
        {
            get
            {
                return IconSettingsDatabaseEditor.parameterFactories;
            }
        }
    }
    /// <summary>
    /// Maps a single GPI input id, GpiSelect, to SwitchParameterFactory. Any other GPI id has no
    /// entry in this table.
    /// </summary>
    internal sealed class StubScopeDatabaseEditor : ParameterFactoryLookup<GpiInputParameterId>
    {
        private static readonly Dictionary<GpiInputParameterId, Type> parameterFactories =
            new Dictionary<GpiInputParameterId, Type>() {
                { GpiInputParameterId.GpiSelect, typeof(SwitchParameterFactory) },
            };

        /// <summary>
        /// Like the other lookups, it returns the shared static table and does not copy it.
        /// </summary>
        protected override Dictionary<GpiInputParameterId, Type> ParameterFactories
        {
            get
            {
                return StubScopeDatabaseEditor.parameterFactories;
            }
        }
    }
}

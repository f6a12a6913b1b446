/*
 * Builds a static table for each parameter-ID enum of the device, mapping every listed ID to the
 * factory type that creates that parameter, and exports each table through MEF as a shared
 * ParameterFactoryLookup. Builder classes produce the channel lists and the per-slot sources. The
 * audio builders pass a stored ResourceImporter, the slot and the base's input or output count to
 * a static EditFunctionAndDisconnectNetwork on the chosen channel-info type. The source builders
 * construct one object per slot and number. DeviceDriverFactoryBase ties a device type to its
 * classification and receives its ResourceImporter through a MEF field import. The audio builders
 * drop their importer when disposed, so channel building has to happen before Dispose(true).
 */
namespace SB_32_24.Driver
{
    /// <summary>
    /// With the Shared creation policy, a composition container hands out one instance of this
    /// lookup. The table itself is static, so every instance reads the same dictionary anyway.
    /// </summary>
    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    [System.ComponentModel.Composition.Export(typeof(PRIRORA.IODevice.Control.ParameterFactoryLookup))]
    internal sealed class CompensatedAnalogueInputParameterFactoryLookup : PRIRORA.IODevice.Control.ParameterFactoryLookup<PRIRORA.SB_32_24.CompensatedAnalogueInputParameterId>
    {
        /// <summary>
        /// Maps each compensated analogue input parameter ID to the factory type that builds it,
        /// and one factory type may serve several IDs: Enable, Pad, Phantom and InvertPhase all use
        /// SwitchParameterFactory. Among the gains, Mic_Gain_dB and HA_Gain_dB go to
        /// CompensatedGainParameterFactory, while Preamp, RENSAVIA, SDI and Raw2 use the plain
        /// GainParameterFactory. Keys must be unique, because a repeated key in the initializer
        /// makes Dictionary.Add throw during type initialization and every later use of the class
        /// fails.
        /// </summary>
        static readonly System.Collections.Generic.Dictionary<PRIRORA.SB_32_24.CompensatedAnalogueInputParameterId, System.Type> parameterFactories =
            new System.Collections.Generic.Dictionary<PRIRORA.SB_32_24.CompensatedAnalogueInputParameterId, System.Type>
            {
                { PRIRORA.SB_32_24.CompensatedAnalogueInputParameterId.Label, typeof(PRIRORA.TempestDante.IODevice.Construction.StringParameterFactory) },
                { PRIRORA.SB_32_24.CompensatedAnalogueInputParameterId.MeterSlot, typeof(PRIRORA.TempestDante.IODevice.Construction.MeterSlotParameterFactory) },
                { PRIRORA.SB_32_24.CompensatedAnalogueInputParameterId.SignalOverload, typeof(PRIRORA.TempestDante.IODevice.Construction.SignalOverloadFlagParameterFactory) },
                { PRIRORA.SB_32_24.CompensatedAnalogueInputParameterId.Enable, typeof(PRIRORA.TempestDante.IODevice.Construction.SwitchParameterFactory) },
                { PRIRORA.SB_32_24.CompensatedAnalogueInputParameterId.InputMode, typeof(PRIRORA.TempestDante.IODevice.Control.AnalogueInputModeDeviceParameter.ParameterFactory) },
                { PRIRORA.SB_32_24.CompensatedAnalogueInputParameterId.Preamp_Gain_dB, typeof(PRIRORA.TempestDante.IODevice.Construction.GainParameterFactory) },
                { PRIRORA.SB_32_24.CompensatedAnalogueInputParameterId.RENSAVIA_Gain_dB, typeof(PRIRORA.TempestDante.IODevice.Construction.GainParameterFactory) },
                { PRIRORA.SB_32_24.CompensatedAnalogueInputParameterId.Pad, typeof(PRIRORA.TempestDante.IODevice.Construction.SwitchParameterFactory) },
                { PRIRORA.SB_32_24.CompensatedAnalogueInputParameterId.Phantom, typeof(PRIRORA.TempestDante.IODevice.Construction.SwitchParameterFactory) },
                { PRIRORA.SB_32_24.CompensatedAnalogueInputParameterId.InvertPhase, typeof(PRIRORA.TempestDante.IODevice.Construction.SwitchParameterFactory) },
                { PRIRORA.SB_32_24.CompensatedAnalogueInputParameterId.Owner, typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.OwnerNameDeviceParameter.Factory) },
                { PRIRORA.SB_32_24.CompensatedAnalogueInputParameterId.StateOwnership, typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.LocalOwnershipStateDeviceParameter.Factory) },
                { PRIRORA.SB_32_24.CompensatedAnalogueInputParameterId.Mic_Gain_dB, typeof(PRIRORA.TempestDante.IODevice.Construction.CompensatedGainParameterFactory) },
                { PRIRORA.SB_32_24.CompensatedAnalogueInputParameterId.SDI_Gain_dB, typeof(PRIRORA.TempestDante.IODevice.Construction.GainParameterFactory) },
                { PRIRORA.SB_32_24.CompensatedAnalogueInputParameterId.HA_Gain_dB, typeof(PRIRORA.TempestDante.IODevice.Construction.CompensatedGainParameterFactory) },
                { PRIRORA.SB_32_24.CompensatedAnalogueInputParameterId.Raw2_Gain_dB, typeof(PRIRORA.TempestDante.IODevice.Construction.GainParameterFactory) },
                { PRIRORA.SB_32_24.CompensatedAnalogueInputParameterId.Pad_LED, typeof(PRIRORA.TempestDante.IODevice.Control.LatchingFlagDeviceParameter.Factory) }
            };

        /// <summary>
        /// Returns the static table itself, not a copy, so any change made through the returned
        /// dictionary is seen by every instance and every caller.
        /// </summary>
        protected override System.Collections.Generic.Dictionary<PRIRORA.SB_32_24.CompensatedAnalogueInputParameterId, System.Type> ParameterFactories => parameterFactories;
    }

    /// <summary>
    /// Builds the channel lists for a compensated analogue card, with DockingPaneSetConditionInfo
    /// inputs and LineCollectionConditionInfo outputs; the output type is the same one
    /// AnalogueAudioIOBuilder uses.
    /// </summary>
    internal sealed class CompensatedAnalogueAudioIOBuilder : PRIRORA.TempestDante.IODevice.Construction.AudioDeviceIOBuilder<DockingPaneSetConditionInfo, LineCollectionConditionInfo>
    {
        /// <summary>
        /// Set by the constructor and cleared on disposal. Apart from the base counts, it is the
        /// only state the two Build methods read.
        /// </summary>
        private PRIRORA.TempestDante.IODevice.ResourceImporter resourceImporter;

        public CompensatedAnalogueAudioIOBuilder(PRIRORA.TempestDante.IODevice.ResourceImporter resourceImporter)
        {
            this.resourceImporter = resourceImporter;
        }

        /// <summary>
        /// Delegates to the info type's static EditFunctionAndDisconnectNetwork with the importer,
        /// the slot and the base's InputCount, and returns that method's sequence unchanged without
        /// enumerating it here.
        /// </summary>
        protected override System.Collections.Generic.IEnumerable<DockingPaneSetConditionInfo> BuildInputChannels(PRIRORA.SolraLor.Domains.Slot slot) =>
            DockingPaneSetConditionInfo.EditFunctionAndDisconnectNetwork(resourceImporter, slot, InputCount);
        /// <summary>
        /// Same delegation for outputs, sized by the base's OutputCount instead of InputCount.
        /// </summary>
        protected override System.Collections.Generic.IEnumerable<LineCollectionConditionInfo> BuildOutputChannels(PRIRORA.SolraLor.Domains.Slot slot) =>
            LineCollectionConditionInfo.EditFunctionAndDisconnectNetwork(resourceImporter, slot, OutputCount);

        /// <summary>
        /// Clears the importer only on an explicit dispose (disposing is true). base.Dispose sits
        /// in finally, so the base's cleanup runs even if the try block throws. After this, a Build
        /// call would hand a null importer to EditFunctionAndDisconnectNetwork.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    resourceImporter = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }

    /// <summary>
    /// Exported and shared like the other lookups; unlike the input and output lookups, this class
    /// is not sealed.
    /// </summary>
    [System.ComponentModel.Composition.Export(typeof(PRIRORA.IODevice.Control.ParameterFactoryLookup))]
    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    internal class CompensatedDeviceParameterFactoryLookup : PRIRORA.IODevice.Control.ParameterFactoryLookup<PRIRORA.SB_32_24.CompensatedDeviceParameterId>
    {
        /// <summary>
        /// Device-level parameters for the compensated variant. Compared with
        /// DeviceParameterFactoryLookup, it has no ConfigurationStatus, UpdateStatus,
        /// ownership-action or SafeMode entries. ConnectionFault and Fault both map to
        /// LogicalOrParameterFactory.
        /// </summary>
        static readonly System.Collections.Generic.Dictionary<PRIRORA.SB_32_24.CompensatedDeviceParameterId, System.Type> parameterFactories =
            new System.Collections.Generic.Dictionary<PRIRORA.SB_32_24.CompensatedDeviceParameterId, System.Type>
            {
                { PRIRORA.SB_32_24.CompensatedDeviceParameterId.SampleRate, typeof(PRIRORA.TempestDante.IODevice.Construction.IntParameterFactory) },
                { PRIRORA.SB_32_24.CompensatedDeviceParameterId.ConnectionFault, typeof(PRIRORA.TempestDante.IODevice.Construction.LogicalOrParameterFactory) },
                { PRIRORA.SB_32_24.CompensatedDeviceParameterId.Fault, typeof(PRIRORA.TempestDante.IODevice.Construction.LogicalOrParameterFactory) },
                { PRIRORA.SB_32_24.CompensatedDeviceParameterId.DeviceOwner, typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.OwnerNameDeviceParameter.Factory) },
                { PRIRORA.SB_32_24.CompensatedDeviceParameterId.StateOwnership, typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.LocalOwnershipStateDeviceParameter.Factory) },
                { PRIRORA.SB_32_24.CompensatedDeviceParameterId.Discovered, typeof(PRIRORA.TempestDante.IODevice.Construction.SwitchParameterFactory) }
            };

        protected override System.Collections.Generic.Dictionary<PRIRORA.SB_32_24.CompensatedDeviceParameterId, System.Type> ParameterFactories => parameterFactories;
    }

    /// <summary>
    /// Lookup for the Dante module's parameter IDs, registered with the container in the same way
    /// as the others.
    /// </summary>
    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    [System.ComponentModel.Composition.Export(typeof(PRIRORA.IODevice.Control.ParameterFactoryLookup))]
    internal class DanteModuleParameterFactoryLookup : PRIRORA.IODevice.Control.ParameterFactoryLookup<PRIRORA.SB_32_24.DanteModuleParameterId>
    {
        /// <summary>
        /// Holds a single entry, Enable, built by SwitchParameterFactory; any other
        /// DanteModuleParameterId has no factory here.
        /// </summary>
        static readonly System.Collections.Generic.Dictionary<PRIRORA.SB_32_24.DanteModuleParameterId, System.Type> parameterFactories =
            new System.Collections.Generic.Dictionary<PRIRORA.SB_32_24.DanteModuleParameterId, System.Type>
            {
                { PRIRORA.SB_32_24.DanteModuleParameterId.Enable, typeof(PRIRORA.TempestDante.IODevice.Construction.SwitchParameterFactory) }
            };

        protected override System.Collections.Generic.Dictionary<PRIRORA.SB_32_24.DanteModuleParameterId, System.Type> ParameterFactories => parameterFactories;
    }

    /// <summary>
    /// Same structure as CompensatedAnalogueAudioIOBuilder except that inputs are
    /// SolutionSettingsConditionInfo; outputs are again LineCollectionConditionInfo.
    /// </summary>
    internal sealed class AnalogueAudioIOBuilder : PRIRORA.TempestDante.IODevice.Construction.AudioDeviceIOBuilder<SolutionSettingsConditionInfo, LineCollectionConditionInfo>
    {
        private PRIRORA.TempestDante.IODevice.ResourceImporter resourceImporter;

        public AnalogueAudioIOBuilder(PRIRORA.TempestDante.IODevice.ResourceImporter resourceImporter)
        {
            this.resourceImporter = resourceImporter;
        }

        /// <summary>
        /// Input list built from the importer, the slot and the base's InputCount through the info
        /// type's static method.
        /// </summary>
        protected override System.Collections.Generic.IEnumerable<SolutionSettingsConditionInfo> BuildInputChannels(PRIRORA.SolraLor.Domains.Slot slot) =>
            SolutionSettingsConditionInfo.EditFunctionAndDisconnectNetwork(resourceImporter, slot, InputCount);
        /// <summary>
        /// Output list built the same way from OutputCount.
        /// </summary>
        protected override System.Collections.Generic.IEnumerable<LineCollectionConditionInfo> BuildOutputChannels(PRIRORA.SolraLor.Domains.Slot slot) =>
            LineCollectionConditionInfo.EditFunctionAndDisconnectNetwork(resourceImporter, slot, OutputCount);

        /// <summary>
        /// Same disposal pattern as the compensated builder: the reference is dropped on an
        /// explicit dispose, and base.Dispose always runs in finally.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    resourceImporter = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }

    /// <summary>
    /// Produces ChannelSwitchInput sources; the base class decides how many to build and which
    /// numbers to pass to BuildOne.
    /// </summary>
    internal sealed class ChannelSwitchInputBuilder : PRIRORA.TempestDante.IODevice.Construction.SourceDeviceIOBuilder<PRIRORA.SB_32_24.Driver.ChannelSwitchInput>
    {
        public ChannelSwitchInputBuilder() { }

        /// <summary>
        /// Each call creates a new object for the given slot and number and shares
        /// Resources.ParameterRangeBuilder. Unlike the audio builders, it needs no importer and
        /// holds no state, so there is nothing to dispose.
        /// </summary>
        protected override PRIRORA.SB_32_24.Driver.ChannelSwitchInput BuildOne(PRIRORA.SolraLor.Domains.Slot slot, int number)
        {
            return new PRIRORA.SB_32_24.Driver.ChannelSwitchInput(slot, number, Resources.ParameterRangeBuilder);
        }
    }

    /// <summary>
    /// Produces DanteModule sources in the same way ChannelSwitchInputBuilder produces channel
    /// switch inputs.
    /// </summary>
    internal sealed class DanteModuleBuilder : PRIRORA.TempestDante.IODevice.Construction.SourceDeviceIOBuilder<PRIRORA.SB_32_24.Driver.DanteModule>
    {
        public DanteModuleBuilder() { }

        /// <summary>
        /// One new DanteModule per slot and number, built with the shared
        /// Resources.ParameterRangeBuilder.
        /// </summary>
        protected override PRIRORA.SB_32_24.Driver.DanteModule BuildOne(PRIRORA.SolraLor.Domains.Slot slot, int number)
        {
            return new PRIRORA.SB_32_24.Driver.DanteModule(slot, number, Resources.ParameterRangeBuilder);
        }
    }

    /// <summary>
    /// Builds the digital channel lists, with TeltanexSetConditionInfo inputs and
    /// DirectoryDictionaryConditionInfo outputs.
    /// </summary>
    internal sealed class DigitalAudioIOBuilder : PRIRORA.TempestDante.IODevice.Construction.AudioDeviceIOBuilder<TeltanexSetConditionInfo, DirectoryDictionaryConditionInfo>
    {
        /// <summary>
        /// Same role as in the analogue builders: set once in the constructor and cleared in
        /// Dispose(true).
        /// </summary>
        private PRIRORA.TempestDante.IODevice.ResourceImporter resourceImporter;

        public DigitalAudioIOBuilder(PRIRORA.TempestDante.IODevice.ResourceImporter resourceImporter)
        {
            this.resourceImporter = resourceImporter;
        }

        /// <summary>
        /// Passes the importer, the slot and InputCount to TeltanexSetConditionInfo's static
        /// builder and returns its sequence as is.
        /// </summary>
        protected override System.Collections.Generic.IEnumerable<TeltanexSetConditionInfo> BuildInputChannels(PRIRORA.SolraLor.Domains.Slot slot) =>
            TeltanexSetConditionInfo.EditFunctionAndDisconnectNetwork(resourceImporter, slot, InputCount);
        /// <summary>
        /// Output side, using DirectoryDictionaryConditionInfo and OutputCount.
        /// </summary>
        protected override System.Collections.Generic.IEnumerable<DirectoryDictionaryConditionInfo> BuildOutputChannels(PRIRORA.SolraLor.Domains.Slot slot) =>
            DirectoryDictionaryConditionInfo.EditFunctionAndDisconnectNetwork(resourceImporter, slot, OutputCount);

        /// <summary>
        /// Drops the importer on an explicit dispose and always finishes with base.Dispose,
        /// matching the other audio builders.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    resourceImporter = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }

    /// <summary>
    /// Main device-level lookup, exported and shared like the others and left unsealed.
    /// </summary>
    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    [System.ComponentModel.Composition.Export(typeof(PRIRORA.IODevice.Control.ParameterFactoryLookup))]
    internal class DeviceParameterFactoryLookup : PRIRORA.IODevice.Control.ParameterFactoryLookup<PRIRORA.SB_32_24.DeviceParameterId>
    {
        /// <summary>
        /// Besides the fault and status entries, this table wires three ownership actions:
        /// GetOwnership to OwnAllUnownedDomains, RequestOwnership to OwnOrTakeAllDomains and
        /// ReleaseOwnership to ReleaseAllOwnedDomains. ConfigurationStatus and UpdateStatus share
        /// MultiSwitchStateParameterFactory, and SafeMode uses ComparisonParameterFactory.
        /// </summary>
        static readonly System.Collections.Generic.Dictionary<PRIRORA.SB_32_24.DeviceParameterId, System.Type> parameterFactories =
            new System.Collections.Generic.Dictionary<PRIRORA.SB_32_24.DeviceParameterId, System.Type>
            {
                { PRIRORA.SB_32_24.DeviceParameterId.SampleRate, typeof(PRIRORA.TempestDante.IODevice.Construction.IntParameterFactory) },
                { PRIRORA.SB_32_24.DeviceParameterId.ConnectionFault, typeof(PRIRORA.TempestDante.IODevice.Construction.LogicalOrParameterFactory) },
                { PRIRORA.SB_32_24.DeviceParameterId.ConfigurationStatus, typeof(PRIRORA.TempestDante.IODevice.Construction.MultiSwitchStateParameterFactory) },
                { PRIRORA.SB_32_24.DeviceParameterId.Fault, typeof(PRIRORA.TempestDante.IODevice.Construction.LogicalOrParameterFactory) },
                { PRIRORA.SB_32_24.DeviceParameterId.UpdateStatus, typeof(PRIRORA.TempestDante.IODevice.Construction.MultiSwitchStateParameterFactory) },
                { PRIRORA.SB_32_24.DeviceParameterId.DeviceOwner, typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.OwnerNameDeviceParameter.Factory) },
                { PRIRORA.SB_32_24.DeviceParameterId.StateOwnership, typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.LocalOwnershipStateDeviceParameter.Factory) },
                { PRIRORA.SB_32_24.DeviceParameterId.GetOwnership, typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.OwnAllUnownedDomainsDeviceParameter.Factory) },
                { PRIRORA.SB_32_24.DeviceParameterId.RequestOwnership, typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.OwnOrTakeAllDomainsDeviceParameter.Factory) },
                { PRIRORA.SB_32_24.DeviceParameterId.ReleaseOwnership, typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.ReleaseAllOwnedDomainsDeviceParameter.Factory) },
                { PRIRORA.SB_32_24.DeviceParameterId.SafeMode, typeof(PRIRORA.TempestDante.IODevice.Construction.ComparisonParameterFactory) },
                { PRIRORA.SB_32_24.DeviceParameterId.Discovered, typeof(PRIRORA.TempestDante.IODevice.Construction.SwitchParameterFactory) }
            };

        /// <summary>
        /// Block-bodied getter with the same result as the expression-bodied ones: it returns the
        /// shared static table itself.
        /// </summary>
        protected override System.Collections.Generic.Dictionary<PRIRORA.SB_32_24.DeviceParameterId, System.Type> ParameterFactories
        {
            get { return parameterFactories; }
        }
    }

    /// <summary>
    /// Lookup for the digital input channel parameters, exported as a shared part.
    /// </summary>
    [System.ComponentModel.Composition.Export(typeof(PRIRORA.IODevice.Control.ParameterFactoryLookup))]
    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    internal sealed class DigitalInputParameterFactoryLookup : PRIRORA.IODevice.Control.ParameterFactoryLookup<PRIRORA.SB_32_24.DigitalInputParameterId>
    {
        /// <summary>
        /// Digital inputs have RemoteLabel alongside Label, both built as string parameters. They
        /// also carry the Owner and StateOwnership entries that the digital output table lacks.
        /// </summary>
        static readonly System.Collections.Generic.Dictionary<PRIRORA.SB_32_24.DigitalInputParameterId, System.Type> parameterFactories =
            new System.Collections.Generic.Dictionary<PRIRORA.SB_32_24.DigitalInputParameterId, System.Type>
            {
                { PRIRORA.SB_32_24.DigitalInputParameterId.RemoteLabel, typeof(PRIRORA.TempestDante.IODevice.Construction.StringParameterFactory) },
                { PRIRORA.SB_32_24.DigitalInputParameterId.Label, typeof(PRIRORA.TempestDante.IODevice.Construction.StringParameterFactory) },
                { PRIRORA.SB_32_24.DigitalInputParameterId.MeterSlot, typeof(PRIRORA.TempestDante.IODevice.Construction.MeterSlotParameterFactory) },
                { PRIRORA.SB_32_24.DigitalInputParameterId.SignalOverload, typeof(PRIRORA.TempestDante.IODevice.Construction.SignalOverloadFlagParameterFactory) },
                { PRIRORA.SB_32_24.DigitalInputParameterId.Enable, typeof(PRIRORA.TempestDante.IODevice.Construction.SwitchParameterFactory) },
                { PRIRORA.SB_32_24.DigitalInputParameterId.Owner, typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.OwnerNameDeviceParameter.Factory) },
                { PRIRORA.SB_32_24.DigitalInputParameterId.StateOwnership, typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.LocalOwnershipStateDeviceParameter.Factory) }
            };

        /// <summary>
        /// Hands back the static table directly, as the other lookups do.
        /// </summary>
        protected override System.Collections.Generic.Dictionary<PRIRORA.SB_32_24.DigitalInputParameterId, System.Type> ParameterFactories => parameterFactories;
    }

    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    [System.ComponentModel.Composition.Export(typeof(PRIRORA.IODevice.Control.ParameterFactoryLookup))]
    internal sealed class DigitalOutputParameterFactoryLookup : PRIRORA.IODevice.Control.ParameterFactoryLookup<PRIRORA.SB_32_24.DigitalOutputParameterId>
    {
        /// <summary>
        /// Five entries: the digital input set without the two ownership entries.
        /// </summary>
        static readonly System.Collections.Generic.Dictionary<PRIRORA.SB_32_24.DigitalOutputParameterId, System.Type> parameterFactories =
            new System.Collections.Generic.Dictionary<PRIRORA.SB_32_24.DigitalOutputParameterId, System.Type>
            {
                { PRIRORA.SB_32_24.DigitalOutputParameterId.RemoteLabel, typeof(PRIRORA.TempestDante.IODevice.Construction.StringParameterFactory) },
                { PRIRORA.SB_32_24.DigitalOutputParameterId.Label, typeof(PRIRORA.TempestDante.IODevice.Construction.StringParameterFactory) },
                { PRIRORA.SB_32_24.DigitalOutputParameterId.MeterSlot, typeof(PRIRORA.TempestDante.IODevice.Construction.MeterSlotParameterFactory) },
                { PRIRORA.SB_32_24.DigitalOutputParameterId.SignalOverload, typeof(PRIRORA.TempestDante.IODevice.Construction.SignalOverloadFlagParameterFactory) },
                { PRIRORA.SB_32_24.DigitalOutputParameterId.Enable, typeof(PRIRORA.TempestDante.IODevice.Construction.SwitchParameterFactory) }
            };

        /// <summary>
        /// Returns the shared static table, not a copy.
        /// </summary>
        protected override System.Collections.Generic.Dictionary<PRIRORA.SB_32_24.DigitalOutputParameterId, System.Type> ParameterFactories => parameterFactories;
    }

    /// <summary>
    /// Base for driver factories: the type argument fixes DeviceType and the constructor argument
    /// fixes DeviceClassification, so each subclass supplies both exactly once.
    /// </summary>
    internal abstract class DeviceDriverFactoryBase<TDevice> : PRIRORA.TempestDante.IODevice.Construction.DeviceDriverFactory
    {
        /// <summary>
        /// Assigned only in the constructor and readonly afterwards, so a factory's classification
        /// never changes.
        /// </summary>
        readonly PRIRORA.TempestDante.IODevice.DanteDeviceClassification deviceClassification;

        /// <summary>
        /// MEF fills this field after the object is constructed, so it still holds its default
        /// value inside this constructor and subclass constructors. Read it only once composition
        /// has run.
        /// </summary>
        [System.ComponentModel.Composition.Import]
        protected PRIRORA.TempestDante.IODevice.ResourceImporter resourceImporter;

        protected DeviceDriverFactoryBase(PRIRORA.TempestDante.IODevice.DanteDeviceClassification deviceClassification)
        {
            this.deviceClassification = deviceClassification;
        }

        /// <summary>
        /// Returns the value captured at construction.
        /// </summary>
        public override PRIRORA.TempestDante.IODevice.DanteDeviceClassification DeviceClassification => deviceClassification;

        /// <summary>
        /// Evaluated from the closed generic type, so each subclass reports its own TDevice without
        /// storing it.
        /// </summary>
        public override System.Type DeviceType => typeof(TDevice);
    }
}

/*
 * Maps each parameter id of the device's inputs, outputs, Dante modules, device and diagnostic
 * events to the Type of the factory that builds it, and defines the builders that create a slot's
 * channel and IO objects. Each lookup keeps one static table and hands it to
 * ParameterFactoryLookup through its ParameterFactories override. Many ids share one factory type,
 * so the key, not the type, tells which parameter is made. The audio builders pair an input
 * channel type with an output channel type and take their counts from InputCount and OutputCount.
 * The source builders make one object per number, and the events builder makes one per event id.
 */
using System;
using System.Collections.Generic;

using PRIRORA.WelveZo;
using PRIRORA.SolraLor;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Construction;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.Utils;
using PRIRORA.UtilsLib;
using PRIRORA.SB_16_12;
using PRIRORA.SB_16_12.Driver.Construction;

namespace PRIRORA.SB_16_12.Driver
{
	/// <summary>
	/// Provides a means to build each analogue input parameters to the correct types.
	/// </summary>
	internal sealed class AnalogueInputParameterFactoryLookup : ParameterFactoryLookup<AnalogueInputParameterId>
	{
        #region instance fields

        /// <summary>
        /// Static and readonly, so every instance shares one table, built once when the type is
        /// initialised. The collection initializer calls Add, so a duplicate key throws during type
        /// initialisation rather than overwriting an entry. An id with no entry gets no factory
        /// from this table. Trim and Gain share one factory type, as do Link, Phase, Pad and
        /// PhantomPower. Each analogue gain entry is mirrored by a digital one that reuses the same
        /// compensated, compensating-trim or reset factory.
        /// </summary>
        private static readonly Dictionary<AnalogueInputParameterId, Type> factories = new Dictionary<AnalogueInputParameterId, Type>
			{
				{ AnalogueInputParameterId.Name,                       typeof(StringParameterFactory) },
				{ AnalogueInputParameterId.Label,                      typeof(StringParameterFactory) },
				{ AnalogueInputParameterId.ResetLabel,                 typeof(ResetLabelMacroDeviceParameter.Factory) },
				{ AnalogueInputParameterId.Meter,                      typeof(MeterSlotParameterFactory) },
				{ AnalogueInputParameterId.Overload,                   typeof(SignalOverloadFlagParameterFactory) },
                { AnalogueInputParameterId.Link,                       typeof(SwitchParameterFactory) },
                { AnalogueInputParameterId.UnbalancedMode,             typeof(AnalogueInputModeDeviceParameter.ParameterFactory) },
                { AnalogueInputParameterId.Trim,                       typeof(GainParameterFactory) },
				{ AnalogueInputParameterId.Gain,                       typeof(GainParameterFactory) },
				{ AnalogueInputParameterId.Phase,                      typeof(SwitchParameterFactory) },
				{ AnalogueInputParameterId.Pad,                        typeof(SwitchParameterFactory) },
                { AnalogueInputParameterId.Attenuation,                typeof(IntParameterFactory) },
                { AnalogueInputParameterId.PhantomPower,               typeof(SwitchParameterFactory) },
                { AnalogueInputParameterId.OwnerName,                  typeof(OwnerNameDeviceParameter.Factory) },
				{ AnalogueInputParameterId.LocalOwnershipState,        typeof(LocalOwnershipStateDeviceParameter.Factory) },
				{ AnalogueInputParameterId.CompensatedGain,            typeof(CompensatedGainParameterFactory) },
                { AnalogueInputParameterId.CompensatingTrimGain,       typeof(CompensatingTrimGainParameterFactory) },
                { AnalogueInputParameterId.ResetGainCompensation,      typeof(ResetGainCompensationDeviceParameterFactory) },
				{ AnalogueInputParameterId.CompensatedDigitalGain,     typeof(CompensatedGainParameterFactory) },
                { AnalogueInputParameterId.CompensatingDigitalTrimGain,typeof(CompensatingTrimGainParameterFactory) },
                { AnalogueInputParameterId.ResetDigitalGainCompensation, typeof(ResetGainCompensationDeviceParameterFactory) },
                { AnalogueInputParameterId.UnbalancedFlag,             typeof(LatchingFlagDeviceParameter.Factory) },
                { AnalogueInputParameterId.NotMutedFlag,               typeof(LatchingFlagDeviceParameter.Factory) }
			};

		/// <summary>
		/// Returns the shared dictionary itself, not a copy, so anything that adds or removes
		/// entries through it changes the table for every instance of this lookup.
		/// </summary>
		protected override Dictionary<AnalogueInputParameterId, Type> ParameterFactories { get { return factories; } }

		#endregion
	}

    /// <summary>
    /// Provides a means to build each analogue output parameters to the correct types.
    /// </summary>
	internal sealed class AnalogueOutputParameterFactoryLookup : ParameterFactoryLookup<AnalogueOutputParameterId>
	{
        #region instance fields

		/// <summary>
		/// Outputs have only these six entries: compared with the input table they add a Mute
		/// switch and have no gain, trim, phantom power or ownership parameters.
		/// </summary>
		private static readonly Dictionary<AnalogueOutputParameterId, Type> factories = new Dictionary<AnalogueOutputParameterId, Type>
			{
				{ AnalogueOutputParameterId.Name,             typeof(StringParameterFactory) },
				{ AnalogueOutputParameterId.Label,            typeof(StringParameterFactory) },
				{ AnalogueOutputParameterId.ResetLabel,       typeof(ResetLabelMacroDeviceParameter.Factory) },
				{ AnalogueOutputParameterId.Meter,            typeof(MeterSlotParameterFactory) },
				{ AnalogueOutputParameterId.Overload,         typeof(SignalOverloadFlagParameterFactory) },
				{ AnalogueOutputParameterId.Mute,             typeof(SwitchParameterFactory) }
			};

		protected override Dictionary<AnalogueOutputParameterId, Type> ParameterFactories { get { return factories; } }

		#endregion
	}

    /// <summary>
    /// Provides a means to build each channel switch input parameters to the correct types.
    /// </summary>
	internal sealed class ChannelSwitchInputParameterFactoryLookup : ParameterFactoryLookup<ChannelSwitchInputParameterId>
	{
        #region instance fields

		/// <summary>
		/// A single entry, so Value, built as a switch, is the only id this lookup can build.
		/// </summary>
		private static readonly Dictionary<ChannelSwitchInputParameterId, Type> factories = new Dictionary<ChannelSwitchInputParameterId, Type>
			{
				{ ChannelSwitchInputParameterId.Value, typeof(SwitchParameterFactory) }
			};

		protected override Dictionary<ChannelSwitchInputParameterId, Type> ParameterFactories { get { return factories; } }

		#endregion
	}

    /// <summary>
    /// Provides a means to build each compensated analogue input parameter to the correct types.
    /// </summary>
    internal sealed class CompensatedAnalogueInputParameterFactoryLookup : ParameterFactoryLookup<CompensatedAnalogueInputParameterId>
    {
        #region instance fields
        /// <summary>
        /// Differs from the analogue input table: there are no Attenuation, ResetGainCompensation,
        /// ResetDigitalGainCompensation or NotMutedFlag entries, and both compensating trim gains
        /// use GainParameterFactory rather than CompensatingTrimGainParameterFactory. Editing one
        /// table does not carry over to the other. Entry order carries no meaning, since lookup is
        /// by key.
        /// </summary>
        private static readonly Dictionary<CompensatedAnalogueInputParameterId, Type> factories = new Dictionary<CompensatedAnalogueInputParameterId, Type>
            {
                { CompensatedAnalogueInputParameterId.Name,                          typeof(StringParameterFactory) },
                { CompensatedAnalogueInputParameterId.Label,                         typeof(StringParameterFactory) },
                { CompensatedAnalogueInputParameterId.ResetLabel,                    typeof(ResetLabelMacroDeviceParameter.Factory) },
                { CompensatedAnalogueInputParameterId.Meter,                         typeof(MeterSlotParameterFactory) },
                { CompensatedAnalogueInputParameterId.Overload,                      typeof(SignalOverloadFlagParameterFactory) },
                { CompensatedAnalogueInputParameterId.Link,                          typeof(SwitchParameterFactory) },
                { CompensatedAnalogueInputParameterId.UnbalancedMode,                typeof(AnalogueInputModeDeviceParameter.ParameterFactory) },
                { CompensatedAnalogueInputParameterId.Trim,                          typeof(GainParameterFactory) },
                { CompensatedAnalogueInputParameterId.Gain,                          typeof(GainParameterFactory) },
                { CompensatedAnalogueInputParameterId.Phase,                         typeof(SwitchParameterFactory) },
                { CompensatedAnalogueInputParameterId.Pad,                           typeof(SwitchParameterFactory) },
                { CompensatedAnalogueInputParameterId.PhantomPower,                  typeof(SwitchParameterFactory) },
                { CompensatedAnalogueInputParameterId.OwnerName,                     typeof(OwnerNameDeviceParameter.Factory) },
                { CompensatedAnalogueInputParameterId.LocalOwnershipState,           typeof(LocalOwnershipStateDeviceParameter.Factory) },
                { CompensatedAnalogueInputParameterId.CompensatedGain,               typeof(CompensatedGainParameterFactory) },
                { CompensatedAnalogueInputParameterId.CompensatedDigitalGain,        typeof(CompensatedGainParameterFactory) },
                { CompensatedAnalogueInputParameterId.CompensatingDigitalTrimGain,   typeof(GainParameterFactory) },
                { CompensatedAnalogueInputParameterId.CompensatingTrimGain,          typeof(GainParameterFactory) },
                { CompensatedAnalogueInputParameterId.UnbalancedFlag,                typeof(LatchingFlagDeviceParameter.Factory) },
            };

        /// <summary>
        /// Like the other lookups, this hands back the shared static table, so changes made through
        /// it reach every instance.
        /// </summary>
        protected override Dictionary<CompensatedAnalogueInputParameterId, Type> ParameterFactories { get { return factories; } }

        #endregion
    }

    /// <summary>
    /// Provides the means to build the compensated analogue audio channels
    /// </summary>
	internal sealed class CompensatedAnalogueChannelsBuilder : AudioDeviceIOBuilder<ActivityOptionsConditionSet, TextFileSerializerConditionSet>
	{
		/// <summary>
		/// Input channels come from ActivityOptionsConditionSet. The InputCount inherited from
		/// AudioDeviceIOBuilder fixes how many the static RebuildDeviceAndPublishAssistant call
		/// produces for the slot.
		/// </summary>
		protected override IEnumerable<ActivityOptionsConditionSet> BuildInputChannels(Domains.Slot slot)
		{
            return ActivityOptionsConditionSet.RebuildDeviceAndPublishAssistant(slot, InputCount);
		}

		/// <summary>
		/// Output channels use TextFileSerializerConditionSet, the same type
		/// AnalogueChannelsBuilder uses, so the two builders differ only in their input channel
		/// type.
		/// </summary>
		protected override IEnumerable<TextFileSerializerConditionSet> BuildOutputChannels(Domains.Slot slot)
		{
            return TextFileSerializerConditionSet.RebuildDeviceAndPublishAssistant(slot, OutputCount);
		}
	}

    /// <summary>
    /// Provides a means to build each device parameter to the correct types.
    /// </summary>
	internal class CompensatedDeviceParameterFactoryLookup : ParameterFactoryLookup<CompensatedDeviceParameterId>
	{
        #region instance fields

		/// <summary>
		/// Reset is built as an int, while DeviceNumberOffset and ResetGain use
		/// LogicalOrParameterFactory. The factory type, not the id's name, decides how a value is
		/// built. Enable is the only switch in this table.
		/// </summary>
		private static readonly Dictionary<CompensatedDeviceParameterId, Type> factories = new Dictionary<CompensatedDeviceParameterId, Type>
			{
				{ CompensatedDeviceParameterId.Reset,             typeof(IntParameterFactory) },
                { CompensatedDeviceParameterId.DeviceNumberOffset,typeof(LogicalOrParameterFactory) },
                { CompensatedDeviceParameterId.ResetGain,         typeof(LogicalOrParameterFactory) },
                { CompensatedDeviceParameterId.OwnerName,         typeof(OwnerNameDeviceParameter.Factory) },
                { CompensatedDeviceParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
                { CompensatedDeviceParameterId.Enable,           typeof(SwitchParameterFactory) }
            };

        protected override Dictionary<CompensatedDeviceParameterId, Type> ParameterFactories { get { return factories; } }

        #endregion
	}

    /// <summary>
    /// Provides a means to build each input channel module parameter to the correct types.
    /// </summary>
	internal class DanteModuleParameterFactoryLookup : ParameterFactoryLookup<DanteModuleParameterId>
	{
        #region instance fields

		/// <summary>
		/// One entry, so Mute is the only id this lookup can build.
		/// </summary>
		private static readonly Dictionary<DanteModuleParameterId, Type> factories = new Dictionary<DanteModuleParameterId, Type>
			{
				{ DanteModuleParameterId.Mute, typeof(SwitchParameterFactory) },
			};

		protected override Dictionary<DanteModuleParameterId, Type> ParameterFactories { get { return factories; } }

        #endregion
	}

    /// <summary>
    /// Provides a means to build each output channel module parameter to the correct types. 
    /// </summary>
	internal class DanteModuleWithSrcParameterFactoryLookup : ParameterFactoryLookup<DanteModuleWithSrcParameterId>
	{
        #region instance fields

		/// <summary>
		/// Holds the same Mute entry as the module table plus a Delete id, and both are built as
		/// switches.
		/// </summary>
		private static readonly Dictionary<DanteModuleWithSrcParameterId, Type> factories = new Dictionary<DanteModuleWithSrcParameterId, Type>
			{
				{ DanteModuleWithSrcParameterId.Mute,  typeof(SwitchParameterFactory) },
                { DanteModuleWithSrcParameterId.Delete, typeof(SwitchParameterFactory) }
            };

		protected override Dictionary<DanteModuleWithSrcParameterId, Type> ParameterFactories { get { return factories; } }
        #endregion
	}

    /// <summary>
    /// Provides a means to build each audio channel structure
    /// </summary>
	internal sealed class AnalogueChannelsBuilder : AudioDeviceIOBuilder<PartitionFactoryConditionSet, TextFileSerializerConditionSet>
	{
		/// <summary>
		/// Same shape as CompensatedAnalogueChannelsBuilder, but inputs come from
		/// PartitionFactoryConditionSet; the output side is identical.
		/// </summary>
		protected override IEnumerable<PartitionFactoryConditionSet> BuildInputChannels(Domains.Slot slot)
		{
            return PartitionFactoryConditionSet.RebuildDeviceAndPublishAssistant(slot, InputCount);
		}

		protected override IEnumerable<TextFileSerializerConditionSet> BuildOutputChannels(Domains.Slot slot)
		{
            return TextFileSerializerConditionSet.RebuildDeviceAndPublishAssistant(slot, OutputCount);
		}
	}

    /// <summary>
    /// Builds a slot structure of ChannelSwitchInput objects.
    /// </summary>
	internal sealed class ChannelSwitchInputBuilder : SourceDeviceIOBuilder<ChannelSwitchInput>
	{
		/// <summary>
		/// Called by the SourceDeviceIOBuilder base for each number. The slot and number pass
		/// straight through to the constructor with no check on either.
		/// </summary>
		protected override ChannelSwitchInput BuildOne(Domains.Slot slot, int number)
		{
			return new ChannelSwitchInput(slot, number);
		}
	}

    /// <summary>
    /// Builds en slot structure of DanteModule and DanteModuleWithSrc objects.
    /// </summary>
    internal sealed class DanteModuleBuilder : SourceDeviceIOBuilder<DanteDeviceIO>
    {
        /// <summary>
        /// Chooses the module type from the number alone.
        /// </summary>
        protected override DanteDeviceIO BuildOne(Domains.Slot slot, int number)
        {
            // Only number 2 gets DanteModuleWithSrc; every other number, including any above 2,
            // gets a plain DanteModule. With numbers 1 to 3, only 2 gets the Src variant. If the
            // numbers handed out never reach 2, no DanteModuleWithSrc is built.
            if (number == 2)
            {
                return new DanteModuleWithSrc(slot, number);
            }
            return new DanteModule(slot, number);
        }
    }

    /// <summary>
    /// Provides the means to build the RENSAVIA audio channels
    /// </summary>
	internal sealed class RensaviaChannelsBuilder : AudioDeviceIOBuilder<ServerTableConditionSet, PathFactoryConditionSet>
	{
		/// <summary>
		/// RENSAVIA inputs come from ServerTableConditionSet and outputs from
		/// PathFactoryConditionSet, counted by InputCount and OutputCount. GenericDanteDriver
		/// returns this builder from GetRensaviaChannelsBuilder.
		/// </summary>
		protected override IEnumerable<ServerTableConditionSet> BuildInputChannels(Domains.Slot slot)
		{
            return ServerTableConditionSet.RebuildDeviceAndPublishAssistant(slot, InputCount);
		}

		protected override IEnumerable<PathFactoryConditionSet> BuildOutputChannels(Domains.Slot slot)
		{
            return PathFactoryConditionSet.RebuildDeviceAndPublishAssistant(slot, OutputCount);
		}
	}

	/// <summary>
	/// Provides the means to build each parameter to the correct type.
	/// </summary>
	internal class DeviceParameterFactoryLookup : ParameterFactoryLookup<DeviceParameterId>
	{
        #region instance fields

		/// <summary>
		/// Alert and ClockOk use a multi-state switch factory, and SaveBits and ClockReset use the
		/// logical-OR factory. The ownership and factory-reset macros each use their own nested
		/// Factory type.
		/// </summary>
		private static readonly Dictionary<DeviceParameterId, Type> factories = new Dictionary<DeviceParameterId, Type>
			{
                { DeviceParameterId.UnitVariousBits,      typeof(IntParameterFactory) },
				{ DeviceParameterId.SaveBits,             typeof(LogicalOrParameterFactory) },
				{ DeviceParameterId.Alert,                typeof(MultiSwitchStateParameterFactory) },
				{ DeviceParameterId.ClockReset,           typeof(LogicalOrParameterFactory) },
				{ DeviceParameterId.ClockOk,              typeof(MultiSwitchStateParameterFactory) },
				{ DeviceParameterId.OwnerName,            typeof(OwnerNameDeviceParameter.Factory) },
				{ DeviceParameterId.LocalOwnershipState,  typeof(LocalOwnershipStateDeviceParameter.Factory) },
				{ DeviceParameterId.OwnAllUnownedDomains, typeof(OwnAllUnownedDomainsDeviceParameter.Factory) },
				{ DeviceParameterId.OwnOrTakeAllDomains,  typeof(OwnOrTakeAllDomainsDeviceParameter.Factory) },
				{ DeviceParameterId.ReleaseAllOwnedDomains, typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory) },
				{ DeviceParameterId.End,                  typeof(SwitchParameterFactory) },
				{ DeviceParameterId.RestoreFactorySettingsMacro, typeof(ResetDeviceMacroDeviceParameter.Factory) }
			};

		protected override Dictionary<DeviceParameterId, Type> ParameterFactories { get { return factories; } }

		// In particular there are device related parameters for setting
		// device ownership and reseting to factory defaults.

		#endregion
	}

    /// <summary>
    /// Provides the means to build each parameter to the correct type.
    /// </summary>
	internal sealed class DiagnosticEventParameterFactoryLookup : ParameterFactoryLookup<DiagnosticEventParameterId>
	{
        #region instance fields

		/// <summary>
		/// EventCount is the only id, so a diagnostic event parameter lookup can build nothing but
		/// its event count.
		/// </summary>
		private static readonly Dictionary<DiagnosticEventParameterId, Type> factories = new Dictionary<DiagnosticEventParameterId, Type>
			{
				{ DiagnosticEventParameterId.EventCount, typeof(EventCountDeviceParameter.Factory) }
			};

		protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories { get { return factories; } }

		#endregion
	}

    /// <summary>
    /// Provides a means to build each diagnostic event to the correct type
    /// </summary>
	internal sealed class DeviceDiagnosticEventsBuilder : DiagnosticEventsBuilder<DiagnosticEvent>
	{
		/// <summary>
		/// Called for each event id of a slot. Each event is built from just those two values, with
		/// no filtering.
		/// </summary>
		protected override DiagnosticEvent BuildOne(EventId eventId, Domains.Slot slot)
		{
			return new DiagnosticEvent(eventId, slot);
		}
	}
}

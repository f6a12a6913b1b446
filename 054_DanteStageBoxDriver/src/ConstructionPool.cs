/*
 * Supplies the driver's construction pieces: MEF-exported lookups that map each parameter id of a
 * channel or device kind to the factory type that builds it, and builders that turn an
 * IoFamilyProfile into a slot's DeviceIO objects. The builders switch on the profile's IoStyle. Rx
 * and Tx produce channel arrays, None throws ArgumentException and any other value throws
 * ArgumentOutOfRangeException. Each builder keeps a ResourceImporter until Dispose clears it, so
 * building has to happen before disposal. Many ids share one factory type, so an id's behaviour
 * comes from the factory it maps to.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.DanteStageBox.Driver
{
	/// <summary>
	/// Shared creation policy means MEF hands the same instance to every importer of
	/// ParameterFactoryLookup. The map holds one entry, so only EventCount has a factory here.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(ParameterFactoryLookup))]
	internal sealed class AspectDesigner : ParameterFactoryLookup<DiagnosticEventParameterId>
	{
		/// <summary>
		/// This static dictionary is returned directly by ParameterFactories, not copied, so all
		/// instances see the same map.
		/// </summary>
		private static readonly Dictionary<DiagnosticEventParameterId, Type> factories = new Dictionary<DiagnosticEventParameterId, Type>
		{
			{
				DiagnosticEventParameterId.EventCount,
				typeof(EventCountDeviceParameter.Factory)
			}
		};

		protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories => factories;
	}

	internal sealed class ServerScope : DiagnosticEventsBuilder<DiagnosticEvent>
	{
		public ServerScope(ResourceImporter resourceImporter)
			: base(resourceImporter)
		{
		}

		/// <summary>
		/// Each event gets its id and slot plus the parameter range builder from the base class's
		/// Resources, which the DiagnosticEvent uses for its parameters.
		/// </summary>
		protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot)
		{
			return new DiagnosticEvent(eventId, slot, base.Resources.ParameterRangeBuilder);
		}
	}

	internal sealed class DomainSettings : AudioDeviceIOBuilder
	{
		/// <summary>
		/// Not readonly because Dispose sets it to null.
		/// </summary>
		private ResourceImporter resourceImporter;

		private readonly DanteChannelRanges channelRanges;

		public DomainSettings(ResourceImporter resourceImporter, DanteChannelRanges channelRanges)
		{
			this.resourceImporter = resourceImporter;
			this.channelRanges = channelRanges;
		}

		/// <summary>
		/// Only receive channels are built. Transmit returns an empty array rather than null, so
		/// callers can enumerate the result without a check.
		/// </summary>
		public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
		{
			Slot slot = ioFamilyProfile.Slot;
			switch (ioFamilyProfile.IoStyle)
			{
			case RoutingAssignerArgs.IoStyle.None:
				throw new ArgumentException();
			case RoutingAssignerArgs.IoStyle.Rx:
				// The count comes from the base class's InputCount, and channelRanges is passed
				// through unchanged. With an InputCount of 0 the result depends on
				// UpdateNodeAndClonePane.
				return PackageEditor.UpdateNodeAndClonePane(resourceImporter, slot, base.InputCount, channelRanges).ToArray<DeviceIO>();
			case RoutingAssignerArgs.IoStyle.Tx:
				return new DeviceIO[0];
			default:
				throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// The try/finally makes base.Dispose run even if releasing the importer throws. The field
		/// is cleared only when managed resources may be released.
		/// </summary>
		protected override void Dispose(bool canDisposeManagedResources)
		{
			try
			{
				if (canDisposeManagedResources)
				{
					resourceImporter = null;
				}
			}
			finally
			{
				base.Dispose(canDisposeManagedResources);
			}
		}
	}

	/// <summary>
	/// Several ids share one factory type: Gain, Trim and both Set*Compensation ids use
	/// GainParameterFactory, while the two *WithCompensation readings use
	/// CompensatedGainParameterFactory.
	/// </summary>
	[Export(typeof(ParameterFactoryLookup))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class ComponentOptions : ParameterFactoryLookup<CompensatedAudioInputChannelParameterId>
	{
		private static readonly Dictionary<CompensatedAudioInputChannelParameterId, Type> factories = new Dictionary<CompensatedAudioInputChannelParameterId, Type>
		{
			{
				CompensatedAudioInputChannelParameterId.ChannelName,
				typeof(StringParameterFactory)
			},
			{
				CompensatedAudioInputChannelParameterId.InputMeterSlot,
				typeof(MeterSlotParameterFactory)
			},
			{
				CompensatedAudioInputChannelParameterId.InputOverloadFlag,
				typeof(SignalOverloadFlagParameterFactory)
			},
			{
				CompensatedAudioInputChannelParameterId.PhantomPower,
				typeof(SwitchParameterFactory)
			},
			{
				CompensatedAudioInputChannelParameterId.AnalogueInputMode,
				typeof(AnalogueInputModeDeviceParameter.ParameterFactory)
			},
			{
				CompensatedAudioInputChannelParameterId.Gain,
				typeof(GainParameterFactory)
			},
			{
				CompensatedAudioInputChannelParameterId.Trim,
				typeof(GainParameterFactory)
			},
			{
				CompensatedAudioInputChannelParameterId.PhantomPowerEnable,
				typeof(SwitchParameterFactory)
			},
			{
				CompensatedAudioInputChannelParameterId.PhaseNormal,
				typeof(SwitchParameterFactory)
			},
			{
				CompensatedAudioInputChannelParameterId.LineMic,
				typeof(SwitchParameterFactory)
			},
			{
				CompensatedAudioInputChannelParameterId.AESEBU75Termination,
				typeof(SwitchParameterFactory)
			},
			{
				CompensatedAudioInputChannelParameterId.ADCClockPrefer,
				typeof(SwitchParameterFactory)
			},
			{
				CompensatedAudioInputChannelParameterId.AESEBUSampleRateConvert,
				typeof(SwitchParameterFactory)
			},
			{
				CompensatedAudioInputChannelParameterId.OwnerName,
				typeof(OwnerNameDeviceParameter.Factory)
			},
			{
				CompensatedAudioInputChannelParameterId.OwnershipState,
				typeof(LocalOwnershipStateDeviceParameter.Factory)
			},
			{
				CompensatedAudioInputChannelParameterId.GainWithCompensation,
				typeof(CompensatedGainParameterFactory)
			},
			{
				CompensatedAudioInputChannelParameterId.SetGainCompensation,
				typeof(GainParameterFactory)
			},
			{
				CompensatedAudioInputChannelParameterId.TrimWithCompensation,
				typeof(CompensatedGainParameterFactory)
			},
			{
				CompensatedAudioInputChannelParameterId.SetTrimCompensation,
				typeof(GainParameterFactory)
			},
			{
				CompensatedAudioInputChannelParameterId.GainCompensationOverload,
				typeof(LatchingFlagDeviceParameter.Factory)
			}
		};

		protected override Dictionary<CompensatedAudioInputChannelParameterId, Type> ParameterFactories => factories;
	}

	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(ParameterFactoryLookup))]
	internal class Toolbar : ParameterFactoryLookup<CompensatedDeviceParameterId>
	{
		/// <summary>
		/// DeviceHasFault and PanelTriggerFlag are built by LogicalOrParameterFactory. Ownership
		/// ids reuse the same owner-name and ownership-state factories as the channel lookups.
		/// </summary>
		private static readonly Dictionary<CompensatedDeviceParameterId, Type> factories = new Dictionary<CompensatedDeviceParameterId, Type>
		{
			{
				CompensatedDeviceParameterId.SampleRate,
				typeof(IntParameterFactory)
			},
			{
				CompensatedDeviceParameterId.DeviceLock,
				typeof(SwitchParameterFactory)
			},
			{
				CompensatedDeviceParameterId.DeviceHasFault,
				typeof(LogicalOrParameterFactory)
			},
			{
				CompensatedDeviceParameterId.PanelTriggerFlag,
				typeof(LogicalOrParameterFactory)
			},
			{
				CompensatedDeviceParameterId.OwnerName,
				typeof(OwnerNameDeviceParameter.Factory)
			},
			{
				CompensatedDeviceParameterId.OwnershipState,
				typeof(LocalOwnershipStateDeviceParameter.Factory)
			},
			{
				CompensatedDeviceParameterId.CompensatingTrimRelativeMode,
				typeof(SwitchParameterFactory)
			}
		};

		protected override Dictionary<CompensatedDeviceParameterId, Type> ParameterFactories => factories;
	}

	/// <summary>
	/// The generic base takes separate input and output channel types, so inputs become NodeStack
	/// objects and outputs become ViewInfo objects, sized by the base class's InputCount and
	/// OutputCount.
	/// </summary>
	internal sealed class PageResolver : AudioDeviceIOBuilder<NodeStack, ViewInfo>
	{
		private ResourceImporter resourceImporter;

		public PageResolver(ResourceImporter resourceImporter)
		{
			this.resourceImporter = resourceImporter;
		}

		/// <summary>
		/// Returns a lazy-or-eager sequence from NodeStack.UpdateNodeAndClonePane as is. The base
		/// class decides when to enumerate it, and the importer must still be set at that point.
		/// </summary>
		protected override IEnumerable<NodeStack> BuildInputChannels(Slot slot)
		{
			return NodeStack.UpdateNodeAndClonePane(resourceImporter, slot, base.InputCount);
		}

		protected override IEnumerable<ViewInfo> BuildOutputChannels(Slot slot)
		{
			return ViewInfo.UpdateNodeAndClonePane(resourceImporter, slot, base.OutputCount);
		}

		protected override void Dispose(bool canDisposeManagedResources)
		{
			try
			{
				if (canDisposeManagedResources)
				{
					resourceImporter = null;
				}
			}
			finally
			{
				base.Dispose(canDisposeManagedResources);
			}
		}
	}

	/// <summary>
	/// This lookup differs from the compensated input map in several ids. MicLineSelect uses an int
	/// factory, not a switch. MutePhantomPowerEnable uses a switch with a momentary action. The
	/// Set*Compensation ids use CompensatingTrimGainParameterFactory, and each compensation has a
	/// Reset id.
	/// </summary>
	[Export(typeof(ParameterFactoryLookup))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class VectorManager : ParameterFactoryLookup<AnalogueInputParameterId>
	{
		private static readonly Dictionary<AnalogueInputParameterId, Type> factories = new Dictionary<AnalogueInputParameterId, Type>
		{
			{
				AnalogueInputParameterId.ChannelName,
				typeof(StringParameterFactory)
			},
			{
				AnalogueInputParameterId.SubstituteBoardName,
				typeof(StringParameterFactory)
			},
			{
				AnalogueInputParameterId.InputMeterSlot,
				typeof(MeterSlotParameterFactory)
			},
			{
				AnalogueInputParameterId.InputOverloadFlag,
				typeof(SignalOverloadFlagParameterFactory)
			},
			{
				AnalogueInputParameterId.PhantomPower,
				typeof(SwitchParameterFactory)
			},
			{
				AnalogueInputParameterId.AnalogueInputMode,
				typeof(AnalogueInputModeDeviceParameter.ParameterFactory)
			},
			{
				AnalogueInputParameterId.Gain,
				typeof(GainParameterFactory)
			},
			{
				AnalogueInputParameterId.Trim,
				typeof(GainParameterFactory)
			},
			{
				AnalogueInputParameterId.EnablePhantomPower,
				typeof(SwitchParameterFactory)
			},
			{
				AnalogueInputParameterId.FlipPhase,
				typeof(SwitchParameterFactory)
			},
			{
				AnalogueInputParameterId.MicLineSelect,
				typeof(IntParameterFactory)
			},
			{
				AnalogueInputParameterId.Terminate75RTA,
				typeof(SwitchParameterFactory)
			},
			{
				AnalogueInputParameterId.ADCClockPreference,
				typeof(SwitchParameterFactory)
			},
			{
				AnalogueInputParameterId.EnableRensaviaEbuSampleRateConvert,
				typeof(SwitchParameterFactory)
			},
			{
				AnalogueInputParameterId.EnableMuting,
				typeof(SwitchParameterFactory)
			},
			{
				AnalogueInputParameterId.MutePhantomPowerEnable,
				typeof(SwitchWithMomentaryParameterFactory)
			},
			{
				AnalogueInputParameterId.OwnerName,
				typeof(OwnerNameDeviceParameter.Factory)
			},
			{
				AnalogueInputParameterId.OwnershipState,
				typeof(LocalOwnershipStateDeviceParameter.Factory)
			},
			{
				AnalogueInputParameterId.GainWithCompensation,
				typeof(CompensatedGainParameterFactory)
			},
			{
				AnalogueInputParameterId.SetGainCompensation,
				typeof(CompensatingTrimGainParameterFactory)
			},
			{
				AnalogueInputParameterId.ResetGainCompensation,
				typeof(ResetGainCompensationDeviceParameterFactory)
			},
			{
				AnalogueInputParameterId.TrimWithCompensation,
				typeof(CompensatedGainParameterFactory)
			},
			{
				AnalogueInputParameterId.SetTrimCompensation,
				typeof(CompensatingTrimGainParameterFactory)
			},
			{
				AnalogueInputParameterId.ResetTrimCompensation,
				typeof(ResetGainCompensationDeviceParameterFactory)
			},
			{
				AnalogueInputParameterId.GainCompensationOverload,
				typeof(LatchingFlagDeviceParameter.Factory)
			},
			{
				AnalogueInputParameterId.TrimCompensationOverload,
				typeof(LatchingFlagDeviceParameter.Factory)
			}
		};

		protected override Dictionary<AnalogueInputParameterId, Type> ParameterFactories => factories;
	}

	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(ParameterFactoryLookup))]
	internal sealed class GroupSettings : ParameterFactoryLookup<AnalogueOutputParameterId>
	{
		/// <summary>
		/// Output channels get only names, metering, overload and two filter switches. No gain or
		/// ownership ids are mapped.
		/// </summary>
		private static readonly Dictionary<AnalogueOutputParameterId, Type> factories = new Dictionary<AnalogueOutputParameterId, Type>
		{
			{
				AnalogueOutputParameterId.ChannelName,
				typeof(StringParameterFactory)
			},
			{
				AnalogueOutputParameterId.SubstituteBoardName,
				typeof(StringParameterFactory)
			},
			{
				AnalogueOutputParameterId.OutputMeterSlot,
				typeof(MeterSlotParameterFactory)
			},
			{
				AnalogueOutputParameterId.OutputOverloadFlag,
				typeof(SignalOverloadFlagParameterFactory)
			},
			{
				AnalogueOutputParameterId.LowCutFilter,
				typeof(SwitchParameterFactory)
			},
			{
				AnalogueOutputParameterId.AntiProximityEffect,
				typeof(SwitchParameterFactory)
			}
		};

		protected override Dictionary<AnalogueOutputParameterId, Type> ParameterFactories => factories;
	}

	/// <summary>
	/// Unlike the other builders, this one keeps its own channel counts. Both start at 0, so
	/// BuildDeviceIO returns empty arrays until the counts are set.
	/// </summary>
	internal sealed class TemplateFactory : DeviceIOBuilder
	{
		private ResourceImporter resourceImporter;

		/// <summary>
		/// ushort caps the count at 65535, so Enumerable.Range(1, count) can never exceed int
		/// range.
		/// </summary>
		private ushort inputCount;

		private ushort outputCount;

		public TemplateFactory(ResourceImporter resourceImporter)
		{
			this.resourceImporter = resourceImporter;
		}

		public ushort InputCount
		{
			get
			{
				return inputCount;
			}
			set
			{
				inputCount = value;
			}
		}

		public ushort OutputCount
		{
			get
			{
				return outputCount;
			}
			set
			{
				outputCount = value;
			}
		}

		/// <summary>
		/// Channels are numbered from 1. For example, InputCount 4 on an Rx profile yields
		/// DriveSettings for channels 1, 2, 3 and 4, all on the profile's slot.
		/// </summary>
		public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
		{
			switch (ioFamilyProfile.IoStyle)
			{
			case RoutingAssignerArgs.IoStyle.None:
				throw new ArgumentException();
			case RoutingAssignerArgs.IoStyle.Rx:
				// Each channel reads resourceImporter.ParameterRangeBuilder when the array is
				// built. ToArray forces this immediately, so the importer is not needed after the
				// call returns.
				return (from ch in Enumerable.Range(1, InputCount)
						select new DriveSettings(ioFamilyProfile.Slot, ch, resourceImporter.ParameterRangeBuilder)).ToArray<DeviceIO>();
			case RoutingAssignerArgs.IoStyle.Tx:
				// Tx builds ActivatorSite objects for channels 1 to OutputCount. An OutputCount of
				// 0 gives an empty array.
				return (from ch in Enumerable.Range(1, OutputCount)
						select new ActivatorSite(ioFamilyProfile.Slot, ch, resourceImporter.ParameterRangeBuilder)).ToArray<DeviceIO>();
			default:
				throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Follows the same pattern as the other builders. The importer is dropped only on managed
		/// disposal, and base.Dispose always runs.
		/// </summary>
		protected override void Dispose(bool canDisposeManagedResources)
		{
			try
			{
				if (canDisposeManagedResources)
				{
					resourceImporter = null;
				}
			}
			finally
			{
				base.Dispose(canDisposeManagedResources);
			}
		}
	}
}

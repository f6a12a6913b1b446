/*
 * Supplies the construction pieces for a Dante device driver: builders that create module, audio
 * channel and diagnostic event objects for a slot, and lookup tables that map each parameter id to
 * the factory type used to create it. The module builder chooses the concrete module class from
 * the module number. Each lookup class keeps one static dictionary and hands it to its base class
 * through the ParameterFactories override. DriverFactory<T> fixes a device classification when it
 * is constructed and reports T as the device type. OwnershipHelpers gathers, once per process, the
 * device parameter ids whose enum entries carry a channel ownership macro attribute.
 */
using PRIRORA.WelveZo;
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SB_16_12;
using PRIRORA.SB_16_12.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SB_16_12.Driver
{
    /// <summary>
    /// Creates one module per slot and number, choosing the concrete class from the number alone.
    /// </summary>
    internal sealed class DanteDeviceIOBuilder : SourceDeviceIOBuilder<DanteDeviceIO>
    {
        protected override DanteDeviceIO BuildOne(Slot slot, int number)
        {
            // Only number 2 gets the variant with a sample rate converter; every other value, such
            // as 1 or 3, falls through to a plain DanteModule.
            if (number == 2)
                return new DanteModuleWithSrc(slot, number);
            return new DanteModule(slot, number);
        }
    }
    /// <summary>
    /// Input channels are AudioChannel objects and output channels are AudioMeterChannel objects,
    /// with counts taken from the base class's InputCount and OutputCount.
    /// </summary>
    internal sealed class AudioIOBuilder : AudioDeviceIOBuilder<AudioChannel, AudioMeterChannel>
    {
        protected override IEnumerable<AudioChannel> BuildInputChannels(Slot slot)
            => AudioChannel.SaveEmulatorAndReplaceBuilder(slot, InputCount);
        protected override IEnumerable<AudioMeterChannel> BuildOutputChannels(Slot slot)
            => AudioMeterChannel.SaveEmulatorAndReplaceBuilder(slot, OutputCount);
    }
    /// <summary>
    /// Mute and Solo both use the logical OR factory, while MomentaryMute and PhaseReverse share
    /// the multi switch state factory, so changing one factory changes both parameters in each
    /// pair.
    /// </summary>
    internal class DeviceParameterFactories : ParameterFactoryLookup<DeviceParameterId>
    {
        /// <summary>
        /// The collection initializer calls Add for each entry, so a duplicated id throws while the
        /// static field is initialised, and the class becomes unusable.
        /// </summary>
        private static readonly Dictionary<DeviceParameterId, Type> factories = new Dictionary<DeviceParameterId, Type> {
                { DeviceParameterId.Mixer_GainDb_Items,               typeof(IntParameterFactory)                            },
                { DeviceParameterId.Mixer_Mute_Items,                 typeof(LogicalOrParameterFactory)                      },
                { DeviceParameterId.Mixer_MomentaryMute_And_Items,    typeof(MultiSwitchStateParameterFactory)       },
                { DeviceParameterId.Mixer_Solo_Items,                 typeof(LogicalOrParameterFactory)                      },
                { DeviceParameterId.Mixer_PhaseReverse_Items,         typeof(MultiSwitchStateParameterFactory)      },
                { DeviceParameterId.Device_OwnerName,                 typeof(OwnerNameDeviceParameter.Factory)               },
                { DeviceParameterId.Device_LocalOwnershipState,       typeof(LocalOwnershipStateDeviceParameter.Factory)     },
                { DeviceParameterId.Device_OwnAllUnownedDomains,      typeof(OwnAllUnownedDomainsDeviceParameter.Factory)    },
                { DeviceParameterId.Device_OwnOrTakeAllDomains,       typeof(OwnOrTakeAllDomainsDeviceParameter.Factory)     },
                { DeviceParameterId.Device_ReleaseAllOwnedDomains,    typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory)  },
                { DeviceParameterId.Mixer_Invert_Items,               typeof(SwitchParameterFactory)                     },
                { DeviceParameterId.Device_ResetDeviceMacro,          typeof(ResetDeviceMacroDeviceParameter.Factory)        },
            };

        /// <summary>
        /// Returns the same static dictionary on every call, so all instances share one table.
        /// </summary>
        protected override Dictionary<DeviceParameterId, Type> ParameterFactories => factories;
    }
    /// <summary>
    /// Only the event count parameter has a factory here.
    /// </summary>
    internal sealed class DiagnosticEventParameterFactories : ParameterFactoryLookup<DiagnosticEventParameterId>
    {
        private static readonly Dictionary<DiagnosticEventParameterId, Type> factories = new Dictionary<DiagnosticEventParameterId, Type> {
                { DiagnosticEventParameterId.EventCount, typeof(EventCountDeviceParameter.Factory) }, };

        protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories => factories;
    }
    internal sealed class DiagnosticEventBuilder : DiagnosticEventsBuilder<DiagnosticEvent>
    {
        /// <summary>
        /// Builds one diagnostic event for each event id and slot pair passed in by the base
        /// builder.
        /// </summary>
        protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot) => new DiagnosticEvent(eventId, slot);
    }
    /// <summary>
    /// Holds the same six entries as the output table plus the two channel ownership entries, which
    /// only inputs have.
    /// </summary>
    internal sealed class DigitalInputParameterFactories : ParameterFactoryLookup<DigitalInputParameterId>
    {
        private static readonly Dictionary<DigitalInputParameterId, Type> factories = new Dictionary<DigitalInputParameterId, Type> {
                { DigitalInputParameterId.UserLabel,            typeof(StringParameterFactory)                  },
                { DigitalInputParameterId.SystemLabel,  typeof(StringParameterFactory)            },
                { DigitalInputParameterId.ResetLabelMacro,      typeof(ResetLabelMacroDeviceParameter.Factory)  },
                { DigitalInputParameterId.SlotMeter,            typeof(MeterSlotParameterFactory)               },
                { DigitalInputParameterId.SignalOverload,       typeof(SignalOverloadFlagParameterFactory)      },
                { DigitalInputParameterId.Switch,               typeof(SwitchParameterFactory)                  },
                { DigitalInputParameterId.Channel_Ownership_OwnerName, typeof(OwnerNameDeviceParameter.Factory) },
                { DigitalInputParameterId.Channel_Ownership_LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
            };

        protected override Dictionary<DigitalInputParameterId, Type> ParameterFactories => factories;
    }
    /// <summary>
    /// Has no ownership entries, unlike the input table.
    /// </summary>
    internal sealed class DigitalOutputParameterFactories : ParameterFactoryLookup<DigitalOutputParameterId>
    {
        private static readonly Dictionary<DigitalOutputParameterId, Type> factories = new Dictionary<DigitalOutputParameterId, Type> {
                { DigitalOutputParameterId.UserLabel,            typeof(StringParameterFactory)                  },
                { DigitalOutputParameterId.SystemLabel,   typeof(StringParameterFactory)            },
                { DigitalOutputParameterId.ResetLabelMacro,      typeof(ResetLabelMacroDeviceParameter.Factory)  },
                { DigitalOutputParameterId.SlotMeter,            typeof(MeterSlotParameterFactory)               },
                { DigitalOutputParameterId.SignalOverload,       typeof(SignalOverloadFlagParameterFactory)      },
                { DigitalOutputParameterId.Switch,               typeof(SwitchParameterFactory)                  },
            };

        protected override Dictionary<DigitalOutputParameterId, Type> ParameterFactories => factories;
    }
    /// <summary>
    /// T is used only for the reported device type; the classification is fixed once, when the
    /// object is constructed.
    /// </summary>
    internal abstract class DriverFactory<T> : DeviceDriverFactory
    {
        private readonly DanteDeviceClassification classification;

        protected DriverFactory(DanteDeviceClassification classification)
            => this.classification = classification;

        public override DanteDeviceClassification DeviceClassification => classification;
        /// <summary>
        /// Reports the generic argument itself, so each subclass reports whatever type it was
        /// declared with.
        /// </summary>
        public override Type DeviceType => typeof(T);
    }
    internal static class OwnershipHelpers
    {
        /// <summary>
        /// Computed once when the class is initialised: it keeps each enum entry whose attribute
        /// lookup returned a non-null value, in the order the helper yields them.
        /// </summary>
        private static readonly DeviceParameterId[] channelOwnershipMacroIds
            = AttributeHelpers.GetFromEnumEntries<DeviceParameterId, ChannelOwnershipMacroAttribute>()
                .Where(p => p.Value != null)
                .Select(p => p.Key)
                .ToArray();
    }
}

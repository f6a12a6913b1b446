/*
 * Builds and describes the analogue, digital, digital-pair and GPIO channels of a stage box slot.
 * The builders take a ResourceImporter and produce each slot's input and output channel objects
 * through static EditToolboxAndJoinDirectory calls. The analogue input builder picks one of three
 * channel kinds for each channel from InputsWithMic and LineOnlyInputsHaveGain, so both must be
 * set before inputs are built. The two GPIO drivers wrap a GpiChannelDomainsBuilder, and only the
 * output one takes part in ownership. MEF-exported lookups map every parameter id to the factory
 * type that creates it, and a snapshottable-types provider lists the same ten id enums.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    /// <summary>
    /// Builds the analogue channels of one slot. Outputs are created in a single bulk call, while
    /// inputs are created one channel at a time so each channel can be a mic, line-gain or plain
    /// input. BuildInputChannels reads both configuration properties while it runs, so they must
    /// hold their final values before the base builder asks for inputs.
    /// </summary>
    internal sealed class AnalogueIOBuilder : AudioDeviceIOBuilder<DanteDeviceIO, ProjectTypeMemoryResolver>
    {
        /// <summary>
        /// Passed to every static channel factory this builder calls. It is cleared on managed
        /// disposal and never disposed here, so whoever supplied it still owns it.
        /// </summary>
        private ResourceImporter resourceImporter;

        /// <summary>
        /// Consulted only for channels that are not listed in InputsWithMic, because a mic listing
        /// takes priority. When true, every remaining input becomes a line-gain input; when false,
        /// they become plain inputs.
        /// </summary>
        private bool lineOnlyInputsHaveGain;

        /// <summary>
        /// Holds 1-based channel numbers that get mic inputs. Null means no channel has a mic. Only
        /// membership is tested, so duplicates change nothing, and numbers above InputCount or
        /// equal to zero never match a channel.
        /// </summary>
        private ushort[] inputsWithMic;

        /// <summary>
        /// Stores the importer without checking it, so a null importer is only passed on to the
        /// channel factories when channels are built.
        /// </summary>
        public AnalogueIOBuilder(PRIRORA.TempestDante.IODevice.ResourceImporter importer)
        {
            resourceImporter = importer;
        }

        /// <summary>
        /// Read once per channel during BuildInputChannels. Changing it after channels have been
        /// built does not alter channels that already exist.
        /// </summary>
        public bool LineOnlyInputsHaveGain
        {
            get
            {
                return lineOnlyInputsHaveGain;
            }

            set
            {
                lineOnlyInputsHaveGain = value;
            }
        }

        /// <summary>
        /// The setter keeps the caller's array reference rather than a copy. Writing to its
        /// elements before a build therefore changes which channels get mic inputs.
        /// </summary>
        public ushort[] InputsWithMic
        {
            get
            {
                return inputsWithMic;
            }

            set
            {
                inputsWithMic = value;
            }
        }

        /// <summary>
        /// Worked example: with InputCount 4, InputsWithMic {2, 3} and LineOnlyInputsHaveGain
        /// false, channels 2 and 3 come from TemplateCollectionMemoryResolver and channels 1 and 4
        /// from PluginSiteMemoryResolver. If LineOnlyInputsHaveGain were true, channels 1 and 4
        /// would come from MenuItemConverterMemoryResolver instead.
        /// </summary>
        protected override IEnumerable<DanteDeviceIO> BuildInputChannels(Slot slot)
        {
            // The range starts at 1, so channel numbers run from 1 to InputCount, and an
            // InputCount of 0 yields an empty list. SelectMany flattens the sequence returned for
            // each channel. ToList runs every factory call immediately, using the property values
            // that hold at this moment.
            return Enumerable.Range(1, (int)base.InputCount).SelectMany(BuildInputChannel).ToList();
            // A local function that captures slot from the enclosing method and reads the importer
            // field and the configuration properties each time it is called.
            IEnumerable<DanteDeviceIO> BuildInputChannel(int channel)
            {
                // The null test comes first because Array.Exists throws ArgumentNullException on a
                // null array. A mic listing is checked before the line-gain flag, so it wins when
                // both apply.
                if (InputsWithMic != null && Array.Exists(InputsWithMic, IsChannel))
                {
                    // Mic-capable input. All three branches pass the same constant 1 and narrow
                    // the int channel number to ushort.
                    return TemplateCollectionMemoryResolver.EditToolboxAndJoinDirectory(resourceImporter, slot, 1, (ushort)channel);
                }
                else if (LineOnlyInputsHaveGain)
                {
                    // Line-gain input, used only for channels that are not listed as mic inputs
                    // and only when LineOnlyInputsHaveGain is set.
                    return MenuItemConverterMemoryResolver.EditToolboxAndJoinDirectory(resourceImporter, slot, 1, (ushort)channel);
                }
                else
                {
                    // Fallback plain input, used for every channel that is neither listed as a mic
                    // input nor covered by the line-gain flag.
                    return PluginSiteMemoryResolver.EditToolboxAndJoinDirectory(resourceImporter, slot, 1, (ushort)channel);
                }

                // Predicate for Array.Exists. It closes over the current channel, and the ushort
                // is widened to int for the comparison.
                bool IsChannel(ushort micInput)
                {
                    return micInput == channel;
                }
            }
        }

        /// <summary>
        /// All outputs are created in one call from OutputCount, with no per-channel choice of
        /// kind, unlike the inputs.
        /// </summary>
        protected override IEnumerable<ProjectTypeMemoryResolver> BuildOutputChannels(Slot slot)
        {
            return ProjectTypeMemoryResolver.EditToolboxAndJoinDirectory(resourceImporter, slot, base.OutputCount);
        }

        /// <summary>
        /// Standard dispose pattern: managed references are released only when disposing from code,
        /// never from a finalizer path.
        /// </summary>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    // Only drops the reference. The importer itself is not disposed here.
                    resourceImporter = null;
                }
            }
            finally
            {
                // Placed in finally so the base builder's cleanup runs even if the derived step
                // throws.
                base.Dispose(canDisposeManagedResources);
            }
        }
    }

    /// <summary>
    /// Input-side GPIO channel. The base receives a domains builder marked with the Input style
    /// plus the shared parameter range builder. It implements no ownership, which matches
    /// GpioInputParameterFactories offering only a Value parameter.
    /// </summary>
    internal sealed class GpioInputDriver : DanteDeviceIO<GpioInputParameterId>
    {
        /// <summary>
        /// Static, so every GpioInputDriver instance logs through one trace source named after the
        /// type.
        /// </summary>
        private static readonly PRIRORA.Severity.SeverityTraceSource trace = new PRIRORA.Severity.SeverityTraceSource("MixedFormatStageBox.Driver.GpioInputDriver");

        /// <summary>
        /// Slot and number go only into the domains builder, so they identify the channel's
        /// domains; the driver stores nothing else of its own.
        /// </summary>
        public GpioInputDriver(Slot slot, int number, PRIRORA.IODevice.Control.ParameterRangeBuilder parameterRangeBuilder) : base(
            new GpiChannelDomainsBuilder(slot, number, NetworkTypes.RoutingAssignerArgs.IoStyle.Input),
            parameterRangeBuilder)
        {
        }

        public override PRIRORA.Severity.SeverityTraceSource Trace
        {
            get
            {
                return trace;
            }
        }
    }

    /// <summary>
    /// Output-side GPIO channel. It is built like the input driver but marked with the Output
    /// style, and it also implements IOwnable so its parameters can be owned locally.
    /// </summary>
    internal sealed class GpioOutputDriver : DanteDeviceIO<GpioOutputParameterId>, IOwnable
    {
        /// <summary>
        /// Created in the constructor and disposed together with the driver, so its lifetime
        /// exactly follows this object.
        /// </summary>
        private readonly LocalOwnershipEnforcer<GpioOutputParameterId> ownershipEnforcer;

        private static readonly PRIRORA.Severity.SeverityTraceSource trace = new PRIRORA.Severity.SeverityTraceSource("MixedFormatStageBox.Driver.GpioOutputDriver");

        /// <summary>
        /// Identical to the input driver's construction except for the Output style passed to the
        /// domains builder.
        /// </summary>
        public GpioOutputDriver(Slot slot, int number, PRIRORA.IODevice.Control.ParameterRangeBuilder parameterRangeBuilder) : base(
            new GpiChannelDomainsBuilder(slot, number, NetworkTypes.RoutingAssignerArgs.IoStyle.Output),
            parameterRangeBuilder)
        {
            // Built from this after the base constructor has finished, so any base constructor
            // code still sees the field as null.
            ownershipEnforcer = OwnershipExtensions.BuildLocalOwnershipEnforcer(this);
        }

        public override PRIRORA.Severity.SeverityTraceSource Trace
        {
            get
            {
                return trace;
            }
        }

        /// <summary>
        /// Returns the same domain whatever the slot or number, so every GPIO output reports under
        /// DanteStageConnector.
        /// </summary>
        public override WelveZo.Ownership.DomainId? OwnershipDomainId
        {
            get
            {
                return WelveZo.Ownership.DomainId.DanteStageConnector;
            }
        }

        /// <summary>
        /// An explicit interface implementation, reachable only through an IOwnable reference. It
        /// forwards to the enforcer so ownership state lives in one place.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext
        {
            get
            {
                return ownershipEnforcer.OwnershipContext;
            }
        }

        /// <summary>
        /// The enforcer is released only on a disposing call, and base cleanup follows in finally
        /// either way.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Disposing the enforcer ends this driver's part in local ownership before the
                    // base tears down its parameters.
                    ownershipEnforcer.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }

    /// <summary>
    /// Exported through MEF so the snapshot system learns which parameter id enums can be captured.
    /// The attribute lists ten id types, and each has a matching factory lookup below, so a new id
    /// enum needs an entry in both places.
    /// </summary>
    [System.ComponentModel.Composition.Export(typeof(IODevice.Snapshotting.SnapshottableTypesProvider))]
    [IODevice.Snapshotting.SnapshottableTypes(
        typeof(DeviceParameterId),
        typeof(AnalogueInputParameterId),
        typeof(AnalogueInputWithMicParameterId),
        typeof(AnalogueInputWithLineGainParameterId),
        typeof(AnalogueOutputParameterId),
        typeof(DigitalInputParameterId),
        typeof(DigitalOutputParameterId),
        typeof(DigitalInputPairParameterId),
        typeof(GpioInputParameterId),
        typeof(GpioOutputParameterId))]
    internal sealed class SnapshottableParameterTypes : IODevice.Snapshotting.SnapshottableTypesProvider
    {
    }

    /// <summary>
    /// Shared creation policy gives one instance per MEF container. Exporting under the non-generic
    /// ParameterFactoryLookup lets consumers import every lookup in this namespace as a single
    /// collection. The same pattern repeats for all ten lookups.
    /// </summary>
    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    [System.ComponentModel.Composition.Export(typeof(PRIRORA.IODevice.Control.ParameterFactoryLookup))]
    internal sealed class AnalogueInputParameterFactories : PRIRORA.IODevice.Control.ParameterFactoryLookup<AnalogueInputParameterId>
    {
        /// <summary>
        /// Maps each parameter id to the factory type that creates it. Being static, it is built
        /// once and shared by every instance. A duplicate key in the initializer would throw while
        /// the type initializes, so every key must be unique.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<AnalogueInputParameterId, Type> parameterFactories = new System.Collections.Generic.Dictionary<AnalogueInputParameterId, Type>
            {
                { AnalogueInputParameterId.Label, typeof(TempestDante.IODevice.Construction.StringParameterFactory) },
                { AnalogueInputParameterId.DanteChannelName, typeof(TempestDante.IODevice.Construction.StringParameterFactory) },
                { AnalogueInputParameterId.MeterSlot, typeof(TempestDante.IODevice.Construction.MeterSlotParameterFactory) },
                { AnalogueInputParameterId.SignalOverload, typeof(TempestDante.IODevice.Construction.SignalOverloadFlagParameterFactory) },
                { AnalogueInputParameterId.Fault, typeof(TempestDante.IODevice.Construction.SwitchParameterFactory) },
                { AnalogueInputParameterId.OwnerName, typeof(TempestDante.IODevice.Ownership.Control.OwnerNameDeviceParameter.Factory) },
                { AnalogueInputParameterId.OwnershipState, typeof(TempestDante.IODevice.Ownership.Control.LocalOwnershipStateDeviceParameter.Factory) },
                { AnalogueInputParameterId.Latching, typeof(TempestDante.IODevice.Control.LatchingFlagDeviceParameter.Factory) }
            };

        public AnalogueInputParameterFactories()
        {
        }

        /// <summary>
        /// Returns the same static dictionary on every call, so any change a caller makes to it
        /// would affect every later lookup.
        /// </summary>
        protected override
            Dictionary<AnalogueInputParameterId, Type>
            ParameterFactories
        {
            get
            {
                return parameterFactories;
            }
        }
    }

    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    [System.ComponentModel.Composition.Export(typeof(PRIRORA.IODevice.Control.ParameterFactoryLookup))]
    internal sealed class AnalogueInputWithLineGainParameterFactories : PRIRORA.IODevice.Control.ParameterFactoryLookup<AnalogueInputWithLineGainParameterId>
    {
        /// <summary>
        /// The plain analogue input set with one extra entry, Gain, which serves inputs built when
        /// LineOnlyInputsHaveGain is true.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<AnalogueInputWithLineGainParameterId, Type> parameterFactories = new System.Collections.Generic.Dictionary<AnalogueInputWithLineGainParameterId, Type>
            {
                { AnalogueInputWithLineGainParameterId.Label, typeof(TempestDante.IODevice.Construction.StringParameterFactory) },
                { AnalogueInputWithLineGainParameterId.DanteChannelName, typeof(TempestDante.IODevice.Construction.StringParameterFactory) },
                { AnalogueInputWithLineGainParameterId.MeterSlot, typeof(TempestDante.IODevice.Construction.MeterSlotParameterFactory) },
                { AnalogueInputWithLineGainParameterId.SignalOverload, typeof(TempestDante.IODevice.Construction.SignalOverloadFlagParameterFactory) },
                { AnalogueInputWithLineGainParameterId.Fault, typeof(TempestDante.IODevice.Construction.SwitchParameterFactory) },
                { AnalogueInputWithLineGainParameterId.Gain, typeof(TempestDante.IODevice.Construction.GainParameterFactory) },
                { AnalogueInputWithLineGainParameterId.OwnerName, typeof(TempestDante.IODevice.Ownership.Control.OwnerNameDeviceParameter.Factory) },
                { AnalogueInputWithLineGainParameterId.OwnershipState, typeof(TempestDante.IODevice.Ownership.Control.LocalOwnershipStateDeviceParameter.Factory) },
                { AnalogueInputWithLineGainParameterId.Latching, typeof(TempestDante.IODevice.Control.LatchingFlagDeviceParameter.Factory) },
            };

        public AnalogueInputWithLineGainParameterFactories()
        {
        }

        protected override
            Dictionary<AnalogueInputWithLineGainParameterId, Type>
            ParameterFactories
        {
            get
            {
                return parameterFactories;
            }
        }
    }

    [System.ComponentModel.Composition.Export(typeof(PRIRORA.IODevice.Control.ParameterFactoryLookup))]
    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    internal sealed class AnalogueInputWithMicParameterFactories :
        PRIRORA.IODevice.Control.ParameterFactoryLookup<AnalogueInputWithMicParameterId>
    {
        /// <summary>
        /// The fullest analogue input set. It adds AnalogueMode, Gain, Phantom48, Phase and
        /// HPFrequency to the plain set, and Phantom48 and Phase reuse SwitchParameterFactory as
        /// on/off values.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<AnalogueInputWithMicParameterId, Type> parameterFactories = new System.Collections.Generic.Dictionary<AnalogueInputWithMicParameterId, Type>
            {
                { AnalogueInputWithMicParameterId.Label, typeof(TempestDante.IODevice.Construction.StringParameterFactory) },
                { AnalogueInputWithMicParameterId.DanteChannelName, typeof(TempestDante.IODevice.Construction.StringParameterFactory) },
                { AnalogueInputWithMicParameterId.MeterSlot, typeof(TempestDante.IODevice.Construction.MeterSlotParameterFactory) },
                { AnalogueInputWithMicParameterId.SignalOverload, typeof(TempestDante.IODevice.Construction.SignalOverloadFlagParameterFactory) },
                { AnalogueInputWithMicParameterId.Fault, typeof(TempestDante.IODevice.Construction.SwitchParameterFactory) },
                { AnalogueInputWithMicParameterId.AnalogueMode, typeof(TempestDante.IODevice.Control.AnalogueInputModeDeviceParameter.ParameterFactory) },
                { AnalogueInputWithMicParameterId.Gain, typeof(TempestDante.IODevice.Construction.GainParameterFactory) },
                { AnalogueInputWithMicParameterId.Phantom48, typeof(TempestDante.IODevice.Construction.SwitchParameterFactory) },
                { AnalogueInputWithMicParameterId.Phase, typeof(TempestDante.IODevice.Construction.SwitchParameterFactory) },
                { AnalogueInputWithMicParameterId.HPFrequency, typeof(TempestDante.IODevice.Construction.IntParameterFactory) },
                { AnalogueInputWithMicParameterId.OwnerName, typeof(TempestDante.IODevice.Ownership.Control.OwnerNameDeviceParameter.Factory) },
                { AnalogueInputWithMicParameterId.OwnershipState, typeof(TempestDante.IODevice.Ownership.Control.LocalOwnershipStateDeviceParameter.Factory) },
                { AnalogueInputWithMicParameterId.Latching, typeof(TempestDante.IODevice.Control.LatchingFlagDeviceParameter.Factory) }
            };

        public AnalogueInputWithMicParameterFactories()
        {
        }

        protected override
            Dictionary<AnalogueInputWithMicParameterId, Type>
            ParameterFactories
        {
            get
            {
                return parameterFactories;
            }
        }
    }

    [System.ComponentModel.Composition.Export(typeof(PRIRORA.IODevice.Control.ParameterFactoryLookup))]
    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    internal sealed class AnalogueOutputParameterFactories :
        PRIRORA.IODevice.Control.ParameterFactoryLookup<AnalogueOutputParameterId>
    {
        /// <summary>
        /// Five entries only: unlike the analogue inputs, outputs carry no ownership or latching
        /// parameters.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<AnalogueOutputParameterId, Type> parameterFactories = new System.Collections.Generic.Dictionary<AnalogueOutputParameterId, Type>
            {
                { AnalogueOutputParameterId.Label, typeof(TempestDante.IODevice.Construction.StringParameterFactory) },
                { AnalogueOutputParameterId.DanteChannelName, typeof(TempestDante.IODevice.Construction.StringParameterFactory) },
                { AnalogueOutputParameterId.MeterSlot, typeof(TempestDante.IODevice.Construction.MeterSlotParameterFactory) },
                { AnalogueOutputParameterId.SignalOverload, typeof(TempestDante.IODevice.Construction.SignalOverloadFlagParameterFactory) },
                { AnalogueOutputParameterId.Fault, typeof(TempestDante.IODevice.Construction.SwitchParameterFactory) }
            };

        public AnalogueOutputParameterFactories()
        {
        }

        protected override
            Dictionary<AnalogueOutputParameterId, Type>
            ParameterFactories
        {
            get
            {
                return parameterFactories;
            }
        }
    }

    /// <summary>
    /// This lookup is not sealed, unlike the other nine, but it is exported and shared in the same
    /// way.
    /// </summary>
    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    [System.ComponentModel.Composition.Export(typeof(PRIRORA.IODevice.Control.ParameterFactoryLookup))]
    internal class DeviceParameterFactories :
        PRIRORA.IODevice.Control.ParameterFactoryLookup<DeviceParameterId>
    {
        /// <summary>
        /// Device-level parameters. Besides identity and a combined alarm-or-fault flag, it carries
        /// bulk ownership commands that act on all domains at once and a Locate switch.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<DeviceParameterId, Type> parameterFactories = new System.Collections.Generic.Dictionary<DeviceParameterId, Type>
            {
                { DeviceParameterId.Identifier, typeof(TempestDante.IODevice.Construction.IntParameterFactory) },
                { DeviceParameterId.AlarmActiveOrFault, typeof(TempestDante.IODevice.Construction.LogicalOrParameterFactory) },
                { DeviceParameterId.OwnerName, typeof(TempestDante.IODevice.Ownership.Control.OwnerNameDeviceParameter.Factory) },
                { DeviceParameterId.OwnershipState, typeof(TempestDante.IODevice.Ownership.Control.LocalOwnershipStateDeviceParameter.Factory) },
                { DeviceParameterId.OwnAllUnownedDomains, typeof(TempestDante.IODevice.Ownership.Control.OwnAllUnownedDomainsDeviceParameter.Factory) },
                { DeviceParameterId.OwnOrTakeAllDomains, typeof(TempestDante.IODevice.Ownership.Control.OwnOrTakeAllDomainsDeviceParameter.Factory) },
                { DeviceParameterId.ReleaseAllOwnedDomains, typeof(TempestDante.IODevice.Ownership.Control.ReleaseAllOwnedDomainsDeviceParameter.Factory) },
                { DeviceParameterId.Locate, typeof(TempestDante.IODevice.Construction.SwitchParameterFactory) }
            };

        public DeviceParameterFactories()
        {
        }

        protected override
            Dictionary<DeviceParameterId, Type>
            ParameterFactories
        {
            get
            {
                return parameterFactories;
            }
        }
    }

    [System.ComponentModel.Composition.Export(typeof(PRIRORA.IODevice.Control.ParameterFactoryLookup))]
    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    internal sealed class DigitalInputPairParameterFactories :
        PRIRORA.IODevice.Control.ParameterFactoryLookup<DigitalInputPairParameterId>
    {
        /// <summary>
        /// A single switch-valued Value parameter per input pair.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<DigitalInputPairParameterId, Type> parameterFactories = new System.Collections.Generic.Dictionary<DigitalInputPairParameterId, Type>
            {
                { DigitalInputPairParameterId.Value, typeof(TempestDante.IODevice.Construction.SwitchParameterFactory) }
            };

        public DigitalInputPairParameterFactories()
        {
        }

        protected override
            Dictionary<DigitalInputPairParameterId, Type>
            ParameterFactories
        {
            get
            {
                return parameterFactories;
            }
        }
    }

    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    [System.ComponentModel.Composition.Export(typeof(PRIRORA.IODevice.Control.ParameterFactoryLookup))]
    internal sealed class DigitalInputParameterFactories :
        PRIRORA.IODevice.Control.ParameterFactoryLookup<DigitalInputParameterId>
    {
        /// <summary>
        /// The same entries as the plain analogue input except Latching, giving seven in all.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<DigitalInputParameterId, Type> parameterFactories = new System.Collections.Generic.Dictionary<DigitalInputParameterId, Type>
            {
                { DigitalInputParameterId.Label, typeof(TempestDante.IODevice.Construction.StringParameterFactory) },
                { DigitalInputParameterId.DanteChannelName, typeof(TempestDante.IODevice.Construction.StringParameterFactory) },
                { DigitalInputParameterId.MeterSlot, typeof(TempestDante.IODevice.Construction.MeterSlotParameterFactory) },
                { DigitalInputParameterId.SignalOverload, typeof(TempestDante.IODevice.Construction.SignalOverloadFlagParameterFactory) },
                { DigitalInputParameterId.Fault, typeof(TempestDante.IODevice.Construction.SwitchParameterFactory) },
                { DigitalInputParameterId.OwnerName, typeof(TempestDante.IODevice.Ownership.Control.OwnerNameDeviceParameter.Factory) },
                { DigitalInputParameterId.OwnershipState, typeof(TempestDante.IODevice.Ownership.Control.LocalOwnershipStateDeviceParameter.Factory) }
            };

        public DigitalInputParameterFactories()
        {
        }

        protected override
            Dictionary<DigitalInputParameterId, Type>
            ParameterFactories
        {
            get
            {
                return parameterFactories;
            }
        }
    }

    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    [System.ComponentModel.Composition.Export(typeof(PRIRORA.IODevice.Control.ParameterFactoryLookup))]
    internal sealed class DigitalOutputParameterFactories : PRIRORA.IODevice.Control.ParameterFactoryLookup<DigitalOutputParameterId>
    {
        /// <summary>
        /// The same five entries as the analogue outputs, with no ownership parameters.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<DigitalOutputParameterId, Type> parameterFactories = new System.Collections.Generic.Dictionary<DigitalOutputParameterId, Type>
            {
                { DigitalOutputParameterId.Label, typeof(TempestDante.IODevice.Construction.StringParameterFactory) },
                { DigitalOutputParameterId.DanteChannelName, typeof(TempestDante.IODevice.Construction.StringParameterFactory) },
                { DigitalOutputParameterId.MeterSlot, typeof(TempestDante.IODevice.Construction.MeterSlotParameterFactory) },
                { DigitalOutputParameterId.SignalOverload, typeof(TempestDante.IODevice.Construction.SignalOverloadFlagParameterFactory) },
                { DigitalOutputParameterId.Fault, typeof(TempestDante.IODevice.Construction.SwitchParameterFactory) }
            };

        public DigitalOutputParameterFactories()
        {
        }

        protected override
            Dictionary<DigitalOutputParameterId, Type>
            ParameterFactories
        {
            get
            {
                return parameterFactories;
            }
        }
    }

    [System.ComponentModel.Composition.Export(typeof(PRIRORA.IODevice.Control.ParameterFactoryLookup))]
    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    internal sealed class GpioInputParameterFactories :
        PRIRORA.IODevice.Control.ParameterFactoryLookup<GpioInputParameterId>
    {
        /// <summary>
        /// Only Value, matching GpioInputDriver, which does not implement IOwnable.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<GpioInputParameterId, Type> parameterFactories = new System.Collections.Generic.Dictionary<GpioInputParameterId, Type>
            {
                { GpioInputParameterId.Value, typeof(TempestDante.IODevice.Construction.SwitchParameterFactory) }
            };

        public GpioInputParameterFactories()
        {
        }

        protected override Dictionary<GpioInputParameterId, Type> ParameterFactories
        {
            get
            {
                return parameterFactories;
            }
        }
    }

    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    [System.ComponentModel.Composition.Export(typeof(PRIRORA.IODevice.Control.ParameterFactoryLookup))]
    internal sealed class GpioOutputParameterFactories :
        PRIRORA.IODevice.Control.ParameterFactoryLookup<GpioOutputParameterId>
    {
        /// <summary>
        /// Value plus OwnerName and OwnershipState, matching GpioOutputDriver's IOwnable
        /// implementation and its local ownership enforcer.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<GpioOutputParameterId, Type> parameterFactories = new System.Collections.Generic.Dictionary<GpioOutputParameterId, Type>
            {
                { GpioOutputParameterId.Value, typeof(TempestDante.IODevice.Construction.SwitchParameterFactory) },
                { GpioOutputParameterId.OwnerName, typeof(TempestDante.IODevice.Ownership.Control.OwnerNameDeviceParameter.Factory) },
                { GpioOutputParameterId.OwnershipState, typeof(TempestDante.IODevice.Ownership.Control.LocalOwnershipStateDeviceParameter.Factory) }
            };

        public GpioOutputParameterFactories()
        {
        }

        protected override Dictionary<GpioOutputParameterId, Type> ParameterFactories
        {
            get
            {
                return parameterFactories;
            }
        }
    }

    /// <summary>
    /// Builds the digital channels of one slot. Both directions are created in bulk from the base
    /// counts, with no per-channel choice of kind.
    /// </summary>
    internal sealed class DigitalIOBuilder : AudioDeviceIOBuilder<GroupTokenMemoryResolver,ResourceDictionaryMemoryResolver>
    {
        /// <summary>
        /// Passed to both bulk factories and cleared on managed disposal, exactly as in the
        /// analogue builder.
        /// </summary>
        private ResourceImporter resourceImporter;

        public DigitalIOBuilder(PRIRORA.TempestDante.IODevice.ResourceImporter importer)
        {
            resourceImporter = importer;
        }

        protected override IEnumerable<Driver.GroupTokenMemoryResolver> BuildInputChannels(Slot slot)
        {
            // Input count comes from the base builder, so this method adds nothing but the choice
            // of channel factory.
            return GroupTokenMemoryResolver.EditToolboxAndJoinDirectory(resourceImporter, slot, base.InputCount);
        }

        protected override IEnumerable<Driver.ResourceDictionaryMemoryResolver> BuildOutputChannels(Slot slot)
        {
            // Mirrors the input call, using OutputCount and ResourceDictionaryMemoryResolver.
            return ResourceDictionaryMemoryResolver.EditToolboxAndJoinDirectory(resourceImporter, slot, base.OutputCount);
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    // Only drops the reference; the importer is not disposed here.
                    resourceImporter = null;
                }
            }
            finally
            {
                // Placed in finally so base cleanup runs even if the derived step throws.
                base.Dispose(canDisposeManagedResources);
            }
        }
    }

    /// <summary>
    /// Builds digital input pairs one at a time through BuildOne. The base builder decides how many
    /// to build and which numbers to pass. It needs no importer because each driver is built
    /// directly.
    /// </summary>
    internal sealed class DigitalInputPairIOBuilder :
        PRIRORA.TempestDante.IODevice.Construction.SourceDeviceIOBuilder<DigitalInputPairDriver>
    {
        public DigitalInputPairIOBuilder()
        {
        }

        /// <summary>
        /// Called by the base once per number. The slot and number go straight to the driver.
        /// </summary>
        protected override DigitalInputPairDriver BuildOne(Slot slot, int number)
        {
            // The range builder is read from base Resources at each call, so Resources must
            // already be available whenever the base invokes BuildOne.
            return new DigitalInputPairDriver(slot, number, base.Resources.ParameterRangeBuilder);
        }
    }
}

/*
 * Builds and owns the channel driver objects for one slot of a mixed-format stage box: analogue
 * inputs (plain, with line gain, with mic gain), analogue outputs, digital inputs and outputs, and
 * a GPIO input. Each audio class hides its constructor behind a static Initialize that turns a
 * slot and a channel count into an array of drivers. Every audio input class creates a local
 * ownership enforcer and then calls RefreshName in its constructor, and on Dispose releases what
 * it owns before base.Dispose runs in a finally block. Digital channels are created a pair at a
 * time: one domains provider per segment, and one driver for each number that NumbersInPair
 * yields.
 */
using System;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using DomainId = PRIRORA.WelveZo.Ownership.DomainId;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    // ReSharper disable once UnusedType.Global
    internal sealed class AnalogueInputChannelDriver : AudioInputChannel<AnalogueInputParameterId>, ITransmittedChannel, IOwnable
    {
        /// <summary>
        /// Created in the constructor and disposed only on the disposing path of Dispose;
        /// IOwnable.OwnershipContext is read through it.
        /// </summary>
        private readonly LocalOwnershipEnforcer<AnalogueInputParameterId> ownershipEnforcer;

        /// <summary>
        /// The base class gets a one-channel domain built from the slot and this channel number
        /// with the Dante IO style. The enforcer is built only after the base constructor has
        /// finished, and RefreshName is called after that.
        /// </summary>
        private AnalogueInputChannelDriver(Slot slot, int channel)
            : base(new AudioChannelDomainsBuilder(slot, channel, 1, IoStyle.Dante))
        {
            ownershipEnforcer = BuildLocalOwnershipEnforcer();
            RefreshName();
        }

        /// <summary>
        /// Static, so every channel of this class writes to the same trace source.
        /// </summary>
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("MixedFormatStageBox.Driver.AnalogueInputChannelDriver");

        /// <summary>
        /// Channel numbers run consecutively from firstChannelNumber. For example,
        /// firstChannelNumber 5 and channelCount 3 give drivers for channels 5, 6 and 7, and
        /// channelCount 0 gives an empty array.
        /// </summary>
        public static AnalogueInputChannelDriver[] Initialize(Slot slot, ushort channelCount, ushort firstChannelNumber = 1)
        {
            var buildChannel = new Func<int, AnalogueInputChannelDriver>(channel => new AnalogueInputChannelDriver(slot, channel));
            return Enumerable.Range(firstChannelNumber, channelCount).Select(buildChannel).ToArray();
        }

        /// <summary>
        /// Explicit interface member, so it can only be reached through an IOwnable reference.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer.OwnershipContext;

        public override StringDeviceParameter NameParameter => GetDeviceParameter<StringDeviceParameter>(AnalogueInputParameterId.PortName);
        public override StringDeviceParameter LabelParameter => GetDeviceParameter<StringDeviceParameter>(AnalogueInputParameterId.PortLabel);
        public override SeverityTraceSource Trace => trace;
        /// <summary>
        /// Every instance reports the analogue ownership domain, whatever its channel number.
        /// </summary>
        public override DomainId? OwnershipDomainId => DomainId.Analog;

        /// <summary>
        /// The finally block makes base.Dispose run even if disposing the enforcer throws. When
        /// disposing is false, the enforcer is left alone and only the base class is called.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                    ownershipEnforcer.Dispose();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }

    // ReSharper disable once UnusedType.Global
    internal sealed class AnalogueInputWithLineGainChannelDriver : AudioInputChannel<AnalogueInputWithLineGainParameterId>, ITransmittedChannel, IOwnable
    {
        /// <summary>
        /// Ties the line gain parameter to the range-configuring delegate. ConfigureDeviceGain
        /// later adds device-level modifiers to it.
        /// </summary>
        private readonly GainAdjustmentHandler lineGainAdjustment;
        private readonly LocalOwnershipEnforcer<AnalogueInputWithLineGainParameterId> ownershipEnforcer;

        private AnalogueInputWithLineGainChannelDriver(Slot slot, int channel)
            : base(new AudioChannelDomainsBuilder(slot, channel, 1, IoStyle.Dante))
        {
            // LineGainParameter is looked up through GetDeviceParameter, which the base
            // constructor has already set up by the time this body runs.
            lineGainAdjustment = new GainAdjustmentHandler(LineGainParameter, LineGain.ConfigureLineGainRange);
            ownershipEnforcer = BuildLocalOwnershipEnforcer();
            RefreshName();
        }

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("MixedFormatStageBox.Driver.AnalogueInputWithLineGainChannelDriver");

        public static AnalogueInputWithLineGainChannelDriver[] Initialize(Slot slot, ushort channelCount, ushort firstChannelNumber = 1)
        {
            var buildChannel = new Func<int, AnalogueInputWithLineGainChannelDriver>(channel => new AnalogueInputWithLineGainChannelDriver(slot, channel));
            return Enumerable.Range(firstChannelNumber, channelCount).Select(buildChannel).ToArray();
        }

        /// <summary>
        /// Explicit interface member, reachable only through IOwnable.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer.OwnershipContext;

        public override StringDeviceParameter NameParameter => GetDeviceParameter<StringDeviceParameter>(AnalogueInputWithLineGainParameterId.PortName);
        public override StringDeviceParameter LabelParameter => GetDeviceParameter<StringDeviceParameter>(AnalogueInputWithLineGainParameterId.PortLabel);
        internal GainDeviceParameter LineGainParameter => GetDeviceParameter<GainDeviceParameter>(AnalogueInputWithLineGainParameterId.LineGain);
        /// <summary>
        /// Passes null as the first modifier and the device's offset parameter as the second, so
        /// the channel adds no modifier of its own here.
        /// </summary>
        public void ConfigureDeviceGain(IntDeviceParameter deviceLineGainModeOffset) => lineGainAdjustment.ConfigureDeviceGainRangeModifiers(null, deviceLineGainModeOffset);
        public override SeverityTraceSource Trace => trace;
        /// <summary>
        /// Line-gain inputs also belong to the analogue ownership domain.
        /// </summary>
        public override DomainId? OwnershipDomainId => DomainId.Analog;

        /// <summary>
        /// Same order as the other inputs: dispose the enforcer on the disposing path, then always
        /// call base.Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                    ownershipEnforcer.Dispose();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }

    // ReSharper disable once UnusedType.Global
    internal sealed class AnalogueInputWithMicChannelDriver : AudioInputChannel<AnalogueInputWithMicParameterId>, ITransmittedChannel, IOwnable
    {
        /// <summary>
        /// Wraps the mic gain parameter. The constructor gives it a channel-level modifier from the
        /// mic mode switch, and ConfigureDeviceGain can add a device-level one.
        /// </summary>
        private readonly GainAdjustmentHandler micGainAdjustment;
        /// <summary>
        /// Held only as IDisposable so Dispose can release it.
        /// </summary>
        private readonly IDisposable micModeAutoReadOnlyHandler;
        private readonly LocalOwnershipEnforcer<AnalogueInputWithMicParameterId> ownershipEnforcer;

        private AnalogueInputWithMicChannelDriver(Slot slot, int channel)
            : base(new AudioChannelDomainsBuilder(slot, channel, 1, IoStyle.Dante))
        {
            // The handler must exist before the next line configures its channel modifiers on it.
            micGainAdjustment = new GainAdjustmentHandler(MicGainParameter, MicGain.ConfigureMicGainRange);
            // Registers the mic mode switch with a value of -30 as the channel-level range
            // modifier and passes null for the third argument.
            micGainAdjustment.ConfigureChannelGainRangeModifiers(MicModeParameter, -30f, null);
            // Receives this driver itself, so it is created only once the gain handler is set up.
            micModeAutoReadOnlyHandler = new MicModeAutoReadOnlyHandler<AnalogueInputWithMicParameterId>(this);
            ownershipEnforcer = BuildLocalOwnershipEnforcer();
            RefreshName();
        }

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("MixedFormatStageBox.Driver.AnalogueInputWithMicChannelDriver");

        public static AnalogueInputWithMicChannelDriver[] Initialize(Slot slot, ushort channelCount, ushort firstChannelNumber = 1)
        {
            var buildChannel = new Func<int, AnalogueInputWithMicChannelDriver>(channel => new AnalogueInputWithMicChannelDriver(slot, channel));
            return Enumerable.Range(firstChannelNumber, channelCount).Select(buildChannel).ToArray();
        }

        IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer.OwnershipContext;

        public override StringDeviceParameter NameParameter => GetDeviceParameter<StringDeviceParameter>(AnalogueInputWithMicParameterId.PortName);
        public override StringDeviceParameter LabelParameter => GetDeviceParameter<StringDeviceParameter>(AnalogueInputWithMicParameterId.PortLabel);
        internal GainDeviceParameter MicGainParameter => GetDeviceParameter<GainDeviceParameter>(AnalogueInputWithMicParameterId.MicGain);
        private SwitchDeviceParameter MicModeParameter => GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputWithMicParameterId.MicMode);
        /// <summary>
        /// Like the line-gain variant, supplies only the device offset and passes null for the
        /// first modifier.
        /// </summary>
        public void ConfigureDeviceGain(IntDeviceParameter deviceMicGainModeOffset) => micGainAdjustment.ConfigureDeviceGainRangeModifiers(null, deviceMicGainModeOffset);
        public override SeverityTraceSource Trace => trace;
        public override DomainId? OwnershipDomainId => DomainId.Analog;

        /// <summary>
        /// The mic mode handler is disposed before the enforcer. Neither is touched on the
        /// non-disposing path, and base.Dispose always runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    micModeAutoReadOnlyHandler.Dispose();
                    ownershipEnforcer.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }

    // ReSharper disable once UnusedType.Global
    internal sealed class AnalogueOutputChannelDriver : AudioOutputChannel<AnalogueOutputParameterId>
    {
        /// <summary>
        /// Analogue outputs use the Rensavia67 IO style, while the inputs use Dante.
        /// </summary>
        private AnalogueOutputChannelDriver(Slot slot, int channel)
            : base(new AudioChannelDomainsBuilder(slot, channel, 1, IoStyle.Rensavia67))
        {
        }

        /// <summary>
        /// Static trace source shared by all analogue output channels.
        /// </summary>
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("MixedFormatStageBox.Driver.AnalogueOutputChannelDriver");

        /// <summary>
        /// Unlike the input factories, numbering always starts at 1. The asserts check that a slot
        /// was given, that the array length equals channelCount, and that no element is null.
        /// </summary>
        public static AnalogueOutputChannelDriver[] Initialize(Slot slot, ushort channelCount)
        {
            PRIRORA.UtilsLib.PriroraAssert.Assert(slot is not null, "slot != null");
            var buildChannel = new Func<int, AnalogueOutputChannelDriver>(channel => new AnalogueOutputChannelDriver(slot, channel));
            var channels = Enumerable.Range(1, channelCount).Select(buildChannel).ToArray();
            PRIRORA.UtilsLib.PriroraAssert.Assert(channels.Length == channelCount, "returnValue.Length == count");
            PRIRORA.UtilsLib.PriroraAssert.Assert(PRIRORA.UtilsLib.PriroraAssert.ForAll(channels, c => c != null), "PriroraAssert.ForAll(returnValue, c => c != null)");
            return channels;
        }

        /// <summary>
        /// Asserts that the lookup returned a parameter before handing it back.
        /// </summary>
        public override StringDeviceParameter NameParameter
        {
            get
            {
                var stringDeviceParameter = GetDeviceParameter<StringDeviceParameter>(AnalogueOutputParameterId.PortName);
                PRIRORA.UtilsLib.PriroraAssert.Assert(stringDeviceParameter is not null);
                return stringDeviceParameter;
            }
        }

        public override StringDeviceParameter LabelParameter
        {
            get
            {
                var stringDeviceParameter = GetDeviceParameter<StringDeviceParameter>(AnalogueOutputParameterId.PortLabel);
                PRIRORA.UtilsLib.PriroraAssert.Assert(stringDeviceParameter is not null);
                return stringDeviceParameter;
            }
        }

        /// <summary>
        /// Outputs override neither OwnershipDomainId nor ownership, and their constructor does not
        /// call RefreshName.
        /// </summary>
        public override SeverityTraceSource Trace => trace;
    }

    // ReSharper disable once UnusedType.Global
    internal sealed class DigitalInputChannelDriver : AudioInputChannel<DigitalInputParameterId>, ITransmittedChannel, IOwnable
    {
        /// <summary>
        /// Disposed only on the disposing path; backs the explicit IOwnable.OwnershipContext.
        /// </summary>
        private readonly LocalOwnershipEnforcer<DigitalInputParameterId> ownershipEnforcer;
        /// <summary>
        /// Computed once in the constructor and returned by the Number override.
        /// </summary>
        private readonly ushort number;

        /// <summary>
        /// Takes a domains provider already resolved for one member of a pair, rather than a slot
        /// and channel.
        /// </summary>
        private DigitalInputChannelDriver(IProvidesChannelDomains domainsProvider)
            : base(domainsProvider)
        {
            // Number comes from the NetIO index and the index of the first NetComponent. First()
            // throws if NetComponents is empty. The number is set before RefreshName runs.
            number = PRIRORA.TalbeVik.IO.RensaviaAudioHelpers.GetMonoChannelNumber(NetIO.Index, NetComponents.First().Index);
            ownershipEnforcer = BuildLocalOwnershipEnforcer();
            RefreshName();
        }

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("MixedFormatStageBox.Driver.DigitalInputChannelDriver");

        IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer.OwnershipContext;

        /// <summary>
        /// Builds channelCount / 2 segments with integer division. For example, channelCount 8
        /// gives segments 1 to 4, each producing one driver per element of NumbersInPair. The
        /// length assert holds only when that yields two per segment and channelCount is even.
        /// </summary>
        public static DigitalInputChannelDriver[] Initialize(Slot slot, ushort channelCount)
        {
            PRIRORA.UtilsLib.PriroraAssert.Assert(slot is not null);
            var channels = Enumerable.Range(1, channelCount / 2)
                .SelectMany(
                    segment =>
                    {
                        // One provider per segment, shared by both drivers of the pair. Each
                        // driver gets its own sub-provider through GetDomainsProvider.
                        var domainsProvider = new RensaviaAudioChannelDomainsProvider(slot, (uint)segment, IoStyle.Dante, 1);
                        return PRIRORA.TalbeVik.IO.RensaviaAudioHelpers.NumbersInPair.Select(
                            localNumber => new DigitalInputChannelDriver(domainsProvider.GetDomainsProvider(localNumber)));
                    }).ToArray();
            PRIRORA.UtilsLib.PriroraAssert.Assert(channels.Length == channelCount, "result.Length == channelCount");
            return channels;
        }

        /// <summary>
        /// Overrides the base number with the value computed from the network indices.
        /// </summary>
        public override ushort Number => number;

        public override StringDeviceParameter NameParameter
        {
            get
            {
                var stringDeviceParameter = GetDeviceParameter<StringDeviceParameter>(DigitalInputParameterId.PortName);
                PRIRORA.UtilsLib.PriroraAssert.Assert(stringDeviceParameter is not null);
                return stringDeviceParameter;
            }
        }

        public override StringDeviceParameter LabelParameter
        {
            get
            {
                var stringDeviceParameter = GetDeviceParameter<StringDeviceParameter>(DigitalInputParameterId.PortLabel);
                PRIRORA.UtilsLib.PriroraAssert.Assert(stringDeviceParameter is not null);
                return stringDeviceParameter;
            }
        }

        public override SeverityTraceSource Trace => trace;
        /// <summary>
        /// Digital inputs fall under the RENSAVIA digital ownership domain.
        /// </summary>
        public override DomainId? OwnershipDomainId => DomainId.RensaviaDigital;

        /// <summary>
        /// On the disposing path the enforcer is released first, then base.Dispose runs in the
        /// finally block.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                    ownershipEnforcer.Dispose();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }

    // ReSharper disable once UnusedType.Global
    internal sealed class DigitalOutputChannelDriver : AudioOutputChannel<DigitalOutputParameterId>
    {
        /// <summary>
        /// Set once from the same mono-number calculation the digital inputs use.
        /// </summary>
        private readonly ushort number;

        private DigitalOutputChannelDriver(IProvidesChannelDomains domainsProvider)
            : base(domainsProvider)
        {
            // NetComponents.First() throws if the provider yields no components.
            number = PRIRORA.TalbeVik.IO.RensaviaAudioHelpers.GetMonoChannelNumber(NetIO.Index, NetComponents.First().Index);
        }

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("MixedFormatStageBox.Driver.DigitalOutputChannelDriver");

        /// <summary>
        /// Same pairing scheme as the digital inputs, with the same need for an even channelCount
        /// for the length assert to hold.
        /// </summary>
        public static DigitalOutputChannelDriver[] Initialize(Slot slot, ushort channelCount)
        {
            PRIRORA.UtilsLib.PriroraAssert.Assert(slot is not null, "slot != null");
            var channels = Enumerable.Range(1, channelCount / 2)
                .SelectMany(
                    segment =>
                    {
                        // Digital outputs use the Rensavia67 IO style, while digital inputs use
                        // Dante.
                        var domainsProvider = new RensaviaAudioChannelDomainsProvider(slot, (uint)segment, IoStyle.Rensavia67, 1);
                        return PRIRORA.TalbeVik.IO.RensaviaAudioHelpers.NumbersInPair.Select(
                            localNumber => new DigitalOutputChannelDriver(domainsProvider.GetDomainsProvider(localNumber)));
                    }).ToArray();
            PRIRORA.UtilsLib.PriroraAssert.Assert(channels.Length == channelCount);
            // Asserts that the pairing left no null element in the array.
            PRIRORA.UtilsLib.PriroraAssert.Assert(PRIRORA.UtilsLib.PriroraAssert.ForAll(channels, c => c is not null));
            return channels;
        }

        public override ushort Number => number;

        public override StringDeviceParameter NameParameter
        {
            get
            {
                var stringDeviceParameter = GetDeviceParameter<StringDeviceParameter>(DigitalOutputParameterId.PortName);
                PRIRORA.UtilsLib.PriroraAssert.Assert(stringDeviceParameter is not null);
                return stringDeviceParameter;
            }
        }

        public override StringDeviceParameter LabelParameter
        {
            get
            {
                var stringDeviceParameter = GetDeviceParameter<StringDeviceParameter>(DigitalOutputParameterId.PortLabel);
                PRIRORA.UtilsLib.PriroraAssert.Assert(stringDeviceParameter is not null);
                return stringDeviceParameter;
            }
        }

        public override SeverityTraceSource Trace => trace;
    }

    // ReSharper disable once UnusedType.Global
    internal sealed class GpioInputDriver : DanteDeviceIO<GpioInputParameterId>
    {
        /// <summary>
        /// Has a public constructor and no Initialize factory. It builds GPI domains from the slot
        /// and number with the Dante IO style.
        /// </summary>
        public GpioInputDriver(Slot slot, int number)
            : base(new GpiChannelDomainsBuilder(slot, number, IoStyle.Dante))
        {
        }

        /// <summary>
        /// Static trace source shared by all GPIO input instances.
        /// </summary>
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("MixedFormatStageBox.Driver.GpioInputDriver");

        public override SeverityTraceSource Trace => trace;
    }
}

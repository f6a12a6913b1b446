/*
 * Builds the driver objects for a stage box's digital audio, analogue audio and GPIO slots. Each
 * builder takes a Slot, directly or through an IoFamilyProfile, and a count. It enumerates numbers
 * starting at 1 and hands each number to a small private factory, whose fields hold the slot,
 * builder or profile that the factory method needs. Digital audio channels are created in pairs:
 * each pair gets one RensaviaAudioChannelDomainsProvider, which is split into two mono drivers,
 * and each driver computes its Number from its net IO and component indexes. Snapshottable drivers
 * pass snapshot taking and applying to the TempestDante extensions through their typed parameter
 * collections. GPIO outputs come in two driver kinds, chosen by whether outputs carry ownership.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.MixedFormatStageBox.Driver;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.IO;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    /// <summary>
    /// A mono digital input channel, created only through CreateChannels because its constructor is
    /// private. Ownership is reported in the Digital domain. IOwnable.OwnershipContext reads
    /// ownershipEnforcer without the null-conditional operator that GpioOutputDriver uses, so
    /// reading it throws NullReferenceException while that field is null.
    /// </summary>
    internal sealed class DigitalInputChannelDriver : AudioInputChannel, ITransmittedChannel, IOwnable, ISnapshottable<DigitalInputParameterId>, ISnapshottable
    {
        private IBuildsRenraTroDeviceParameters renraTroParametersBuilder;

        /// <summary>
        /// Fixed in the constructor; Number returns it unchanged.
        /// </summary>
        private readonly ushort channelNumber;

        private LocalOwnershipEnforcer ownershipEnforcer;

        private StringDeviceParameter nameParameter;

        private StringDeviceParameter labelParameter;

        private EnumeratedParametersCollection<DigitalInputParameterId> snapshotParameters;

        /// <summary>
        /// Static, so one trace source is shared by every digital input driver.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MixedFormatStageBox.Driver.DigitalInputChannelDriver");

        IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer.OwnershipContext;

        /// <summary>
        /// Each driver class in this file has its own prefix; they differ only in the last segment.
        /// </summary>
        protected override string ParameterNamePrefix => "MixedFormatStageBox.DigitalInput.";

        EnumeratedParametersCollection<DigitalInputParameterId> ISnapshottable<DigitalInputParameterId>.SnapshotParameters => snapshotParameters;

        public override ushort Number => channelNumber;

        public override StringDeviceParameter NameParameter => nameParameter;

        public override StringDeviceParameter LabelParameter => labelParameter;

        public override SeverityTraceSource Trace => traceSource;

        public override DomainId? OwnershipDomainId => DomainId.Digital;

        private DigitalInputChannelDriver(IProvidesChannelDomains domainsProvider)
            : base(domainsProvider)
        {
            // This runs after the base constructor has received the domains provider, so NetIO and
            // NetComponents can be read here. First() throws InvalidOperationException when there
            // are no net components. The mono number comes from the NetIO index and the first
            // component's index.
            channelNumber = RensaviaAudioHelpers.GetMonoChannelNumber(base.NetIO.Index, base.NetComponents.First().Index);
        }

        /// <summary>
        /// firstPairNumber is the first pair number, and channelCount is a count of mono channels.
        /// For example, firstPairNumber 1 and channelCount 8 give pairs 1 to 4, each expanded into
        /// two drivers, flattened in pair order into eight drivers. channelCount 0 returns an empty
        /// array.
        /// </summary>
        public static DigitalInputChannelDriver[] CreateChannels(Slot slot, ushort firstPairNumber, ushort channelCount)
        {
            InputPairFactory inputPairFactory = new InputPairFactory();
            inputPairFactory.slot = slot;
            // The slot is checked once, before any pair is built, because every pair reads it from
            // the factory.
            PriroraAssert.Assert(inputPairFactory.slot != null);
            // SelectMany is lazy; ToArray forces every pair provider and driver to be constructed
            // inside this call. The trailing select passes each channel through unchanged.
            DigitalInputChannelDriver[] array = (from channel in Enumerable.Range(firstPairNumber, channelCount / 2).SelectMany(new Func<int, IEnumerable<DigitalInputChannelDriver>>(inputPairFactory.CreatePair))
                                                select channel).ToArray();
            // Checks that every pair produced exactly two drivers. This holds only while
            // RensaviaAudioHelpers.NumbersInPair has two entries and channelCount is even.
            PriroraAssert.Assert(array.Length == channelCount, "result.Length == channelCount");
            return array;
        }

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return renraTroParametersBuilder;
        }

        /// <summary>
        /// The cast to the generic interface makes the extension use the DigitalInputParameterId
        /// collection exposed by SnapshotParameters.
        /// </summary>
        Dictionary<object, object> ISnapshottable.TakeSnapshot()
        {
            return TempestDanteIoDeviceSnapshottingExtensions.TakeSnapshot((ISnapshottable<DigitalInputParameterId>)this);
        }

        bool ISnapshottable.ApplySnapshot(Snapshot snapshot)
        {
            return TempestDanteIoDeviceSnapshottingExtensions.ApplySnapshot((ISnapshottable<DigitalInputParameterId>)this, snapshot);
        }

        /// <summary>
        /// Holds the slot so that CreatePair can be passed to SelectMany as a Func delegate.
        /// </summary>
        private sealed class InputPairFactory
        {
            public Slot slot;

            public InputPairFactory()
            {
            }

            internal IEnumerable<DigitalInputChannelDriver> CreatePair(int pairNumber)
            {
                InputChannelFactory inputChannelFactory = new InputChannelFactory();
                // One domains provider is shared by both channels of a pair, and each channel
                // takes its own sub-provider from it by number in pair. The pair number is passed
                // through unchanged as the RENSAVIA pair index, with a final argument of 1.
                inputChannelFactory.domainsProvider = new RensaviaAudioChannelDomainsProvider(this.slot, (uint)pairNumber, IoStyle.Input, 1u);
                // The domains provider is created as soon as CreatePair is called, but drivers are
                // only built when the query is enumerated. Enumerating it twice would build new
                // drivers that share the same provider.
                return from numberInPair in RensaviaAudioHelpers.NumbersInPair
                       select inputChannelFactory.CreateChannel(numberInPair);
            }
        }

        /// <summary>
        /// Holds the pair's shared domains provider so that CreateChannel can be used as the
        /// selector for NumbersInPair.
        /// </summary>
        private sealed class InputChannelFactory
        {
            public RensaviaAudioChannelDomainsProvider domainsProvider;

            public InputChannelFactory()
            {
            }

            internal DigitalInputChannelDriver CreateChannel(ushort numberInPair)
            {
                // Each channel is built from the sub-provider for its own number in the pair, so
                // the two drivers of a pair get different net components.
                return new DigitalInputChannelDriver(this.domainsProvider.GetDomainsProvider(numberInPair));
            }
        }
    }
    /// <summary>
    /// The output counterpart of DigitalInputChannelDriver, built the same way, but it is not
    /// IOwnable and does not override OwnershipDomainId.
    /// </summary>
    internal sealed class DigitalOutputChannelDriver : AudioOutputChannel, ISnapshottable<DigitalOutputParameterId>, ISnapshottable
    {
        private IBuildsRenraTroDeviceParameters renraTroParametersBuilder;

        private readonly ushort channelNumber;

        private StringDeviceParameter nameParameter;

        private StringDeviceParameter labelParameter;

        private EnumeratedParametersCollection<DigitalOutputParameterId> snapshotParameters;

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MixedFormatStageBox.Driver.DigitalOutputChannelDriver");

        protected override string ParameterNamePrefix => "MixedFormatStageBox.DigitalOutput.";

        EnumeratedParametersCollection<DigitalOutputParameterId> ISnapshottable<DigitalOutputParameterId>.SnapshotParameters => snapshotParameters;

        public override ushort Number => channelNumber;

        public override StringDeviceParameter NameParameter => nameParameter;

        public override StringDeviceParameter LabelParameter => labelParameter;

        public override SeverityTraceSource Trace => traceSource;

        private DigitalOutputChannelDriver(IProvidesChannelDomains domainsProvider)
            : base(domainsProvider)
        {
            channelNumber = RensaviaAudioHelpers.GetMonoChannelNumber(base.NetIO.Index, base.NetComponents.First().Index);
        }

        /// <summary>
        /// Pair numbers here always start at 1, while the input variant takes a starting pair. For
        /// example, channelCount 6 gives pairs 1, 2 and 3, and so six drivers.
        /// </summary>
        public static DigitalOutputChannelDriver[] CreateChannels(Slot slot, ushort channelCount)
        {
            OutputPairFactory outputPairFactory = new OutputPairFactory();
            outputPairFactory.slot = slot;
            PriroraAssert.Assert(outputPairFactory.slot != null, "slot != null");
            DigitalOutputChannelDriver[] array = (from channel in Enumerable.Range(1, channelCount / 2).SelectMany(new Func<int, IEnumerable<DigitalOutputChannelDriver>>(outputPairFactory.CreatePair))
                                                select channel).ToArray();
            PriroraAssert.Assert(array.Length == channelCount);
            // Besides the count, every element is checked to be non-null.
            PriroraAssert.Assert(PriroraAssert.ForAll(array, (DigitalOutputChannelDriver channel) => channel != null));
            return array;
        }

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return renraTroParametersBuilder;
        }

        Dictionary<object, object> ISnapshottable.TakeSnapshot()
        {
            return TempestDanteIoDeviceSnapshottingExtensions.TakeSnapshot((ISnapshottable<DigitalOutputParameterId>)this);
        }

        bool ISnapshottable.ApplySnapshot(Snapshot snapshot)
        {
            return TempestDanteIoDeviceSnapshottingExtensions.ApplySnapshot((ISnapshottable<DigitalOutputParameterId>)this, snapshot);
        }

        private sealed class OutputPairFactory
        {
            public Slot slot;

            public OutputPairFactory()
            {
            }

            internal IEnumerable<DigitalOutputChannelDriver> CreatePair(int pairNumber)
            {
                OutputChannelFactory outputChannelFactory = new OutputChannelFactory();
                // The same as the input pair factory, except that IoStyle.Output is passed to the
                // provider.
                outputChannelFactory.domainsProvider = new RensaviaAudioChannelDomainsProvider(this.slot, (uint)pairNumber, IoStyle.Output, 1u);
                return from numberInPair in RensaviaAudioHelpers.NumbersInPair
                       select outputChannelFactory.CreateChannel(numberInPair);
            }
        }

        private sealed class OutputChannelFactory
        {
            public RensaviaAudioChannelDomainsProvider domainsProvider;

            public OutputChannelFactory()
            {
            }

            internal DigitalOutputChannelDriver CreateChannel(ushort numberInPair)
            {
                return new DigitalOutputChannelDriver(this.domainsProvider.GetDomainsProvider(numberInPair));
            }
        }
    }
    /// <summary>
    /// A single GPIO input pin whose domains come from a GpiChannelDomainsBuilder with
    /// IoStyle.Input. It has no ownership and no snapshot support.
    /// </summary>
    internal sealed class GpioInputDriver : DanteDeviceIO
    {
        private IBuildsRenraTroDeviceParameters renraTroParametersBuilder;

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MixedFormatStageBox.Driver.GpioInputDriver");

        protected override string ParameterNamePrefix => "MixedFormatStageBox.GpioInput.";

        public override SeverityTraceSource Trace => traceSource;

        public GpioInputDriver(Slot slot, int number)
            : base(new GpiChannelDomainsBuilder(slot, number, IoStyle.Input))
        {
            // The base constructor has already built the domains builder from slot before this
            // assert runs.
            PriroraAssert.Assert(slot != null);
        }

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return renraTroParametersBuilder;
        }
    }
    /// <summary>
    /// A GPIO output pin with snapshot support but no IOwnable. GpioDeviceIOBuilder creates it only
    /// when OutputsHaveOwnership is false.
    /// </summary>
    internal sealed class GpioOutputWithoutOwnershipDriver : DanteDeviceIO, ISnapshottable<GpioOutputWithoutOwnershipParameterId>, ISnapshottable
    {
        private IBuildsRenraTroDeviceParameters renraTroParametersBuilder;

        private EnumeratedParametersCollection<GpioOutputWithoutOwnershipParameterId> snapshotParameters;

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MixedFormatStageBox.Driver.GpioOutputWithoutOwnershipDriver");

        protected override string ParameterNamePrefix => "MixedFormatStageBox.GpioOutputWithoutOwnership.";

        EnumeratedParametersCollection<GpioOutputWithoutOwnershipParameterId> ISnapshottable<GpioOutputWithoutOwnershipParameterId>.SnapshotParameters => snapshotParameters;

        public override SeverityTraceSource Trace => traceSource;

        public GpioOutputWithoutOwnershipDriver(Slot slot, int number)
            : base(new GpiChannelDomainsBuilder(slot, number, IoStyle.Output))
        {
        }

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return renraTroParametersBuilder;
        }

        Dictionary<object, object> ISnapshottable.TakeSnapshot()
        {
            return TempestDanteIoDeviceSnapshottingExtensions.TakeSnapshot((ISnapshottable<GpioOutputWithoutOwnershipParameterId>)this);
        }

        bool ISnapshottable.ApplySnapshot(Snapshot snapshot)
        {
            return TempestDanteIoDeviceSnapshottingExtensions.ApplySnapshot((ISnapshottable<GpioOutputWithoutOwnershipParameterId>)this, snapshot);
        }
    }
    /// <summary>
    /// A GPIO output pin that is ownable in the Line domain and supports snapshots.
    /// GpioDeviceIOBuilder creates it when OutputsHaveOwnership is true.
    /// </summary>
    internal sealed class GpioOutputDriver : DanteDeviceIO, IOwnable, ISnapshottable<GpioOutputParameterId>, ISnapshottable
    {
        private IBuildsRenraTroDeviceParameters renraTroParametersBuilder;

        private LocalOwnershipEnforcer ownershipEnforcer;

        private EnumeratedParametersCollection<GpioOutputParameterId> snapshotParameters;

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MixedFormatStageBox.Driver.GpioOutputDriver");
        public override SeverityTraceSource Trace => traceSource;

        public override DomainId? OwnershipDomainId => DomainId.Line;

        /// <summary>
        /// The null-conditional read returns null instead of throwing while ownershipEnforcer is
        /// null.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer?.OwnershipContext;

        protected override string ParameterNamePrefix => "MixedFormatStageBox.GpioOutput.";

        EnumeratedParametersCollection<GpioOutputParameterId> ISnapshottable<GpioOutputParameterId>.SnapshotParameters => snapshotParameters;

        public GpioOutputDriver(Slot slot, int number)
            : base(new GpiChannelDomainsBuilder(slot, number, IoStyle.Output))
        {
        }

        /// <summary>
        /// The enforcer is disposed only on the disposing path, not from a finalizer. base.Dispose
        /// sits in finally so that base cleanup still runs if disposing the enforcer throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    ownershipEnforcer.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return renraTroParametersBuilder;
        }

        Dictionary<object, object> ISnapshottable.TakeSnapshot()
        {
            return TempestDanteIoDeviceSnapshottingExtensions.TakeSnapshot((ISnapshottable<GpioOutputParameterId>)this);
        }

        bool ISnapshottable.ApplySnapshot(Snapshot snapshot)
        {
            return TempestDanteIoDeviceSnapshottingExtensions.ApplySnapshot((ISnapshottable<GpioOutputParameterId>)this, snapshot);
        }
    }
    /// <summary>
    /// Builds analogue inputs one input number at a time, choosing one of three driver kinds for
    /// each input. Outputs are all built at once by ProcessTypeOutlineAttribute.
    /// </summary>
    internal sealed class AnalogueAudioDeviceIOBuilder : AudioDeviceIOBuilder<DanteDeviceIO, ProcessTypeOutlineAttribute>
    {
        private bool lineOnlyInputsHaveGain;

        /// <summary>
        /// Input numbers, starting at 1, that get the mic driver kind. Null means no input has a
        /// mic. Duplicates make no difference, because only the presence of a match is tested.
        /// </summary>
        private ushort[] inputsWithMic;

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

        protected override IEnumerable<DanteDeviceIO> BuildInputChannels(Slot slot)
        {
            InputChannelFactory inputChannelFactory = new InputChannelFactory();
            inputChannelFactory.builder = this;
            inputChannelFactory.slot = slot;
            // Input numbers run from 1 to InputCount. ToList runs the factory for every input now
            // rather than on later enumeration.
            return (from channel in Enumerable.Range(1, base.InputCount).SelectMany(new Func<int, IEnumerable<DanteDeviceIO>>(inputChannelFactory.CreateChannels))
                    select channel).ToList();
        }

        protected override IEnumerable<ProcessTypeOutlineAttribute> BuildOutputChannels(Slot slot)
        {
            return ProcessTypeOutlineAttribute.LoadAssistantAndReplacePage(slot, base.OutputCount);
        }

        /// <summary>
        /// Holds the builder and the slot so that CreateChannels can be the SelectMany selector; it
        /// reads the builder's current settings on each call.
        /// </summary>
        private sealed class InputChannelFactory
        {
            public AnalogueAudioDeviceIOBuilder builder;

            public Slot slot;

            public InputChannelFactory()
            {
            }

            internal IEnumerable<DanteDeviceIO> CreateChannels(int inputNumber)
            {
                InputNumberMatcher inputNumberMatcher = new InputNumberMatcher();
                inputNumberMatcher.inputNumber = inputNumber;
                // Precedence is: mic list first, then LineOnlyInputsHaveGain, then the plain kind.
                // For example, with InputsWithMic {2, 5} and LineOnlyInputsHaveGain true, input 2
                // gets TreeNodeOptionsOutlineAttribute and input 3 gets
                // ActivatorFactoryOutlineAttribute. With the flag false, input 3 gets
                // ActivatorInvokerOutlineAttribute instead.
                if (this.builder.InputsWithMic != null && Array.Exists(this.builder.InputsWithMic, new Predicate<ushort>(inputNumberMatcher.Matches)))
                {
                    // Each branch passes 1 as the count and the input number narrowed back to
                    // ushort. The number came from a ushort InputCount, so the narrowing cannot
                    // overflow.
                    return TreeNodeOptionsOutlineAttribute.LoadAssistantAndReplacePage(slot, 1, (ushort)inputNumberMatcher.inputNumber);
                }
                if (this.builder.LineOnlyInputsHaveGain)
                {
                    return ActivatorFactoryOutlineAttribute.LoadAssistantAndReplacePage(slot, 1, (ushort)inputNumberMatcher.inputNumber);
                }
                return ActivatorInvokerOutlineAttribute.LoadAssistantAndReplacePage(slot, 1, (ushort)inputNumberMatcher.inputNumber);
            }
        }

        /// <summary>
        /// Carries the current input number into Array.Exists as a Predicate; the ushort element is
        /// widened to int before comparing.
        /// </summary>
        private sealed class InputNumberMatcher
        {
            public int inputNumber;

            public InputNumberMatcher()
            {
            }

            internal bool Matches(ushort number)
            {
                return number == this.inputNumber;
            }
        }
    }
    /// <summary>
    /// Digital inputs start at pair 1, as outputs always do. InputCount and OutputCount each need
    /// to be even for the count asserts in CreateChannels to hold.
    /// </summary>
    internal sealed class DigitalAudioDeviceIOBuilder : AudioDeviceIOBuilder<DigitalInputChannelDriver, DigitalOutputChannelDriver>
    {
        protected override IEnumerable<DigitalInputChannelDriver> BuildInputChannels(Slot slot)
        {
            return DigitalInputChannelDriver.CreateChannels(slot, 1, base.InputCount);
        }

        protected override IEnumerable<DigitalOutputChannelDriver> BuildOutputChannels(Slot slot)
        {
            return DigitalOutputChannelDriver.CreateChannels(slot, base.OutputCount);
        }
    }
    /// <summary>
    /// Builds one DigitalInputPairDriver for each number it is given, from the same slot.
    /// </summary>
    internal sealed class DigitalInputPairDeviceIOBuilder : SourceDeviceIOBuilder<DigitalInputPairDriver>
    {
        protected override DigitalInputPairDriver BuildOne(Slot slot, int number)
        {
            return new DigitalInputPairDriver(slot, number);
        }
    }
    /// <summary>
    /// Each BuildDeviceIO call builds either inputs or outputs, never both; the profile's IoStyle
    /// decides which count is used.
    /// </summary>
    internal sealed class GpioDeviceIOBuilder : DeviceIOBuilder
    {
        private ushort inputCount;

        private ushort outputCount;

        /// <summary>
        /// Defaults to true, so outputs are ownable GpioOutputDriver instances unless this is
        /// turned off.
        /// </summary>
        private bool outputsHaveOwnership = true;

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

        public bool OutputsHaveOwnership
        {
            get
            {
                return outputsHaveOwnership;
            }
            set
            {
                outputsHaveOwnership = value;
            }
        }

        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            GpioDriverFactory gpioDriverFactory = new GpioDriverFactory();
            gpioDriverFactory.profile = ioFamilyProfile;
            // IoStyle.Unspecified throws ArgumentException. Any value other than Input or Output
            // throws ArgumentOutOfRangeException.
            switch (gpioDriverFactory.profile.IoStyle)
            {
                case IoStyle.Unspecified:
                    throw new ArgumentException();
                case IoStyle.Input:
                    // Pin numbers run from 1 to InputCount, and a count of 0 returns an empty
                    // array. Cast only upcasts each driver to DeviceIO for the common return type.
                    return Enumerable.Range(1, InputCount).Select(new Func<int, GpioInputDriver>(gpioDriverFactory.CreateInput)).Cast<DeviceIO>()
                        .ToArray();
                case IoStyle.Output:
                    {
                        // For example, OutputCount 4 with OutputsHaveOwnership false returns four
                        // GpioOutputWithoutOwnershipDriver objects numbered 1 to 4.
                        if (!OutputsHaveOwnership)
                        {
                            return Enumerable.Range(1, OutputCount).Select(new Func<int, GpioOutputWithoutOwnershipDriver>(gpioDriverFactory.CreateOutputWithoutOwnership)).Cast<DeviceIO>()
                                .ToArray();
                        }
                        return Enumerable.Range(1, OutputCount).Select(new Func<int, GpioOutputDriver>(gpioDriverFactory.CreateOutput)).Cast<DeviceIO>()
                            .ToArray();
                    }
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Holds the profile so that each creator can be a Select delegate. Every creator builds
        /// its driver from profile.Slot and the pin number.
        /// </summary>
        private sealed class GpioDriverFactory
        {
            public IoFamilyProfile profile;

            public GpioDriverFactory()
            {
            }

            internal GpioInputDriver CreateInput(int number)
            {
                return new GpioInputDriver(this.profile.Slot, number);
            }

            internal GpioOutputWithoutOwnershipDriver CreateOutputWithoutOwnership(int number)
            {
                return new GpioOutputWithoutOwnershipDriver(this.profile.Slot, number);
            }

            internal GpioOutputDriver CreateOutput(int number)
            {
                return new GpioOutputDriver(this.profile.Slot, number);
            }
        }
    }
}

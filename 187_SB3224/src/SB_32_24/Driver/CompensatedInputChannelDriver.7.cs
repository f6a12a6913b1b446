/*
 * Drives one analogue input channel whose domains come from CompensatedAudioChannelDomainsBuilder
 * and whose reported channel number can be moved by an offset. The constructor pairs mic gain with
 * preamp gain and line gain with hi-pad gain in two GainAdjustmentHandler instances, ties the mic
 * pair to MicEnable, then refreshes the name. SetGainStep passes one step parameter to both
 * handlers. RenraTroComponentsChannelNumber adds CompensatedChannelsOffset to the base number, so
 * the offset should be set before anything reads that number. This class has no mic-mode handler,
 * ownership enforcer or Dispose override.
 */
namespace SB_32_24.Driver
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Control;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Ownership;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Parameters;
    using PRIRORA.SB_32_24;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    internal sealed class CompensatedInputChannelDriver
        : AudioInputChannel<CompensatedAnalogueInputParameterId>,
            ITransmittedChannel
    {
        private readonly GainAdjustmentHandler micGainAdjustmentHandler;
        private readonly GainAdjustmentHandler lineGainAdjustmentHandler;

        /// <summary>
        /// Starts at 0, so until it is set the channel number is the base number.
        /// </summary>
        private uint compensatedChannelsOffset;

        /// <summary>
        /// The base constructor creates the parameters that the properties below look up, so it
        /// must run before the gain handlers are built.
        /// </summary>
        private CompensatedInputChannelDriver(
            Slot slot,
            int channelNumber
        )
            : base(
                new CompensatedAudioChannelDomainsBuilder(
                    slot,
                    channelNumber,
                    1,
                    IoStyle.Input
                )
            )
        {
            this.micGainAdjustmentHandler = new GainAdjustmentHandler(
                new List<DecibelValueDeviceParameter>()
                {
                    this.MicGain,
                    this.PreampGain,
                },
                PRIRORA.SB_32_24.MicGain.ConfigureMicGainRange
            );
            // Passes MicEnable, -30 and no second modifier; the line pair gets no channel-level
            // modifier.
            this.micGainAdjustmentHandler.ConfigureChannelGainRangeModifiers(
                this.MicEnable,
                -30f,
                null
            );

            this.lineGainAdjustmentHandler = new GainAdjustmentHandler(
                new List<DecibelValueDeviceParameter>()
                {
                    this.LineGain,
                    this.HiPadGain,
                },
                PRIRORA.SB_32_24.LineGain.ConfigureLineGainRange
            );

            // Runs after the handlers are built, so the name reflects fully configured parameters.
            this.RefreshName();
        }

        private static readonly SeverityTraceSource SourceTrace =
            new SeverityTraceSource(
                "SB_32_24.Driver.CompensatedInputChannelDriver"
            );

        /// <summary>
        /// Numbers channels from 1 to count on the given slot; count 0 gives an empty array.
        /// </summary>
        public static CompensatedInputChannelDriver[] Register(
            Slot slot,
            ushort count
        )
        {
            PriroraAssert.Assert(slot != null, "slot != null");

            // ToArray builds every channel right away, before the length and null checks run.
            var result =
                Enumerable.Range(1, count)
                    .Select(c => new CompensatedInputChannelDriver(slot, c))
                    .ToArray();

// ReSharper disable once HeuristicUnreachableCode
#pragma warning disable 0162
            PriroraAssert.Assert(
                result.Length == count,
                "returnValue.Length == count"
            );
#pragma warning restore 0162

            PriroraAssert.Assert(
                PriroraAssert.ForAll(result, x => x != null),
                "One or more result entries are null."
            );

            return result;
        }

        /// <summary>
        /// The offset added to the base channel number in
        /// <see cref="RenraTroComponentsChannelNumber"/>.
        /// </summary>
        public uint CompensatedChannelsOffset
        {
            get
            {
                return this.compensatedChannelsOffset;
            }

            set
            {
                this.compensatedChannelsOffset = value;
            }
        }

        public override ushort RenraTroComponentsChannelNumber
        {
            get
            {
                // Adds in uint and then casts to ushort, keeping only the low 16 bits. For
                // example, base 5 with offset 32 gives 37, while a sum of 65536 becomes 0.
                return (ushort)(
                    base.RenraTroComponentsChannelNumber
                    + this.CompensatedChannelsOffset
                );
            }
        }

        public override StringDeviceParameter NameParameter
        {
            get
            {
                var p =
                    GetDeviceParameter<StringDeviceParameter>(
                        CompensatedAnalogueInputParameterId.Name
                    );
                PriroraAssert.Assert(p != null);
                return p;
            }
        }

        public override StringDeviceParameter LabelParameter
        {
            get
            {
                var p =
                    GetDeviceParameter<StringDeviceParameter>(
                        CompensatedAnalogueInputParameterId.Label
                    );
                PriroraAssert.Assert(p != null);
                return p;
            }
        }

        internal GainDeviceParameter MicGain
        {
            get
            {
                // Looked up by id on every access and asserted to exist, like every other
                // parameter property here.
                var p =
                    GetDeviceParameter<GainDeviceParameter>(
                        CompensatedAnalogueInputParameterId.MicGain
                    );
                PriroraAssert.Assert(p != null);
                return p;
            }
        }

        private CompensatedGainDeviceParameter PreampGain
        {
            get
            {
                var p =
                    GetDeviceParameter<CompensatedGainDeviceParameter>(
                        CompensatedAnalogueInputParameterId.PreampGain
                    );
                PriroraAssert.Assert(p != null);
                return p;
            }
        }

        private SwitchDeviceParameter MicEnable
        {
            get
            {
                var p =
                    GetDeviceParameter<SwitchDeviceParameter>(
                        CompensatedAnalogueInputParameterId.MicEnable
                    );
                PriroraAssert.Assert(p != null);
                return p;
            }
        }

        internal GainDeviceParameter LineGain
        {
            get
            {
                var p =
                    GetDeviceParameter<GainDeviceParameter>(
                        CompensatedAnalogueInputParameterId.LineGain
                    );
                PriroraAssert.Assert(p != null);
                return p;
            }
        }

        private CompensatedGainDeviceParameter HiPadGain
        {
            get
            {
                var p =
                    GetDeviceParameter<CompensatedGainDeviceParameter>(
                        CompensatedAnalogueInputParameterId.HiPadGain
                    );
                PriroraAssert.Assert(p != null);
                return p;
            }
        }

        public void SetGainStep(IntDeviceParameter value)
        {
            // Asserted so that neither handler is given a null step.
            PriroraAssert.Assert(value != null);

            // The first argument is null in both calls, so only the step is set, and mic and line
            // get the same one.
            this.micGainAdjustmentHandler.ConfigureDeviceGainRangeModifiers(
                null,
                value
            );

            this.lineGainAdjustmentHandler.ConfigureDeviceGainRangeModifiers(
                null,
                value
            );
        }

        /// <summary>
        /// Places this channel's ownership in the audio gain domain.
        /// </summary>
        public override DomainId? OwnershipDomainId => DomainId.AudioGain;

        public IEnumerable<LatchingFlagDeviceParameter>
            ChannelGainRangeStayPresent
        {
            get
            {
                // An iterator, so the lookup runs each time the sequence is enumerated, and it
                // yields exactly one flag. Unlike the other properties, it does not assert that
                // the parameter was found.
                yield return this.GetDeviceParameter<
                    LatchingFlagDeviceParameter
                >(
                    CompensatedAnalogueInputParameterId
                        .PreampCompensationStateChanged
                );
            }
        }

        /// <summary>
        /// Every instance shares one trace source.
        /// </summary>
        public override SeverityTraceSource Trace => SourceTrace;
    }
}

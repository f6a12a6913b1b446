/*
 * Drives one analogue input channel of a slot, reading each of its parameters by id from the base
 * channel and tying gain parameters together. The constructor builds the channel's domains, then
 * groups mic gain with preamp gain and line gain with hi-pad gain into two GainAdjustmentHandler
 * instances. It adds a mic-mode handler and a local ownership enforcer, then refreshes the channel
 * name. Register creates the numbered channels for a slot, and SetGainStep later pushes one shared
 * step parameter into both gain handlers. Dispose releases the mic-mode handler and the ownership
 * enforcer before the base class cleans up.
 */
namespace SB_32_24.Driver
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.IODevice.Parameter;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Control;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Ownership;
    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Ownership;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Parameters;
    using PRIRORA.SB_32_24;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    internal sealed class AnalogueInputChannelDriver
        : AudioInputChannel<AnalogueInputParameterId>,
            ITransmittedChannel,
            IOwnable
    {
        /// <summary>
        /// Keeps mic gain and preamp gain adjusted as a pair, with ranges set by the mic gain range
        /// configuration and further limited by the MicEnable switch.
        /// </summary>
        private readonly GainAdjustmentHandler gainAdjustmentHandler;
        /// <summary>
        /// Held only as IDisposable because the channel never calls it again; the field exists so
        /// Dispose can release it.
        /// </summary>
        private readonly IDisposable autoMicModeHandler;
        private readonly GainAdjustmentHandler lineGainAdjustmentHandler;

        /// <summary>
        /// Built in the constructor; it supplies the context that IOwnable.OwnershipContext
        /// exposes.
        /// </summary>
        private readonly LocalOwnershipEnforcer<AnalogueInputParameterId>
            ownershipEnforcer;

        /// <summary>
        /// The base constructor must run first, because every parameter property below looks its
        /// parameter up in the base class and asserts that it exists.
        /// </summary>
        private AnalogueInputChannelDriver(
            Slot slot,
            int channelNumber
        )
            : base(
                new AudioChannelDomainsBuilder(
                    slot,
                    channelNumber,
                    1,
                    IoStyle.Input
                )
            )
        {
            this.gainAdjustmentHandler = new GainAdjustmentHandler(
                new List<DecibelValueDeviceParameter>()
                {
                    this.MicGain,
                    this.PreampGain,
                },
                PRIRORA.SB_32_24.MicGain.ConfigureMicGainRange
            );
            // Passes MicEnable, -30 and no second modifier, so only the mic pair gets a
            // channel-level range modifier; the line pair below gets none.
            this.gainAdjustmentHandler.ConfigureChannelGainRangeModifiers(
                this.MicEnable,
                -30f,
                null
            );

            // The handler is given this channel, so it can reach the channel's parameters until
            // Dispose releases it.
            this.autoMicModeHandler = new MicModeAutoReadOnlyHandler<
                AnalogueInputParameterId
            >(this);

            // Pairs line gain with hi-pad gain, so SetGainStep can later give both pairs the same
            // step.
            this.lineGainAdjustmentHandler = new GainAdjustmentHandler(
                new List<DecibelValueDeviceParameter>()
                {
                    this.LineGain,
                    this.HiPadGain,
                },
                PRIRORA.SB_32_24.LineGain.ConfigureLineGainRange
            );

            // Created after the gain handlers, so every parameter the handlers touch already
            // exists.
            this.ownershipEnforcer = this.BuildLocalOwnershipEnforcer();

            // Runs last, once all parameters and handlers are in place.
            this.RefreshName();
        }

        /// <summary>
        /// One trace source is shared by every instance and is returned through Trace.
        /// </summary>
        private static readonly SeverityTraceSource SourceTrace =
            new SeverityTraceSource(
                "SB_32_24.Driver.AnalogueInputChannelDriver"
            );

        /// <summary>
        /// Channel numbers start at 1, so a count of 4 creates channels 1, 2, 3 and 4 on the same
        /// slot; a count of 0 gives an empty array.
        /// </summary>
        public static AnalogueInputChannelDriver[] Register(
            Slot slot,
            ushort count
        )
        {
            PriroraAssert.Assert(slot != null, "slot != null");

            var result =
                Enumerable.Range(1, count)
                    .Select(c => new AnalogueInputChannelDriver(slot, c))
                    .ToArray();

// ReSharper disable once HeuristicUnreachableCode
#pragma warning disable 0162
            PriroraAssert.Assert(
                result.Length == count,
                "returnValue.Length == count"
            );
#pragma warning restore 0162

            // Each element comes from a constructor call, so this check guards only against a
            // constructor that returns a broken object.
            PriroraAssert.Assert(
                PriroraAssert.ForAll(result, x => x != null),
                "One or more result entries are null."
            );

            return result;
        }

        /// <summary>
        /// Explicit implementation, so the context can be reached only through an IOwnable
        /// reference.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext =>
            ownershipEnforcer.OwnershipContext;

        /// <summary>
        /// Like the other parameter properties, this looks the parameter up by id each time and
        /// asserts that it was found.
        /// </summary>
        public override StringDeviceParameter NameParameter
        {
            get
            {
                var p =
                    GetDeviceParameter<StringDeviceParameter>(
                        AnalogueInputParameterId.Name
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
                        AnalogueInputParameterId.Label
                        );
                PriroraAssert.Assert(p != null);
                return p;
            }
        }

        /// <summary>
        /// Internal so that code outside the class can read it; the constructor also puts it in the
        /// mic gain handler.
        /// </summary>
        internal GainDeviceParameter MicGain
        {
            get
            {
                var p =
                    GetDeviceParameter<GainDeviceParameter>(
                        AnalogueInputParameterId.MicGain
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
                        AnalogueInputParameterId.PreampGain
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
                        AnalogueInputParameterId.MicEnable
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
                        AnalogueInputParameterId.LineGain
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
                        AnalogueInputParameterId.HiPadGain
                    );
                PriroraAssert.Assert(p != null);
                return p;
            }
        }

        /// <summary>
        /// Set the gain increment step for this channel's mic and line gain.
        /// </summary>
        /// <param name="value">The gain step parameter.</param>
        public void SetGainStep(IntDeviceParameter value)
        {
            // A null step would leave both handlers without a step, so it is asserted first.
            PriroraAssert.Assert(value != null);

            // The first argument is null in both calls, so only the step modifier is set, and it
            // is the same for mic and line.
            this.gainAdjustmentHandler.ConfigureDeviceGainRangeModifiers(
                null,
                value
            );

            this.lineGainAdjustmentHandler.ConfigureDeviceGainRangeModifiers(
                null,
                value
            );
        }

        public ResetGainCompensationDeviceParameter AdjustGainDeviceParameter
        {
            get
            {
                // Reads the current input mode on every access. In RadioMic mode it returns the
                // preamp reset parameter, and in any other mode the hi-pad reset parameter, so the
                // result can change when the mode changes.
                var p =
                    (AnalogueInputMode)(this.GetDeviceParameter<
                                            AnalogueInputModeDeviceParameter>(
                                            AnalogueInputParameterId.
                                                AnalogueInputMode
                                        )
                                        .Value) ==
                    AnalogueInputMode.RadioMic
                    ? this.GetDeviceParameter<
                        ResetGainCompensationDeviceParameter
                    >(AnalogueInputParameterId.PreampReset)
                    : this.GetDeviceParameter<
                        ResetGainCompensationDeviceParameter
                    >(AnalogueInputParameterId.HiPadReset);
                // Covers both branches, so a missing reset parameter for either mode fails here.
                PriroraAssert.Assert(p != null);
                return p;
            }
        }

        public override SeverityTraceSource Trace => SourceTrace;

        /// <summary>
        /// Places the channel's ownership in the audio gain domain.
        /// </summary>
        public override DomainId? OwnershipDomainId => DomainId.AudioGain;

        protected override void Dispose(bool disposing)
        {
            // The finally block makes sure the base class is disposed even if releasing a handler
            // throws.
            try
            {
                // Managed handlers are released only on an explicit dispose, not when a finalizer
                // calls this method.
                if (disposing)
                {
                    this.autoMicModeHandler.Dispose();
                    this.ownershipEnforcer.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}

/*
 * Models a receive-side analogue input channel of a slot, with instances made in batches by a
 * static factory that numbers them from 1. Each channel groups its mic gain and mic compensation
 * parameters under one gain handler, and its line gain and line compensation parameters under
 * another. It also attaches a mic-mode handler and a local ownership enforcer, then refreshes its
 * name. Parameter getters look up a device parameter by id and assert that it exists. Dispose
 * releases the mode handler and the enforcer before base disposal, which runs even if either of
 * them throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SB_16_12;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.UtilsLib;

namespace SB_16_12.Driver
{
    internal sealed class AnalogueInputChannel : AudioInputChannel<AnalogueInputParameterId>, ITransmittedChannel, IOwnable
    {
        private readonly GainAdjustmentHandler micGainHandler;

        /// <summary>
        /// We disposed of this in <see cref="Dispose(bool)"/>
        /// </summary>
        private readonly IDisposable micModeHandler;

        private readonly GainAdjustmentHandler lineGainHandler;

        private readonly LocalOwnershipEnforcer<AnalogueInputParameterId> ownershipEnforcer;

        /// <summary>
        /// Private constructor, created only by <see cref="Create(Slot, ushort)" />
        /// </summary>
        private AnalogueInputChannel(Slot slot, Int32 channelNumber) : base(new AudioChannelDomainsBuilder(slot, channelNumber, 1, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Rx))
        {
            // The getters used here run during construction, so the base constructor must already
            // have created these parameters or their asserts fail; the gain and its compensation
            // parameter are handed over together with the mic range configuration callback.
            micGainHandler = new GainAdjustmentHandler(
                new List<DecibelValueDeviceParameter>() { MicGainParameter, MicGainCompensationParameter },
                MicGain.ConfigureMicGainRange);

            // Only the mic handler gets the DSL switch as a channel range modifier, with -30 as
            // the value passed; the line handler is given no channel modifier.
            micGainHandler.ConfigureChannelGainRangeModifiers(DslEnableParameter, -30);

            // This handler is stored only so that it can be disposed along with the channel.
            micModeHandler = new MicModeAutoReadOnlyHandler<AnalogueInputParameterId>(this);
            lineGainHandler = new GainAdjustmentHandler(
                new List<DecibelValueDeviceParameter>() { LineGainParameter, LineGainCompensationParameter },
                LineGain.ConfigureLineGainRange);
            // Built after both gain handlers; its OwnershipContext is what the explicit IOwnable
            // implementation returns.
            ownershipEnforcer = this.BuildLocalOwnershipEnforcer<AnalogueInputParameterId>();

            // Called last, once every handler and the enforcer are in place.
            RefreshName();
        }

        /// <summary>
        /// The trace source in use by this class
        /// </summary>
        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("SB_16_12.Driver.AnalogueInputChannelDriver");

        /// <summary>
        /// Create 'count' number of objects of this type
        /// </summary>
        /// <param name="slot">the configuration slot used by these objects</param>
        /// <param name="count">number of objects to create</param>
        /// <returns>an array of 'count' created objects</returns>
        public static AnalogueInputChannel[] Create(Slot slot, UInt16 count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");

            // Enumerable.Range(1, count) yields channel numbers 1 through count, so count 3 builds
            // channels 1, 2 and 3. A count of 0 gives an empty array, which still passes both
            // assertions.
            AnalogueInputChannel[] returnValue = Enumerable.Range(1, count)
                .Select(channelNumber => new AnalogueInputChannel(slot, channelNumber))
                .ToArray();

            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert
                (PriroraAssert.ForAll(returnValue, x => x != null),
                 "One or more result entries are null.");

            return returnValue;
        }

        /// <summary>
        /// Explicit interface implementation, so the context is reachable only through an IOwnable
        /// reference and simply forwards to the enforcer.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer.OwnershipContext;

        public override StringDeviceParameter NameParameter
        {
            get
            {
                var indexData = GetDeviceParameter<StringDeviceParameter>(AnalogueInputParameterId.Name);
                PriroraAssert.Assert(indexData != null);
                return indexData;
            }
        }

        public override StringDeviceParameter LabelParameter
        {
            get
            {
                var parseError = GetDeviceParameter<StringDeviceParameter>(AnalogueInputParameterId.Label);
                PriroraAssert.Assert(parseError != null);
                return parseError;
            }
        }

        internal GainDeviceParameter MicGainParameter
        {
            get
            {
                var imgUsed = GetDeviceParameter<GainDeviceParameter>(AnalogueInputParameterId.Gain);
                PriroraAssert.Assert(imgUsed != null);
                return imgUsed;
            }
        }

        private CompensatedGainDeviceParameter MicGainCompensationParameter
        {
            get
            {
                var minCoverRect = GetDeviceParameter<CompensatedGainDeviceParameter>(
                    AnalogueInputParameterId.GainCompensService);

                PriroraAssert.Assert(minCoverRect != null);
                return minCoverRect;
            }
        }

        private SwitchDeviceParameter DslEnableParameter
        {
            get
            {
                var methodGroup = GetDeviceParameter<SwitchDeviceParameter>(
                    AnalogueInputParameterId.DslEnable);

                PriroraAssert.Assert(methodGroup != null);
                return methodGroup;
            }
        }

        internal GainDeviceParameter LineGainParameter
        {
            get
            {
                var iconSize = GetDeviceParameter<GainDeviceParameter>(AnalogueInputParameterId.Line);
                PriroraAssert.Assert(iconSize != null);
                return iconSize;
            }
        }

        private CompensatedGainDeviceParameter LineGainCompensationParameter
        {
            get
            {
                var maxComponentRelocationFrequency = GetDeviceParameter<CompensatedGainDeviceParameter>(
                    AnalogueInputParameterId.LineCompensService);

                PriroraAssert.Assert(maxComponentRelocationFrequency != null);
                return maxComponentRelocationFrequency;
            }
        }

        /// <summary>
        /// Gets the hardware gain compensation reset parameter.
        /// </summary>
        /// <returns>a reference to the hardware reset parameter</returns>
        /// <remarks>
        /// Coordinates whether to use MIC or LINE compensation which is applicable for this channel.
        /// </remarks>
        public ResetGainCompensationDeviceParameter ResetGainCompensationParameter
        {
            get
            {
                // Reads the mode parameter's raw Value and casts it to AnalogueInputMode. Only Mic
                // selects the mic reset parameter; every other mode value falls through to the
                // line reset parameter, so the returned object can change whenever the mode
                // changes.
                var cloudCase = (AnalogueInputMode)((DeviceParameter)GetDeviceParameter<AnalogueInputModeDeviceParameter>(AnalogueInputParameterId.AnalogueInputModeService)).Value;

                var returnValue = cloudCase == AnalogueInputMode.Mic
                    ? GetDeviceParameter<ResetGainCompensationDeviceParameter>(AnalogueInputParameterId.MicCompensationReset)
                    : GetDeviceParameter<ResetGainCompensationDeviceParameter>(AnalogueInputParameterId.LineCompensationReset);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        /// <summary>
        /// Applies the given parameter as the device gain range modifier of both the mic and the line gain.
        /// </summary>
        public void ConfigureDeviceGainRangeModifier(IntDeviceParameter parameter)
        {
            PriroraAssert.Assert(parameter != null);
            // Both handlers receive null as the first argument and the same parameter as the
            // second, so the mic and line gain ranges follow one shared device modifier.
            micGainHandler.ConfigureDeviceGainRangeModifiers(null, parameter);
            lineGainHandler.ConfigureDeviceGainRangeModifiers(null, parameter);
        }

        /// <summary>
        /// The actual trace source used by the driver.
        /// </summary>
        public override SeverityTraceSource Trace => traceSource;

        /// <summary>
        /// Get the ownership parameter domain ID to use during construction
        /// If null, then we don't create one, otherwise create one here.
        /// </summary>
        public override DomainId? OwnershipDomainId => DomainId.LocalOwnership;

        protected override void Dispose(Boolean disposing)
        {
            try
            {
                // The handlers are released only on an explicit dispose; on the finalizer path
                // (disposing false) only the base class runs.
                if (disposing)
                {
                    micModeHandler.Dispose();
                    ownershipEnforcer.Dispose();
                }
            }
            finally
            {
                // Placed in finally so the base class is always disposed, even if disposing the
                // mode handler or the enforcer throws.
                base.Dispose(disposing);
            }
        }
    }
}

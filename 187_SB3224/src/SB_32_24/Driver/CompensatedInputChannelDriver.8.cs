/*
 * Drives a compensated analogue input channel. Its parameters come from a compensated domains
 * builder, and its channel number is shifted by CompensatedChannelsOffset. Construction wires the
 * mic and line gain groups into two gain adjustment handlers, then sets the channel name, which
 * carries a " (Comp)" suffix and is refreshed whenever the browsing channel changes. Unlike the
 * plain input driver, it has no mic-mode handler, ownership enforcer or Dispose override, and its
 * handlers get no thread context provider. It also exposes the value-upload latching flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using SolteRen.Browsing;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SB_32_24;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

namespace SB_32_24.Driver
{
    internal sealed class CompensatedInputChannelDriver : AudioChannel<CompensatedAnalogueInputParameterId>, ITransmittedChannel
    {
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("SB_32_24.Driver.CompensatedInputChannelDriver");
        #region Constructors

        /// <summary>
        /// Internal use only - should not be instantiated by third-party code.
        /// </summary>
        private CompensatedInputChannelDriver(Slot slot, int number, ResourceImporter resources)
            : base(new CompensatedAudioChannelDomainsBuilder(slot, number, 1, IoStyle.Input), resources.ParameterRangeBuilder)
        {
            // Base construction has already created the parameters that these getters assert on.
            // GainParameter and OutputTrim share the mic gain range configuration.
            _channelGainHandler = new GainAdjustmentHandler(
                new List<DecibelValueDeviceParameter> { GainParameter, OutputTrim },
                MicGain.ConfigureMicGainRange
            );
            // Passes the phantom-enable switch and -30.0f to the channel gain handler, as the
            // plain input driver does.
            _channelGainHandler.ConfigureChannelGainRangeModifiers( PhantomEnableParameter, -30.0f );

            // Second group: LineInputTrim and InputTrim with the line gain range configuration.
            _lineModeModifier = new GainAdjustmentHandler(
                new List<DecibelValueDeviceParameter> { LineInputTrim, InputTrim },
                LineGain.ConfigureLineGainRange
            );

            // Called while _browsingChannel is still unset, so the first name normally comes from
            // the numeric fallback.
            RefreshName();
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Internal use only - should not be called by third-party code.
        /// </summary>
        public static CompensatedInputChannelDriver[] Discover(ResourceImporter resources, Slot slot, ushort number)
        {
            PriroraAssert.Assert(resources != null, "resources != null");
            PriroraAssert.Assert(slot != null, "slot != null");

            // Numbers run from 1 to number; for example, 2 gives channels 1 and 2. The offset
            // plays no part here and stays 0 until a caller sets it.
            var driverArray = Enumerable.Range(1, number).Select(n => new CompensatedInputChannelDriver(slot, n, resources)).ToArray();

            PriroraAssert.Assert(driverArray.Length == number, "retVal.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(driverArray, d => d != null), "One or more result entries are null.");

            return driverArray;
        }
        #endregion

        #region ITransmittedChannel Members

        Channel ITransmittedChannel.BrowsingChannel
        {
            get { return _browsingChannel; }
            set
            {
                // Assigning the browsing channel rewrites the name parameter at once.
                _browsingChannel = value;
                RefreshName();
            }
        }
        Channel _browsingChannel;
        #endregion

        #region Properties
        /// <summary>
        /// Offset added to the base channel number in RenraTroComponentsChannelNumber, so
        /// compensated channels do not collide with plain input channels.
        /// </summary>
        public uint CompensatedChannelsOffset
        {
            get; set;
        }

        public override ushort RenraTroComponentsChannelNumber {
            // Adds the offset to the base number and casts the sum back to ushort. In an unchecked
            // context a sum past 65535 wraps; for example, base 65530 with offset 10 gives 4. With
            // the default offset of 0, the result equals the base number.
            get { return (ushort) ( base.RenraTroComponentsChannelNumber + CompensatedChannelsOffset ); }
        }
        private StringDeviceParameter AudioIoChannelNameParameter
        {
            get
            {
                var retVal = GetDeviceParameter<StringDeviceParameter>(CompensatedAnalogueInputParameterId.AudioIoChannelName);
                PriroraAssert.Assert(retVal != null);
                return retVal;
            }
        }

        internal GainDeviceParameter GainParameter
        {
            get
            {
                var retVal = GetDeviceParameter<GainDeviceParameter>(CompensatedAnalogueInputParameterId.GainParameter);
                PriroraAssert.Assert(retVal != null);
                return retVal;
            }
        }

        private CompensatedGainDeviceParameter InputTrim
        {
            get
            {
                var retVal = GetDeviceParameter<CompensatedGainDeviceParameter>(CompensatedAnalogueInputParameterId.InputTrim);
                PriroraAssert.Assert(retVal != null);
                return retVal;
            }
        }

        private SwitchDeviceParameter PhantomEnableParameter
        {
            get
            {
                var retVal = GetDeviceParameter<SwitchDeviceParameter>(CompensatedAnalogueInputParameterId.PhantomEnableParameter);
                PriroraAssert.Assert(retVal != null);
                return retVal;
            }
        }

        internal GainDeviceParameter LineInputTrim
        {
            get
            {
                var retVal = GetDeviceParameter<GainDeviceParameter>(CompensatedAnalogueInputParameterId.LineInputTrim);
                PriroraAssert.Assert(retVal != null);
                return retVal;
            }
        }

        private CompensatedGainDeviceParameter OutputTrim
        {
            get
            {
                var retVal = GetDeviceParameter<CompensatedGainDeviceParameter>(CompensatedAnalogueInputParameterId.OutputTrim);
                PriroraAssert.Assert(retVal != null);
                return retVal;
            }
        }
        #endregion

        #region Methods
        public void RefreshName()
        {
            var nameParam = AudioIoChannelNameParameter;
            // The getter already asserts that the parameter exists; this check also skips the
            // write if null still reaches here.
            if (nameParam != null)
            {
                nameParam.ProcessNativeValue(GenerateChannelName());
            }
        }
        private string GenerateChannelName()
        {
            var temp = new StringBuilder();
            // Uses the browsing-derived name or, when that is null, the invariant-culture channel
            // number, then appends the suffix. For example, channel 5 with no browsing name
            // becomes "5 (Comp)".
            temp.Append(DanteDeviceIO.GenerateNameFromChannel(_browsingChannel) ?? Number.ToString(CultureInfo.InvariantCulture));
            temp.Append(" (Comp)");
            var name = temp.ToString();
            // The appended suffix alone makes the name non-empty, so this assertion always holds.
            PriroraAssert.Assert(!String.IsNullOrEmpty(name));
            return name;
        }
        public void ConfigureLineGainRange(IntDeviceParameter routingParameter)
        {
            PriroraAssert.Assert(routingParameter != null);

            // Both groups receive the same routing parameter with null as the first argument,
            // matching the plain input driver.
            _channelGainHandler.ConfigureDeviceGainRangeModifiers(null, routingParameter);
            _lineModeModifier.ConfigureDeviceGainRangeModifiers(null, routingParameter);
        }

        public IEnumerable<LatchingFlagDeviceParameter> LatchingFlagParameters
        {
            // An iterator with a single element, the value-upload flag, looked up each time the
            // sequence is enumerated. It yields the lookup result as it is, without the non-null
            // assertion used by the property getters.
            get { yield return GetDeviceParameter<LatchingFlagDeviceParameter>(CompensatedAnalogueInputParameterId.ValueUpload); }
        }

        /// <summary>
        /// Reports the Channels ownership domain, although this class does not implement IOwnable.
        /// </summary>
        public override PRIRORA.WelveZo.Ownership.DomainId? OwnershipDomainId { get { return PRIRORA.WelveZo.Ownership.DomainId.Channels; } }

        #endregion

        #region Overrides

        public override SeverityTraceSource Trace { get { return TraceSource; } }
        #endregion

        #region Fields
        /// <summary>
        /// Mic-side group: GainParameter and OutputTrim.
        /// </summary>
        private readonly GainAdjustmentHandler _channelGainHandler;
        /// <summary>
        /// Line-side group: LineInputTrim and InputTrim.
        /// </summary>
        private readonly GainAdjustmentHandler _lineModeModifier;
        #endregion
    }
}

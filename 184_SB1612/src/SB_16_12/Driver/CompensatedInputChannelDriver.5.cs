/*
 * Represents one compensated analogue input channel of a slot, built by Build and numbered from 1.
 * The constructor uses a compensated domains builder and wires two gain adjustment handlers: one
 * for the mic gain pair with the mic pad as a -30 range modifier, and one for the line gain pair.
 * Unlike the plain input driver, it keeps no ownership enforcer or disposable mode handler. It
 * also has a settable offset that is added to the base channel number it reports.
 * ConfigureDeviceGainRangeModifierIfAny must be called after the output channels exist so that
 * both handlers also track the output ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.WelveZo.Ownership;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.SB_16_12;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

using PRIRORA.TalbeVik;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_16_12.Driver
{
    /// <summary>
    ///     A representation of a SB_16_12 compensated input channel appropriate for use by DSM devices.
    ///     Compensated channels are only used for gain/pad parameters.
    /// </summary>
    internal sealed class CompensatedInputChannelDriver : AudioInputChannel<CompensatedAnalogueInputParameterId>, ITransmittedChannel
    {
        #region Private Fields

        /// <summary>
        /// Handles the mic gain and mic compensated gain pair, with the mic pad attached in the
        /// constructor.
        /// </summary>
        private readonly GainAdjustmentHandler gainAdjustmentHandler;

        /// <summary>
        /// Handles the line gain and line compensated gain pair, read through the SmLine
        /// properties; no pad modifier is attached to it.
        /// </summary>
        private readonly GainAdjustmentHandler smLineGainAdjustmentHandler;
		/// <summary>
		/// Starts at 0, so the reported channel number equals the base number until an offset is
		/// set.
		/// </summary>
		private uint channelOffset=0;

        #endregion

        #region Private Constructors

        /// <summary>
        /// The compensated domains builder gets the slot, the channel number, a count of 1 and the
        /// Input style; the base constructor runs first, so the parameter lookups below act on a
        /// constructed base.
        /// </summary>
        private CompensatedInputChannelDriver(Slot parent, int number)
            : base(new CompensatedAudioChannelDomainsBuilder(parent, number, 1, RoutingAssignerArgs.IoStyle.Input))
        {
            gainAdjustmentHandler =
                new GainAdjustmentHandler(new List<DecibelValueDeviceParameter> { MicGainDeviceParameter, MicCompensatedGainDeviceParameter },
                    MicGain.ConfigureMicGainRange);

            // The pad adjusts only the mic range, by -30, with no lock modifier; the line handler
            // below gets no equivalent call.
            gainAdjustmentHandler.ConfigureChannelGainRangeModifiers(
                MicPadDeviceParameter,
                padValue: -30f,
                lockModifier: null);

            smLineGainAdjustmentHandler =
                new GainAdjustmentHandler(new List<DecibelValueDeviceParameter> { SmLineGainDeviceParameter, SmLineCompensatedGainDeviceParameter },
                    LineGain.ConfigureLineGainRange);

            // Called once both handlers are in place.
            RefreshName();
        }

        #endregion

        #region Private Static Fields

        /// <summary>
        /// One trace source is shared by every compensated input channel.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("SB_16_12.Driver.CompensatedInputChannelDriver");

        #endregion

		/// <summary>
		/// Stored as given and read on every access to the channel number, so setting it changes
		/// what later reads return.
		/// </summary>
		public uint CompensatedChannelsOffset
		{
			set { channelOffset = value; }
			get { return channelOffset; }
		}

        #region Public Static Methods

        /// <summary>
        ///     Builds the list of 'count' continuous SB_16_12 compensated input channels.
        /// </summary>
        public static CompensatedInputChannelDriver[] Build(Slot slot, ushort count)
        {
            // Channels are numbered 1 to count, so a count of 4 gives drivers 1 to 4, and a count
            // of 0 gives an empty array.
            PriroraAssert.Assert(slot != null, "slot != null");

            CompensatedInputChannelDriver[] returnValue = Enumerable.Range(1, count)
                                                                    .Select(
                                                                        channelNumber =>
                                                                            new CompensatedInputChannelDriver(slot,
                                                                                                              channelNumber)).ToArray();

            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");

            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, channel => channel != null),
                             "One or more result entries are null.");
            return returnValue;
        }

        #endregion

        #region Public Properties

	    /// <summary>
	    /// Gets the ConMon component channel number, shifted by <see cref="CompensatedChannelsOffset" />.
	    /// </summary>
	    public override ushort RenraTroComponentsChannelNumber => (ushort)(base.RenraTroComponentsChannelNumber + CompensatedChannelsOffset);

		/// <summary>
		/// Gets the device name parameter.
		/// </summary>
		public override StringDeviceParameter NameParameter
        {
            get
            {
                // Looked up by id on every get, and a missing parameter trips the assert.
                var returnValue =
                    GetDeviceParameter<StringDeviceParameter>(CompensatedAnalogueInputParameterId.Name);

                PriroraAssert.Assert(returnValue != null);

                return returnValue;
            }
        }

        /// <summary>
        ///     Gets the device label parameter.
        /// </summary>
        public override StringDeviceParameter LabelParameter
        {
            get
            {
                var returnValue =
                    GetDeviceParameter<StringDeviceParameter>(CompensatedAnalogueInputParameterId.Label);

                PriroraAssert.Assert(returnValue != null);

                return returnValue;
            }
        }

        /// <summary>
        ///     Gets the device mic gain parameter.
        /// </summary>
        internal GainDeviceParameter MicGainDeviceParameter
        {
            get
            {
                var returnValue =
                    GetDeviceParameter<GainDeviceParameter>(CompensatedAnalogueInputParameterId.MicGain);

                PriroraAssert.Assert(returnValue != null);

                return returnValue;
            }
        }

        /// <summary>
        ///     Gets the device mic compensated gain parameter.
        /// </summary>
        private CompensatedGainDeviceParameter MicCompensatedGainDeviceParameter
        {
            get
            {
                // The compensated twin is listed second in the mic handler list, after
                // MicGainDeviceParameter.
                var returnValue =
                    GetDeviceParameter<CompensatedGainDeviceParameter>(
                        CompensatedAnalogueInputParameterId.MicCompensatedGain);

                PriroraAssert.Assert(returnValue != null);

                return returnValue;
            }
        }


        /// <summary>
        ///     Gets the device mic pad parameter.
        /// </summary>
        private SwitchDeviceParameter MicPadDeviceParameter
        {
            get
            {
                var returnValue =
                    GetDeviceParameter<SwitchDeviceParameter>(CompensatedAnalogueInputParameterId.MicPad);

                PriroraAssert.Assert(returnValue != null);

                return returnValue;
            }
        }

        /// <summary>
        ///     Gets the device line gain parameter.
        /// </summary>
        internal GainDeviceParameter SmLineGainDeviceParameter
        {
            get
            {
                // The SmLine name reads the same LineGain id that the plain input driver uses for
                // its line gain.
                var returnValue =
                    GetDeviceParameter<GainDeviceParameter>(CompensatedAnalogueInputParameterId.LineGain);

                PriroraAssert.Assert(returnValue != null);

                return returnValue;
            }
        }

        /// <summary>
        ///     Gets the device line compensated gain parameter.
        /// </summary>
        private CompensatedGainDeviceParameter SmLineCompensatedGainDeviceParameter
        {
            get
            {
                var returnValue =
                    GetDeviceParameter<CompensatedGainDeviceParameter>(
                        CompensatedAnalogueInputParameterId.LineCompensatedGain);

                PriroraAssert.Assert(returnValue != null);

                return returnValue;
            }
        }

        /// <summary>
        ///     Configures the instance of this class to correctly monitor 'outputID' for device gain range modifiers.
        /// </summary>
        /// <remarks>
        ///     This is to be called once AudioOutputChannelDrivers for the speakers connected to the input channels
        ///     have been created.
        /// </remarks>
        public void ConfigureDeviceGainRangeModifierIfAny(IntDeviceParameter outputID)
        {
            // Both handlers get the same output ID and no monitor mode parameter, so the mic and
            // line ranges track the same output.
            PriroraAssert.Assert(outputID != null);

            gainAdjustmentHandler.ConfigureDeviceGainRangeModifiers(
                monitorModeDeviceParameter: null,
                outputID: outputID);

            smLineGainAdjustmentHandler.ConfigureDeviceGainRangeModifiers(
                monitorModeDeviceParameter: null,
                outputID: outputID);
        }

        /// <summary>
        ///     See <see cref="IOwnable.OwnershipDomainId" />
        /// </summary>
        public override DomainId? OwnershipDomainId => DomainId.Input;

        #endregion

        #region Properties

        /// <summary>
        ///     See <see cref="DanteDeviceIO.Trace" />
        /// </summary>
        public override SeverityTraceSource Trace => traceSource;

        #endregion
    }
}

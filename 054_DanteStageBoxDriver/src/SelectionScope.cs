/*
 * Drives the stagebox's compensated audio input channels. The static factory creates each channel
 * with a one-based index and the transmit range's starting offset, which shifts the channel number
 * it reports. The constructor builds one gain adjustment handler over the input gain and the
 * compensated input gain, attaches the phantom power modifiers, and refreshes the name so that it
 * carries the " (Comp)" suffix. ControlLoader later passes the device's auto pad and operating
 * level parameters to that handler through StoreSet, and it collects each channel's gate status
 * flag. Parameter getters assert that the parameter was found.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DanteDotNet.Diagnostics;

using PRIRORA.Severity;

using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;

using SolraLor;
using SolraLor.Domains;
using SolraLor.Parameters;

using PRIRORA.TempestDante;
using TempestDante.IODevice;
using TempestDante.IODevice.Control;

using UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Implementation of an audio input (receiver) channel driver for the
    /// Stage Box compensated input channels.
    /// </summary>
    internal sealed class SelectionScope : ClientSite<CompensatedAudioInputChannelParameterId>, StoreSet
    {
        /// <summary>
        /// Built once in the constructor; it is the only handler this channel reports through
        /// StoreSet.
        /// </summary>
        private readonly GainAdjustmentHandler gainAdjustmentHandler;

        /// <summary>
        /// Passes true as the base's last argument, whereas ClientSite's three-argument constructor
        /// passes false.
        /// </summary>
        private SelectionScope(
            Slot slot,
            int index,
            ParameterRangeBuilder rangeBuilder)
            : base(
            slot,
            index,
            rangeBuilder,
            true)
        {
            // The handler covers both gain parameters together. The GainParameter and
            // CompensatedInputGain getters assert, so both parameters must already exist at this
            // point.
            gainAdjustmentHandler =
                new GainAdjustmentHandler(
                    new List<DecibelValueDeviceParameter>
                        {
                            GainParameter,
                            CompensatedInputGain
                        },
                    MicGain.ConfigureMicGainRange,
                    null);

            // Applies the phantom power and phantom reverse switches as channel-level modifiers,
            // together with the -20.0 value. The device-level auto pad and operating level are
            // added later, when ProcessIcon calls ConfigureDeviceGainRangeModifiers.
            gainAdjustmentHandler.ConfigureChannelGainRangeModifiers(
                PhantomPowerControl,
                -20.0f,
                PhantomReverseControl);
            // Update the Name param to include (Comp) extension.
            RefreshName();
        }

        #region IODevice.IODevice overrides

        /// <summary>
        /// Static, so every compensated input channel shares one trace source.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("DanteStageBox.Driver.CompensatedInputChannelDriver");

        /// <summary>
        /// Similar to the non-compensated input channel driver this
        /// creates all AudioInputChannel instances for unit. The count parameter supplies
        /// the number of channels to create.
        /// </summary>
        public static SelectionScope[] EditToolboxAndJoinDirectory
            (ResourceImporter resources, Slot slot, ushort count, DanteChannelRanges danteChannelRange)
        {
            // The creator carries the slot, resources and offset, so that a single instance method
            // can serve as the Select projection.
            var coll = new ChannelCreator
                           {
                               slot = slot,
                               resources = resources
                           };


            // These checks run after the creator has been filled, so they test the copied slot and
            // resources.
            PriroraAssert.Assert(
                coll.resources != null,
                string.Format(
                    "resources != null"));
            PriroraAssert.Assert(
                coll.slot != null,
                string.Format(
                    "slot != null"));
            PriroraAssert.Assert(
                danteChannelRange != null,
                string.Format(
                    "danteChannelRange != null"));

            // Remember for later the starting channel that will be calculated for compensated channels.
            coll.compensatedChannelsOffset =
                danteChannelRange.TxChannels.StartingOffset;

            // Indices run from 1 to count, and a count of zero yields an empty array.
            SelectionScope[] retVal =
                Enumerable.Range(1, count).Select(
                    coll.CreateChannel).ToArray();

            // Sanity check.
            PriroraAssert.Assert(
                retVal.Length == count,
                string.Format(
                    "retVal.Length == count"));
            PriroraAssert.Assert(
                PriroraAssert.ForAll(retVal, c => c != null),
                string.Format(
                    "One or more result entries are null."));

            return retVal;
        }

        #endregion // IODevice.IODevice overrides

        /// <summary>
        /// Accessor for the input gain parameter for this channel.
        /// </summary>
        public GainDeviceParameter GainParameter
        {
            get
            {
                // Resolved by parameter id on every access.
                GainDeviceParameter retVal =
                    GetDeviceParameter<GainDeviceParameter>(
                    CompensatedAudioInputChannelParameterId.InputGain);
                PriroraAssert.Assert(
                    retVal != null);
                return retVal;
            }
        }

        /// <summary>
        /// Accessor for the compensated input gain parameter for this channel.
        /// </summary>
        private CompensatedGainDeviceParameter CompensatedInputGain
        {
            get
            {
                // Only used in the constructor to build the gain handler's parameter list.
                CompensatedGainDeviceParameter retVal =
                    GetDeviceParameter<CompensatedGainDeviceParameter>(
                        CompensatedAudioInputChannelParameterId.CompensatedInputGain);
                PriroraAssert.Assert(
                    retVal != null);
                return retVal;
            }
        }

        #region StoreSet Members

        /// <summary>
        /// Returns the analogue gain handlers for this channel.
        /// </summary>
        IEnumerable<GainAdjustmentHandler> StoreSet.DisableQueueAndJoinDirectory
        {
            // Only one handler is yielded, and it is produced lazily when the sequence is
            // enumerated.
            get
            {
                yield return gainAdjustmentHandler;
            }
        }

        /// <summary>
        /// Accessor for phantom power control parameter.
        /// </summary>
        private SwitchDeviceParameter PhantomPowerControl
        {
            get
            {
                SwitchDeviceParameter retVal =
                    GetDeviceParameter<SwitchDeviceParameter>(
                    CompensatedAudioInputChannelParameterId.PhantomPowerControl);
                PriroraAssert.Assert(
                    retVal != null);
                return retVal;
            }
        }

        /// <summary>
        /// Accessor for phantom power reverse control parameter.
        /// </summary>
        private SwitchDeviceParameter PhantomReverseControl
        {
            get
            {
                SwitchDeviceParameter retVal =
                    GetDeviceParameter<SwitchDeviceParameter>(
                    CompensatedAudioInputChannelParameterId.PhantomPowerReverseControl);
                PriroraAssert.Assert(
                    retVal != null);
                return retVal;
            }
        }

        /// <summary>
        /// Ignores the auto pad parameter. The handler yielded above still receives it, because
        /// ProcessIcon passes it to ConfigureDeviceGainRangeModifiers.
        /// </summary>
        void StoreSet.InsertDirectoryAndJoinDirectory(SwitchDeviceParameter autoPadEnable)
        {
        }

        #endregion

        /// <summary>Offset to apply to compensated inputs index when generating Dante
        /// names.</summary>
        public uint CompensatedChannelsOffset { get; set; }

        /// <summary>
        /// Applies the compensated channels offset.
        /// </summary>
        public override ushort RenraTroComponentsChannelNumber
        {
            get
            {
                // Example: a base number of 3 with an offset of 16 gives 19. The sum is a uint
                // cast back to ushort, so in an unchecked context it wraps modulo 65536; for
                // instance, 65535 + 1 gives 0.
                return
                    (ushort)(base.RenraTroComponentsChannelNumber + CompensatedChannelsOffset);
            }
        }

        #region ClientSite<CompensatedAudioInputChannelParameterId> overrides

        /// <summary>
        /// Supplies the name parameter that ClientSite.RefreshName rewrites, and asserts that it
        /// was found.
        /// </summary>
        protected override StringDeviceParameter DetachAndJoinDirectory
        {
            get
            {
                StringDeviceParameter retVal =
                    GetDeviceParameter<StringDeviceParameter>(
                        CompensatedAudioInputChannelParameterId.Name);
                PriroraAssert.Assert(
                    retVal != null);
                return retVal;
            }
        }
        #endregion // ClientSite<CompensatedAudioInputChannelParameterId> overrides

        #region Gate status

        /// <summary>
        /// Yields exactly one gate status flag per channel. ControlLoader flattens these across all
        /// analogue inputs and registers them with the device's logical OR parameter.
        /// </summary>
        public IEnumerable<LatchingFlagDeviceParameter> GenerateResourceAndJoinDirectory
        {
            get
            {
                yield return
                    GetDeviceParameter<LatchingFlagDeviceParameter>(
                    CompensatedAudioInputChannelParameterId.GateStatusFlag);
            }

        }

        #endregion
        
        public override SeverityTraceSource Trace
        {
            get
            {
                return trace;
            }
        }


        private sealed class ChannelCreator
        {
            public Slot slot;
            public ResourceImporter resources;
            public uint compensatedChannelsOffset;

            /// <summary>
            /// The object initializer sets the offset after the constructor has run, so the offset
            /// is still zero when the constructor calls RefreshName. The name uses Number, not the
            /// offset-adjusted channel number.
            /// </summary>
            internal SelectionScope CreateChannel(int index)
            {
                return
                    new SelectionScope(
                        slot,
                        index,
                        resources.ParameterRangeBuilder)
                        {
                            CompensatedChannelsOffset = compensatedChannelsOffset
                        };
            }
        }
    }
}

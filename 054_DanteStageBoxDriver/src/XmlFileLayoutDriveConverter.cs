/*
 * Wraps one stage box analogue input channel and exposes its gain, name, overload and peak
 * parameters to the owning device driver. Instances are built only by CheckBookmarkAndAddCommand,
 * which maps a run of Dante channel indices through a small builder. Each new input carries the
 * same compensated channels offset. The device driver later reads EnableProjectAndAddCommand to
 * collect the overload and peak flags, and ViewHelperDriveConverter reads the gain handler and
 * auto pad hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using JetBrains.Annotations;

using PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice.Parameter;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    ///     <para>
    ///         Wraps a Stage Box Analogue Input.
    ///     </para>
    /// </summary>
    sealed class XmlFileLayoutDriveConverter : LineServiceDriveConverter, PluginOptionsDriveConverter
    {
        /// <summary>
        /// Static, so all analogue input wrappers share this trace source.
        /// </summary>
        static readonly SeverityTraceSource DriverTraceSource =
            new SeverityTraceSource("DanteStageBox.Driver.CompensatedInputChannelDriver");

        IBuildsRenraTroDeviceParameters DeviceParametersBuilder;

        SwitchDeviceParameter HQConversionFilter;

        /// <summary>
        ///     Indicates if this <see cref="XmlFileLayoutDriveConverter" /> wrapper instance 
        ///     is overload
        /// </summary>
        SignalOverloadFlagDeviceParameter IsOverloadParameter;

        /// <summary>
        ///     Indicates if this microphone input is clipping/peaking.
        /// </summary>
        LatchingFlagDeviceParameter IsPeakingParameter;

        GainAdjustmentHandler GainAdjustment;

        GainAdjustmentHandler SecondaryGainAdjustment;

        /// <summary>
        ///     Microphone gain device parameter
        /// </summary>
        GainDeviceParameter MicInputParameter;

        StringDeviceParameter DefaultUserNameParameter;

        /// <summary>
        ///     <para>
        ///         The name of this input.
        ///     </para>
        /// </summary>
        StringDeviceParameter UserNameParameter;

        /// <summary>
        /// Private, so outside this class only CheckBookmarkAndAddCommand, through
        /// InputChannelHostBuilder, creates inputs.
        /// </summary>
        XmlFileLayoutDriveConverter([NotNull] Slot slot,
            int indexInMic)
            : base(slot, indexInMic, true)
        {
        }

        /// <summary>
        /// Creates count inputs for consecutive channel indices starting at
        /// offsetInDeviceReceiveChannel. With offset 4 and count 8, indices 4 to 11 each get one
        /// input. Every input's CompensatedChannelsOffset is the TX channel starting offset, not
        /// its index, and a count of zero returns an empty array.
        /// </summary>
        [NotNull] public static XmlFileLayoutDriveConverter[] CheckBookmarkAndAddCommand([NotNull] Slot slot,
            ushort offsetInDeviceReceiveChannel,
            ushort xmlFileLayoutDriveConvertersCount,
            [NotNull] DanteChannelRanges danteChannelRange)
        {
            var builder =
                new InputChannelHostBuilder
                {
                    slot = slot
                };

            #region Assertions

            PriroraAssert.Assert(builder.slot != null, "slot != null");
            PriroraAssert.Assert(danteChannelRange != null, "danteChannelRange != null");

            #endregion

            // Set before the Select runs, so each built input copies this one value.
            builder.offsetInDeviceReceiveChannel = danteChannelRange.TxChannels.StartingOffset;

            // Select passes each index as the channel index of a new instance.
            var inputChannelHosts = Enumerable.Range(
                (int) offsetInDeviceReceiveChannel,
                xmlFileLayoutDriveConvertersCount)
                .Select(builder.BuildInputChannelHost)
                .ToArray();

            #region Assertions

            // Each index yields exactly one new instance, so these checks hold for any count.
            PriroraAssert.Assert(inputChannelHosts.Length == xmlFileLayoutDriveConvertersCount,
                "returnValue.Length == count");
            PriroraAssert.Assert(
                PriroraAssert.ForAll(inputChannelHosts,
                    inputChannelHost => inputChannelHost != null),
                "One or more result entries are null.");

            #endregion

            return inputChannelHosts;
        }

        protected override string ParameterNamePrefix => "DanteStageBox.CompensatedAnalogueInput.";

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return DeviceParametersBuilder;
        }

        /// <summary>
        /// Yields a single handler, GainAdjustment, so gain range setup configures only that one
        /// per input.
        /// </summary>
        IEnumerable<GainAdjustmentHandler> PluginOptionsDriveConverter.ChangeContextAndAddCommand
        {
            get
            {
                yield return GainAdjustment;
            }
        }

        /// <summary>
        /// Does nothing, so the auto pad switch reaches this input only through its gain handler.
        /// </summary>
        void PluginOptionsDriveConverter.ShowTreeNodeAndAddCommand(SwitchDeviceParameter autoPadEnable)
        {
        }

        GainDeviceParameter PluginOptionsDriveConverter.ResolveConnectionAndAddCommand
        {
            get { return MicInputParameter; }
        }

        /// <summary>
        /// Set at creation by InputChannelHostBuilder from the TX channel starting offset.
        /// </summary>
        public uint CompensatedChannelsOffset { get; set; }

        public override StringDeviceParameter DefaultNameParameter => DefaultUserNameParameter;

        public override StringDeviceParameter NameParameter => UserNameParameter;

        public IEnumerable<BoolDeviceParameter<bool>> EnableProjectAndAddCommand
        {
            get
            {
                // A new two-element array on every read, overload first and then peaking; the
                // device driver flattens these across all inputs.
                return new[]
                    {
                        IsOverloadParameter,
                        IsPeakingParameter
                    };
            }
        }

        public override SeverityTraceSource Trace => DriverTraceSource;

        /// <summary>
        /// Carries the slot and offset shared by all inputs of one call, so BuildInputChannelHost
        /// can serve as the Select delegate and take only the index.
        /// </summary>
        sealed class InputChannelHostBuilder
        {
            public Slot slot;
            public uint offsetInDeviceReceiveChannel;

            internal XmlFileLayoutDriveConverter BuildInputChannelHost(int danteRoutingChannelOffset)
            {
                return new XmlFileLayoutDriveConverter(slot, danteRoutingChannelOffset)
                {
                    CompensatedChannelsOffset = offsetInDeviceReceiveChannel
                };
            }
        }
    }
}

/*
 * Defines the plain analogue input channel driver, which is built per slot through the same
 * numbered factory as the other channel drivers. Its constructor wires microphone and line
 * GainAdjustmentHandler instances to parameters looked up by id, attaches a
 * MicModeAutoReadOnlyHandler to the channel, and creates a local ownership enforcer. Whether the
 * mode parameter is Mic decides whether the trim or the compensation parameter is exposed. Dispose
 * releases the read-only handler and the enforcer before the base cleanup.
 */
namespace SB_32_24.Driver
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Control;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Ownership;
    using PRIRORA.WelveZo;
    using PRIRORA.TalbeVik.IO;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SB_32_24;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using DomainId = PRIRORA.WelveZo.Ownership.DomainId;
    using IoStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;

    /// <summary>
    /// Analogue input with gain handling, a mode-dependent trim parameter and ownership
    /// enforcement.
    /// </summary>
    internal sealed class MemoryTreeDirectoryManager : AudioInputChannel<AnalogueInputParameterId>, ITransmittedChannel, IOwnable
    {
        private static readonly SeverityTraceSource firstAddress =
            new SeverityTraceSource("SB_32_24.Driver.AnalogueInputChannelDriver");
        /// <summary>
        /// Returns channels 1 to firstAddress; here firstAddress is the count parameter, which
        /// hides the static trace field.
        /// </summary>
        public static MemoryTreeDirectoryManager[] SortToolboxAndReplaceDomain(Slot captionID, ushort firstAddress)
        {
            var settings = new DriveSettingsDirectoryManager { captionID = captionID };
            PriroraAssert.Assert(settings.captionID != null, "slot != null");
            var returnValue = Enumerable.Range(start: 1, firstAddress).Select(settings.ReplaceDomain).ToArray();
            PriroraAssert.Assert(returnValue.Length == firstAddress, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, channel => channel != null),
                             "One or more result entries are null.");
            return returnValue;
        }
        private readonly GainAdjustmentHandler previousHandler;
        /// <summary>
        /// Kept only so that Dispose can detach the read-only handler.
        /// </summary>
        private readonly IDisposable logLength;
        private readonly GainAdjustmentHandler nextAddressAndrootLog;
        private readonly LocalOwnershipEnforcer<AnalogueInputParameterId> cancelID;

        /// <summary>
        /// The getters passed to the handlers assert that their parameters exist, so they depend on
        /// the base builder having created them; ownership and RefreshName come last.
        /// </summary>
        private MemoryTreeDirectoryManager(Slot captionID, int firstAddress) :
            base(new AudioChannelDomainsBuilder(captionID, firstAddress, componentCount: 1, ioStyle: IoStyle.InputToTheNetwork))
        {
            // Setup gain adjustment handler
            previousHandler = new GainAdjustmentHandler(
                gainValueDeviceParameters: new List<DecibelValueDeviceParameter>
                {
                    UpdateMemoryAndReplaceDomain, // Microphone Gain
                    FindActionAndReplaceDomain,   // Microphone Gain (Compensated)
                },
                configureGainRangeAction: MicGain.ConfigureMicGainRange);

            // The Model switch and the -30 trim-mode compensation apply to the microphone handler
            // only.
            previousHandler.ConfigureChannelGainRangeModifiers(SplitImageAndReplaceDomain,
                                                               trimModeCompensation: -30);

            // Setup Microphone Channel Model auto-enable/read-only
            logLength = new MicModeAutoReadOnlyHandler<AnalogueInputParameterId>(this);

            // Line gain has no channel range modifiers until ViewViewAndReplaceDomain supplies a
            // trim.
            nextAddressAndrootLog = new GainAdjustmentHandler(
                gainValueDeviceParameters: new List<DecibelValueDeviceParameter>
                {
                    DisablePartitionAndReplaceDomain, // Line Gain
                    SelectMemoryAndReplaceDomain,     // Line Gain (Compensated)
                },
                configureGainRangeAction: LineGain.ConfigureLineGainRange);
            // Created after all the handlers, so the enforcer is in place before RefreshName runs.
            cancelID = this.BuildLocalOwnershipEnforcer();

            RefreshName();
        }

        // ReSharper disable once MemberCanBeMadeStatic.Local
        public override SeverityTraceSource Trace
        {
            get { return firstAddress; }
        }

        /// <summary>
        /// Explicit IOwnable member that forwards to the enforcer.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext
        {
            get { return cancelID.OwnershipContext; }
        }

        public override StringDeviceParameter NameParameter
        {
            get
            {
                var returnValue = GetDeviceParameter<StringDeviceParameter>(AnalogueInputParameterId.Name);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        public override StringDeviceParameter LabelParameter
        {
            get
            {
                var returnValue = GetDeviceParameter<StringDeviceParameter>(AnalogueInputParameterId.Label);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        internal GainDeviceParameter UpdateMemoryAndReplaceDomain
        {
            get
            {
                var returnValue = GetDeviceParameter<GainDeviceParameter>(AnalogueInputParameterId.Gain);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        private CompensatedGainDeviceParameter FindActionAndReplaceDomain
        {
            get
            {
                var returnValue = GetDeviceParameter<CompensatedGainDeviceParameter>(AnalogueInputParameterId.CompensatedGain);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        private SwitchDeviceParameter SplitImageAndReplaceDomain
        {
            get
            {
                var returnValue =
                    GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.Model);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        internal GainDeviceParameter DisablePartitionAndReplaceDomain
        {
            get
            {
                var returnValue = GetDeviceParameter<GainDeviceParameter>(AnalogueInputParameterId.LineGain);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        private CompensatedGainDeviceParameter SelectMemoryAndReplaceDomain
        {
            get
            {
                var returnValue = GetDeviceParameter<CompensatedGainDeviceParameter>(AnalogueInputParameterId.CompensatedLineGain);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        /// <summary>
        /// Chooses the parameter by the current mode, so the result can change between calls when
        /// ModelMode changes.
        /// </summary>
        public ResetGainCompensationDeviceParameter IncreaseBuilderAndReplaceDomain
        {
            get
            {
                // The mode value is read through the base DeviceParameter and cast to
                // AnalogueInputMode; Mic selects Trim and any other mode selects Compensation. The
                // assertion covers only the selected parameter.
                var returnValue = (AnalogueInputMode)((PRIRORA.IODevice.Parameter.DeviceParameter)GetDeviceParameter<AnalogueInputModeDeviceParameter>(
                    AnalogueInputParameterId.ModelMode)).Value == AnalogueInputMode.Mic
                                      ? GetDeviceParameter<ResetGainCompensationDeviceParameter>(
                                          AnalogueInputParameterId.Trim)
                                      : GetDeviceParameter<ResetGainCompensationDeviceParameter>(
                                          AnalogueInputParameterId.Compensation);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        /// <summary>
        /// Applies the same external trim to both handlers, with no trim-mode compensation.
        /// </summary>
        public void ViewViewAndReplaceDomain(IntDeviceParameter captionID)
        {
            PriroraAssert.Assert(captionID != null);
            previousHandler.ConfigureDeviceGainRangeModifiers(trimModeCompensation: null, micTrim: captionID);
            nextAddressAndrootLog.ConfigureDeviceGainRangeModifiers(trimModeCompensation: null, micTrim: captionID);
        }

        public override DomainId? OwnershipDomainId
        {
            // Always Input, as for the compensated input.
            get { return DomainId.Input; }
        }

        /// <summary>
        /// The handlers are disposed only on explicit disposal, while the finally block always runs
        /// the base cleanup; if the read-only handler throws, the enforcer is not disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    logLength.Dispose();
                    cancelID.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Holds the slot so that ReplaceDomain fits Select as a method group; the parameter hides
        /// the field.
        /// </summary>
        private sealed class DriveSettingsDirectoryManager
        {
            public Slot captionID;
            internal MemoryTreeDirectoryManager ReplaceDomain(int captionID)
            {
                return new MemoryTreeDirectoryManager(this.captionID, captionID);
            }
        }
    }
}

/*
 * Defines three channel drivers for one slot: an audio output channel, a compensated analogue
 * input and a digital input. Each can only be built through its static SortToolboxAndReplaceDomain
 * factory, which takes the slot and a count and returns an array of channels numbered from 1. Each
 * factory passes a method of a small slot-holding helper to LINQ, so every element gets its own
 * private constructor call. The digital input adds a level: one domains provider per group, then
 * one channel per entry of RensaviaAudioHelpers.NumbersInPair. Parameter getters look up a device
 * parameter by id and assert that it exists, so the base constructor must create those parameters
 * before the input constructors hand them to GainAdjustmentHandler instances.
 */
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

namespace SB_32_24.Driver
{
    #region Analogue Output
    /// <summary>
    /// Output channel that adds nothing of its own beyond the name, label and trace lookups; it
    /// does not override OwnershipDomainId.
    /// </summary>
    internal sealed class XmlFileTreeDirectoryManager : AudioOutputChannel<AnalogueOutputParameterId>
    {
        /// <summary>
        /// Shared by every instance through Trace; inside SortToolboxAndReplaceDomain the parameter
        /// of the same name hides this field, so there firstAddress means the channel count.
        /// </summary>
        private static readonly SeverityTraceSource firstAddress =
            new SeverityTraceSource("SB_32_24.Driver.AnalogueOutputChannelDriver");
        /// <summary>
        /// Builds channels 1 to firstAddress for the slot; for example a count of 4 yields channels
        /// numbered 1, 2, 3 and 4, and a count of 0 yields an empty array that still passes every
        /// assertion.
        /// </summary>
        public static XmlFileTreeDirectoryManager[] SortToolboxAndReplaceDomain(Slot captionID, ushort firstAddress)
        {
            var settings = new AspectLoaderDirectoryManager { captionID = captionID };
            PriroraAssert.Assert(settings.captionID != null, "slot != null");
            // Select is deferred, so the constructors run only when ToArray enumerates the range.
            var returnValue = Enumerable.Range(start: 1, firstAddress)
                                    .Select(settings.ReplaceDomain)
                                    .ToArray();
            // These checks hold by construction, because Select produces exactly one constructor
            // result per number in the range.
            PriroraAssert.Assert(returnValue.Length == firstAddress, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, channel => channel != null),
                             "returnValue.All(!null)");
            return returnValue;
        }
        
        /// <summary>
        /// The base builder gets one component and the output-from-network style; the channel
        /// number is passed straight through.
        /// </summary>
        private XmlFileTreeDirectoryManager(Slot captionID, int firstAddress) :
            base(new AudioChannelDomainsBuilder(captionID, firstAddress, componentCount: 1, ioStyle: IoStyle.OutputFromTheNetwork))
        {

        }

        /// <summary>
        /// The base constructor must have registered the Name parameter, or the assertion fails on
        /// first access.
        /// </summary>
        public override StringDeviceParameter NameParameter
        {
            get
            {
                var returnValue = GetDeviceParameter<StringDeviceParameter>(AnalogueOutputParameterId.Name);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }
        
        public override StringDeviceParameter LabelParameter
        {
            get
            {
                var returnValue = GetDeviceParameter<StringDeviceParameter>(AnalogueOutputParameterId.Label);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        // ReSharper disable once MemberCanBeMadeStatic.Local
        public override SeverityTraceSource Trace
        {
            get { return firstAddress; }
        }

        /// <summary>
        /// Holds the slot so that ReplaceDomain can be passed to Select as a method group taking
        /// only the channel number; the parameter hides the field, hence this.captionID.
        /// </summary>
        private sealed class AspectLoaderDirectoryManager
        {
            public Slot captionID;
            internal XmlFileTreeDirectoryManager ReplaceDomain(int captionID)
            {
                return new XmlFileTreeDirectoryManager(this.captionID, captionID);
            }
        }
    }
    #endregion Analogue Output

    #region Compensated Input
    /// <summary>
    /// Compensated analogue input whose reported transmitted channel number is shifted by a
    /// settable offset.
    /// </summary>
    internal sealed class ContextDictionaryDirectoryManager : AudioInputChannel<CompensatedAnalogueInputParameterId>, ITransmittedChannel
    {
        private static readonly SeverityTraceSource firstAddress =
            new SeverityTraceSource("SB_32_24.Driver.CompensatedInputChannelDriver");
        /// <summary>
        /// Same numbering as the output factory: channels 1 to firstAddress, one constructor call
        /// each.
        /// </summary>
        public static ContextDictionaryDirectoryManager[] SortToolboxAndReplaceDomain(Slot captionID, ushort firstAddress)
        {
            var settings = new OptionsTokenDirectoryManager { captionID = captionID };
            PriroraAssert.Assert(settings.captionID != null, "slot != null");
            var returnValue = Enumerable.Range(start: 1, firstAddress).Select(settings.ReplaceDomain).ToArray();
            PriroraAssert.Assert(returnValue.Length == firstAddress, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, channel => channel != null),
                             "One or more result entries are null.");
            return returnValue;
        }
        /// <summary>
        /// Gain handlers for the microphone pair (plain and compensated) and the line pair; both
        /// are created in the constructor and later both get the same external trim from
        /// ViewViewAndReplaceDomain.
        /// </summary>
        private readonly GainAdjustmentHandler previousHandler;
        private readonly GainAdjustmentHandler nextAddressAndrootLog;
        /// <summary>
        /// Backing value for CompensatedChannelsOffset; it starts at 0, so until it is set the
        /// channel number equals the base number.
        /// </summary>
        private uint urlEnabled;

        /// <summary>
        /// The order matters here: the gain getters used in the lists call GetDeviceParameter, so
        /// they depend on the base constructor having created the parameters, and RefreshName runs
        /// only after both handlers exist.
        /// </summary>
        private ContextDictionaryDirectoryManager(Slot captionID, int firstAddress) :
            base(new CompensatedAudioChannelDomainsBuilder(captionID, firstAddress, componentCount: 1, ioStyle: IoStyle.InputToTheNetwork))
        {
            // Setup gain adjustment handler
            previousHandler = new GainAdjustmentHandler(
                                       gainValueDeviceParameters: new List<DecibelValueDeviceParameter>
                                       {
                                           UpdateMemoryAndReplaceDomain, // Microphone Gain
                                           FindActionAndReplaceDomain,   // Microphone Gain (Compensated)
                                       },
                                       configureGainRangeAction: MicGain.ConfigureMicGainRange);

            // Only the microphone handler gets the Model switch and the -30 trim-mode
            // compensation; the line handler is left without channel range modifiers.
            previousHandler.ConfigureChannelGainRangeModifiers(SplitImageAndReplaceDomain,
                                                               trimModeCompensation: -30);

            // Line gain uses LineGain.ConfigureLineGainRange, whereas the microphone pair uses
            // MicGain.ConfigureMicGainRange.
            nextAddressAndrootLog = new GainAdjustmentHandler(
                                       gainValueDeviceParameters: new List<DecibelValueDeviceParameter>
                                       {
                                           DisablePartitionAndReplaceDomain, // Line Gain
                                           SelectMemoryAndReplaceDomain,     // Line Gain (Compensated)
                                       },
                                       configureGainRangeAction: LineGain.ConfigureLineGainRange);

            RefreshName();
        }
        public uint CompensatedChannelsOffset
        {
            get { return urlEnabled; }
            set { urlEnabled = value; }
        }

        public override UInt16 RenraTroComponentsChannelNumber
        {
            // The ushort and uint operands are added as uint and then cast back; for example a
            // base of 3 and an offset of 32 give 35, and in an unchecked context any sum above
            // 65535 keeps only its low 16 bits.
            get { return (ushort)(base.RenraTroComponentsChannelNumber + CompensatedChannelsOffset); }
        }

        public override StringDeviceParameter NameParameter
        {
            get
            {
                var returnValue = GetDeviceParameter<StringDeviceParameter>(CompensatedAnalogueInputParameterId.Name);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        public override StringDeviceParameter LabelParameter
        {
            get
            {
                var returnValue = GetDeviceParameter<StringDeviceParameter>(CompensatedAnalogueInputParameterId.Label);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        /// <summary>
        /// Internal so other driver code can reach the plain microphone gain; the compensated and
        /// model getters stay private.
        /// </summary>
        internal GainDeviceParameter UpdateMemoryAndReplaceDomain
        {
            get
            {
                var returnValue =
                    GetDeviceParameter<GainDeviceParameter>(CompensatedAnalogueInputParameterId.Gain);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        private CompensatedGainDeviceParameter FindActionAndReplaceDomain
        {
            get
            {
                var returnValue =
                    GetDeviceParameter<CompensatedGainDeviceParameter>(
                        CompensatedAnalogueInputParameterId.CompensatedGain);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        private SwitchDeviceParameter SplitImageAndReplaceDomain
        {
            get
            {
                var returnValue =
                    GetDeviceParameter<SwitchDeviceParameter>(CompensatedAnalogueInputParameterId.Model);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        internal GainDeviceParameter DisablePartitionAndReplaceDomain
        {
            get
            {
                var returnValue =
                    GetDeviceParameter<GainDeviceParameter>(CompensatedAnalogueInputParameterId.LineGain);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        private CompensatedGainDeviceParameter SelectMemoryAndReplaceDomain
        {
            get
            {
                var returnValue =
                    GetDeviceParameter<CompensatedGainDeviceParameter>(
                        CompensatedAnalogueInputParameterId.CompensatedLineGain);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }
        /// <summary>
        /// Makes the given trim parameter the micTrim modifier for both the microphone and line
        /// handlers, with no trim-mode compensation; null is rejected by the assertion.
        /// </summary>
        public void ViewViewAndReplaceDomain(IntDeviceParameter captionID)
        {
            PriroraAssert.Assert(captionID != null);
            previousHandler.ConfigureDeviceGainRangeModifiers(trimModeCompensation: null, micTrim: captionID);
            nextAddressAndrootLog.ConfigureDeviceGainRangeModifiers(trimModeCompensation: null, micTrim: captionID);
        }

        // ReSharper disable once MemberCanBeMadeStatic.Local
        /// <summary>
        /// Gets the <see cref="PRIRORA.WelveZo.Ownership.DomainId"/> identifying this object as input or output.
        /// Null indicates the parameter is not related to audio routing.
        /// </summary>
        public override Nullable<DomainId> OwnershipDomainId
        {
            // Always Input, regardless of instance state.
            get { return DomainId.Input; }
        }

        // ReSharper disable once MemberCanBeMadeStatic.Local
        public override SeverityTraceSource Trace
        {
            get { return firstAddress; }
        }

        private sealed class OptionsTokenDirectoryManager
        {
            public Slot captionID;
            internal ContextDictionaryDirectoryManager ReplaceDomain(int captionID)
            {
                return new ContextDictionaryDirectoryManager(this.captionID, captionID);
            }
        }
    }

    #endregion Compensated Input

    #region Digital Input
    /// <summary>
    /// Digital input channel whose Number comes from a mono channel calculation, and which enforces
    /// ownership locally through IOwnable.
    /// </summary>
    internal sealed class IconServiceDirectoryManager : AudioInputChannel<DigitalInputParameterId>, ITransmittedChannel, IOwnable
    {
        private static readonly SeverityTraceSource firstAddress =
            new SeverityTraceSource("SB_32_24.Driver.DigitalInputChannelDriver");
        /// <summary>
        /// Explicit interface member, reachable only through an IOwnable reference; it forwards to
        /// the enforcer built in the constructor.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext
        {
            get { return cancelID.OwnershipContext; }
        }

        /// <summary>
        /// Overrides the base number with the value computed once at construction.
        /// </summary>
        public override UInt16 Number
        {
            get { return logPosition; }
        }
        /// <summary>
        /// Builds firstAddress channels in groups, with one provider per group number from 1 to
        /// firstAddress / 2.
        /// </summary>
        public static IconServiceDirectoryManager[] SortToolboxAndReplaceDomain(Slot captionID, ushort firstAddress)
        {
            var settings = new BitmapLoaderDirectoryManager { captionID = captionID };
            PriroraAssert.Assert(settings.captionID != null, "slot != null");
            // The length assertion holds only if the number of entries in NumbersInPair times
            // firstAddress / 2 equals firstAddress. With two entries, a count of 8 gives 4 groups
            // of 2, which is 8; a count of 7 gives 3 groups, which is 6, and the assertion fails.
            var returnValue =
                Enumerable.Range(start: 1, firstAddress / 2)
                    .SelectMany(settings.ReplaceDomain)
                    .ToArray();
            PriroraAssert.Assert(returnValue.Length == firstAddress, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, channel => channel != null),
                             "returnValue.All(!null)");
            return returnValue;
        }

        private readonly UInt16 logPosition;
        private readonly LocalOwnershipEnforcer<DigitalInputParameterId> cancelID;

        /// <summary>
        /// Takes a ready-made per-channel domains provider rather than a slot and number, because
        /// the grouping is done by the helper classes.
        /// </summary>
        private IconServiceDirectoryManager(IProvidesChannelDomains captionID)
            : base(captionID)
        {
            // Uses the index of the first net component; First throws if the base registered no
            // components, although every provider here is built with componentCount 1.
            logPosition =
                RensaviaAudioHelpers.GetMonoChannelNumber(NetIO.Index, NetComponents.First().Index);
            // Built after the base constructor so that the enforcer sees this channel's
            // parameters; it backs IOwnable.OwnershipContext.
            cancelID = this.BuildLocalOwnershipEnforcer();

            RefreshName();
        }

        public override StringDeviceParameter NameParameter
        {
            get
            {
                var returnValue = GetDeviceParameter<StringDeviceParameter>(DigitalInputParameterId.Name);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        public override StringDeviceParameter LabelParameter
        {
            get
            {
                var returnValue = GetDeviceParameter<StringDeviceParameter>(DigitalInputParameterId.Label);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        // ReSharper disable once MemberCanBeMadeStatic.Local
        public override SeverityTraceSource Trace
        {
            get { return firstAddress; }
        }

        // RENSAVIA
        public override DomainId? OwnershipDomainId
        {
            // Unlike the analogue inputs, this channel reports the Personality domain.
            get { return DomainId.Personality; }
        }
        /// <summary>
        /// Turns one group number into a provider for that group, then fans it out into one channel
        /// per NumbersInPair entry.
        /// </summary>
        private sealed class BitmapLoaderDirectoryManager
        {
            public Slot captionID;
            internal IEnumerable<IconServiceDirectoryManager> ReplaceDomain(int captionID)
            {
                var settings =
                    new ServerOptionsDirectoryManager
                    {
                        captionID = new RensaviaAudioChannelDomainsProvider(this.captionID,
                                (uint) captionID,
                                ioStyle: IoStyle.InputToTheNetwork,
                                componentCount: 1)
                    };
                // Returned lazily; the outer SelectMany and ToArray trigger the constructors.
                return RensaviaAudioHelpers.NumbersInPair.Select(settings.ReplaceDomain);
            }
        }
        private sealed class ServerOptionsDirectoryManager
        {
            public RensaviaAudioChannelDomainsProvider captionID;
            internal IconServiceDirectoryManager ReplaceDomain(ushort captionID)
            {
                // Asks the group provider for the provider of one entry, so each channel in a
                // group shares the same group provider.
                return new IconServiceDirectoryManager(this.captionID.GetDomainsProvider(captionID));
            }
        }
    }
    #endregion Digital Input
}

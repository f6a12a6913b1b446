/*
 * Defines three driver classes for audio channels, built on AudioChannel, and each class's static
 * factory makes one instance per number from 1 to the requested count for a single slot. The two
 * input kinds fetch their typed device parameters by parameter id. They group gain and trim under
 * one GainAdjustmentHandler, which is also tied to the pad switch, and Pad10db and level under a
 * second. Assigning a browsing channel through ITransmittedChannel rewrites the name parameter
 * from that channel, or from the channel number when no name comes back. The compensated kind adds
 * a settable offset to its reported channel number and appends " (Comp)" to its name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using SolteRen.Browsing;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SB_32_24;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.UtilsLib;

namespace SB_32_24.Driver
{
    /// <summary>
    /// Input channel built with IoStyle.Device; unlike the compensated input below, it also carries
    /// a local ownership enforcer and a disposable helper, both released in Dispose.
    /// </summary>
    internal sealed class ControlManagerActivityService : AudioChannel<AnalogueInputParameterId>, ITransmittedChannel, IOwnable
    {
        /// <summary>
        /// Browsing channel assigned through ITransmittedChannel; null until then, so the name
        /// falls back to Number.
        /// </summary>
        private Channel pathIDAndcontainerInstance;
        /// <summary>
        /// Groups the gain and trim parameters under the mic gain range setup, using the importer's
        /// thread context provider.
        /// </summary>
        private readonly GainAdjustmentHandler generatorIDAndcontainerInstance;
        /// <summary>
        /// Held only so Dispose can release it; it is created around this channel in the
        /// constructor.
        /// </summary>
        private readonly IDisposable userDataIDAndcontainerInstance;
        /// <summary>
        /// Groups the Pad10db and level parameters under the line gain range setup, with no thread
        /// context provider.
        /// </summary>
        private readonly GainAdjustmentHandler currentPropStoreAndlogCount;
        /// <summary>
        /// Supplies the IOwnable ownership context and is disposed together with the helper above.
        /// </summary>
        private readonly LocalOwnershipEnforcer<AnalogueInputParameterId> reasonAndcontainerInstance;
        /// <summary>
        /// The base constructor runs first and builds the channel's parameter domains, so the
        /// parameter getters used below can resolve; each getter asserts its parameter exists.
        /// </summary>
        private ControlManagerActivityService(Slot categoryHeader, int containerInstance, ResourceImporter logCount)
            : base(new AudioChannelDomainsBuilder(categoryHeader, containerInstance, 1, IoStyle.Device), logCount.ParameterRangeBuilder)
        {
            generatorIDAndcontainerInstance = new GainAdjustmentHandler(
                new List<DecibelValueDeviceParameter> {EnableTemplateAndClonePane, LoadNetworkAndClonePane},
                MicGain.ConfigureMicGainRange, logCount.ThreadContextProvider);
            // Links the pad switch to the gain handler with the value -30f and no further
            // modifier.
            generatorIDAndcontainerInstance.ConfigureChannelGainRangeModifiers(FreeStoreAndClonePane, 
                -30f, null);

            userDataIDAndcontainerInstance = new MicModeAutoReadOnlyHandler<AnalogueInputParameterId>(this);

            currentPropStoreAndlogCount = new GainAdjustmentHandler(
                new List<DecibelValueDeviceParameter> { ToggleOutlineAndClonePane, SortActivityAndClonePane }, LineGain.ConfigureLineGainRange, null);

            reasonAndcontainerInstance = OwnershipExtensions.BuildLocalOwnershipEnforcer(this);

            // Runs last, once the parameters exist; with no browsing channel yet, the name becomes
            // the channel number.
            RefreshName();
        }
        /// <summary>
        /// One trace source shared by every instance and returned by Trace.
        /// </summary>
        private static readonly SeverityTraceSource containerInstance =
            new SeverityTraceSource("SB_32_24.Driver.AnalogueInputChannelDriver");

        /// <summary>
        /// Checks both arguments by assertion before building any channels, then checks the
        /// result's length and that no entry is null.
        /// </summary>
        public static ControlManagerActivityService[] UpdateNodeAndClonePane(ResourceImporter categoryHeader, Slot containerInstance,
            ushort logCount)
        {
            PriroraAssert.Assert(categoryHeader != null, "resources != null");
            PriroraAssert.Assert(containerInstance != null, "slot != null");
            // Numbers start at 1: a count of 3 gives channels 1, 2 and 3, and a count of 0 gives
            // an empty array.
            var retVal = Enumerable.Range(1, logCount).Select(j => new ControlManagerActivityService(containerInstance, j,
                    categoryHeader)).ToArray();
            PriroraAssert.Assert(retVal.Length == logCount, "retVal.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(retVal, j => j != null), "One or more result entries are null.");
            return retVal;
        }

        Channel ITransmittedChannel.BrowsingChannel
        {
            get { return pathIDAndcontainerInstance; }
            // Each assignment refreshes the name at once, so assigning null reverts the name to
            // the channel number.
            set
            {
                pathIDAndcontainerInstance = value;
                RefreshName();
            }
        }

        /// <summary>
        /// Delegates to the enforcer built in the constructor.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext
        {
            get { return reasonAndcontainerInstance.OwnershipContext; }
        }

        private StringDeviceParameter ToggleFileAndClonePane
        {
            get
            {
                var retVal = GetDeviceParameter<StringDeviceParameter>(AnalogueInputParameterId.Name);
                PriroraAssert.Assert(retVal != null);
                return retVal;
            }
        }

        internal GainDeviceParameter EnableTemplateAndClonePane
        {
            get
            {
                var retVal = GetDeviceParameter<GainDeviceParameter>(AnalogueInputParameterId.Gain);
                PriroraAssert.Assert(retVal != null);
                return retVal;
            }
        }

        private CompensatedGainDeviceParameter LoadNetworkAndClonePane
        {
            get
            {
                var retVal = GetDeviceParameter<CompensatedGainDeviceParameter>(AnalogueInputParameterId.Trim);
                PriroraAssert.Assert(retVal != null);
                return retVal;
            }
        }

        private SwitchDeviceParameter FreeStoreAndClonePane
        {
            get
            {
                var retVal = GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.Pad);
                PriroraAssert.Assert(retVal != null);
                return retVal;
            }
        }

        internal GainDeviceParameter ToggleOutlineAndClonePane
        {
            get
            {
                var retVal = GetDeviceParameter<GainDeviceParameter>(AnalogueInputParameterId.Pad10db);
                PriroraAssert.Assert(retVal != null);
                return retVal;
            }
        }

        private CompensatedGainDeviceParameter SortActivityAndClonePane
        {
            get
            {
                var retVal = GetDeviceParameter<CompensatedGainDeviceParameter>(AnalogueInputParameterId.Level);
                PriroraAssert.Assert(retVal != null);
                return retVal;
            }
        }

        /// <summary>
        /// Chooses the compensation reset parameter from the current input mode: MicInput gives the
        /// mic reset, and every other mode gives the line reset.
        /// </summary>
        public ResetGainCompensationDeviceParameter EnablePartitionAndClonePane
        {
            get
            {
                // The input mode parameter's Value is cast to AnalogueInputMode before the
                // comparison; the mode parameter itself is not asserted non-null.
                var retVal =
                    (AnalogueInputMode)
                        GetDeviceParameter<AnalogueInputModeDeviceParameter>(AnalogueInputParameterId.InputMode).Value == AnalogueInputMode.MicInput
                        ? GetDeviceParameter<ResetGainCompensationDeviceParameter>(AnalogueInputParameterId.MicGainCompensationReset)
                        : GetDeviceParameter<ResetGainCompensationDeviceParameter>(AnalogueInputParameterId.LineGainCompensationReset);
                PriroraAssert.Assert(retVal != null);
                return retVal;
            }
        }

        /// <summary>
        /// Writes the computed name into the name parameter through ProcessNativeValue; the getter
        /// already asserts the parameter exists, and the null check guards the call when that
        /// assertion does not stop execution.
        /// </summary>
        public void RefreshName()
        {
            StringDeviceParameter namePortParam = ToggleFileAndClonePane;
            if (namePortParam != null)
            {
                namePortParam.ProcessNativeValue(CopyFunctionAndClonePane());
            }
        }

        private string CopyFunctionAndClonePane()
        {
            // For example, with no name from the browsing channel and Number 5, the result is "5";
            // invariant culture keeps the digits independent of locale.
            string retVal = GenerateNameFromChannel(pathIDAndcontainerInstance) ??
                           Number.ToString(CultureInfo.InvariantCulture);
            PriroraAssert.Assert(!string.IsNullOrEmpty(retVal));
            return retVal;
        }

        /// <summary>
        /// Passes the same integer parameter to both gain handlers as a device-level range
        /// modifier, with null for the first argument.
        /// </summary>
        public void DetachMenuAndClonePane(IntDeviceParameter categoryHeader)
        {
            PriroraAssert.Assert(categoryHeader != null);
            generatorIDAndcontainerInstance.ConfigureDeviceGainRangeModifiers(null, categoryHeader);
            currentPropStoreAndlogCount.ConfigureDeviceGainRangeModifiers(null, categoryHeader);
        }

        public override SeverityTraceSource Trace
        {
            get { return containerInstance; }
        }

        public override PRIRORA.WelveZo.Ownership.DomainId? OwnershipDomainId
        {
            get { return PRIRORA.WelveZo.Ownership.DomainId.Channel; }
        }

        /// <summary>
        /// Helpers are released only on explicit disposal, and the finally block makes the base
        /// disposal run even when a helper throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    userDataIDAndcontainerInstance.Dispose();
                    reasonAndcontainerInstance.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }

    /// <summary>
    /// Output channel built with IoStyle.Network; it adds no parameters or state beyond its trace
    /// source.
    /// </summary>
    internal sealed class MenuServiceActivityService : AudioChannel<AnalogueOutputParameterId>
    {
        private MenuServiceActivityService(Slot categoryHeader, int containerInstance, ParameterRangeBuilder logCount)
            : base(new AudioChannelDomainsBuilder(categoryHeader, containerInstance, 1, IoStyle.Network), logCount)
        {
        }
        private static readonly SeverityTraceSource containerInstance =
            new SeverityTraceSource("SB_32_24.Driver.AnalogueOutputChannelDriver");

        /// <summary>
        /// Unlike the input factories this one makes no assertions, and it reads the importer's
        /// ParameterRangeBuilder once for each channel created.
        /// </summary>
        public static MenuServiceActivityService[] UpdateNodeAndClonePane(ResourceImporter categoryHeader, Slot containerInstance, ushort logCount)
        {
            return Enumerable.Range(1, logCount)
                .Select(j => new MenuServiceActivityService(containerInstance, j, categoryHeader.ParameterRangeBuilder)).ToArray();
        }

        public override SeverityTraceSource Trace
        {
            get { return containerInstance; }
        }
    }

    /// <summary>
    /// Compensated input channel whose parameter wiring matches the first input class, but it has
    /// no ownership enforcer and no Dispose override.
    /// </summary>
    internal sealed class GroupQueueActivityService : AudioChannel<CompensatedAnalogueInputParameterId>, ITransmittedChannel
    {
        private Channel pathIDAndcontainerInstance;
        private readonly GainAdjustmentHandler generatorIDAndcontainerInstance;
        private readonly GainAdjustmentHandler currentPropStoreAndlogCount;
        /// <summary>
        /// Backing field for CompensatedChannelsOffset; it is zero until set, which leaves the
        /// reported channel number unchanged.
        /// </summary>
        private uint activeManagerAndcontainerInstance;
        private GroupQueueActivityService(Slot categoryHeader, int containerInstance, ParameterRangeBuilder logCount)
            : base(new CompensatedAudioChannelDomainsBuilder(categoryHeader, containerInstance, 1, IoStyle.Device), logCount)
        {
            // Same gain and trim grouping as the first input class, but with a null thread context
            // provider.
            generatorIDAndcontainerInstance = new GainAdjustmentHandler(
                new List<DecibelValueDeviceParameter> { EnableTemplateAndClonePane, LoadNetworkAndClonePane },
                MicGain.ConfigureMicGainRange, null);

            // Links the pad switch to the gain handler with the same -30f value as the first input
            // class.
            generatorIDAndcontainerInstance.ConfigureChannelGainRangeModifiers(
                FreeStoreAndClonePane, -30f, null);

            currentPropStoreAndlogCount = new GainAdjustmentHandler(
                new List<DecibelValueDeviceParameter> { ToggleOutlineAndClonePane, SortActivityAndClonePane }, LineGain.ConfigureLineGainRange, null);

            // Sets the initial name, which is the channel number with the compensated suffix.
            RefreshName();
        }
        private static readonly SeverityTraceSource containerInstance =
            new SeverityTraceSource("SB_32_24.Driver.CompensatedInputChannelDriver");

        /// <summary>
        /// Same checked batch creation as the first input factory, passing only the importer's
        /// ParameterRangeBuilder to each channel.
        /// </summary>
        public static GroupQueueActivityService[] UpdateNodeAndClonePane(ResourceImporter categoryHeader, Slot containerInstance, ushort logCount)
        {
            PriroraAssert.Assert(categoryHeader != null, "resources != null");
            PriroraAssert.Assert(containerInstance != null, "slot != null");
            var retVal = Enumerable.Range(1, logCount).Select(j => new GroupQueueActivityService(containerInstance, j,
                    categoryHeader.ParameterRangeBuilder)).ToArray();
            PriroraAssert.Assert(retVal.Length == logCount, "retVal.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(retVal, j => j != null), "One or more result entries are null.");
            return retVal;
        }

        public uint CompensatedChannelsOffset
        {
            get { return activeManagerAndcontainerInstance; }
            set { activeManagerAndcontainerInstance = value; }
        }

        /// <summary>
        /// Adds the offset to the base number: a base of 4 with an offset of 32 reports 36. The sum
        /// is a uint cast to ushort, so in an unchecked context a total above 65535 wraps.
        /// </summary>
        public override ushort RenraTroComponentsChannelNumber
        {
            get { return (ushort) (base.RenraTroComponentsChannelNumber + CompensatedChannelsOffset); }
        }

        private StringDeviceParameter ToggleFileAndClonePane
        {
            get
            {
                var retVal = GetDeviceParameter<StringDeviceParameter>(CompensatedAnalogueInputParameterId.Name);
                PriroraAssert.Assert(retVal != null);
                return retVal;
            }
        }

        internal GainDeviceParameter EnableTemplateAndClonePane
        {
            get
            {
                var retVal = GetDeviceParameter<GainDeviceParameter>(CompensatedAnalogueInputParameterId.Gain);
                PriroraAssert.Assert(retVal != null);
                return retVal;
            }
        }

        private CompensatedGainDeviceParameter LoadNetworkAndClonePane
        {
            get
            {
                var retVal = GetDeviceParameter<CompensatedGainDeviceParameter>(CompensatedAnalogueInputParameterId.Trim);
                PriroraAssert.Assert(retVal != null);
                return retVal;
            }
        }

        private SwitchDeviceParameter FreeStoreAndClonePane
        {
            get
            {
                var retVal = GetDeviceParameter<SwitchDeviceParameter>(CompensatedAnalogueInputParameterId.Pad);
                PriroraAssert.Assert(retVal != null);
                return retVal;
            }
        }

        internal GainDeviceParameter ToggleOutlineAndClonePane
        {
            get
            {
                var retVal = GetDeviceParameter<GainDeviceParameter>(CompensatedAnalogueInputParameterId.Pad10db);
                PriroraAssert.Assert(retVal != null);
                return retVal;
            }
        }

        private CompensatedGainDeviceParameter SortActivityAndClonePane
        {
            get
            {
                var retVal = GetDeviceParameter<CompensatedGainDeviceParameter>(CompensatedAnalogueInputParameterId.Level);
                PriroraAssert.Assert(retVal != null);
                return retVal;
            }
        }
        /// <summary>
        /// As in the first input class, every assignment refreshes the name, including an
        /// assignment of null.
        /// </summary>
        Channel ITransmittedChannel.BrowsingChannel
        {
            get { return pathIDAndcontainerInstance; }
            set
            {
                pathIDAndcontainerInstance = value;
                RefreshName();
            }
        }
        public void RefreshName()
        {
            StringDeviceParameter namePortParam = ToggleFileAndClonePane;
            if (namePortParam != null)
            {
                namePortParam.ProcessNativeValue(CopyFunctionAndClonePane());
            }
        }

        /// <summary>
        /// The suffix is always appended: channel 7 with no browsing name becomes "7 (Comp)", so
        /// the non-empty assertion cannot fail.
        /// </summary>
        private string CopyFunctionAndClonePane()
        {
            StringBuilder retVal = new StringBuilder();
            retVal.Append(GenerateNameFromChannel(pathIDAndcontainerInstance) ??
                           Number.ToString(CultureInfo.InvariantCulture));
            retVal.Append(" (Comp)");
            string result = retVal.ToString();
            PriroraAssert.Assert(!string.IsNullOrEmpty(result));
            return result;
        }

        /// <summary>
        /// Applies the same device-level range modifier to both gain handlers, as the first input
        /// class does.
        /// </summary>
        public void DetachMenuAndClonePane(IntDeviceParameter categoryHeader)
        {
            PriroraAssert.Assert(categoryHeader != null);
            generatorIDAndcontainerInstance.ConfigureDeviceGainRangeModifiers(null, categoryHeader);
            currentPropStoreAndlogCount.ConfigureDeviceGainRangeModifiers(null, categoryHeader);
        }

        public override PRIRORA.WelveZo.Ownership.DomainId? OwnershipDomainId
        {
            get { return PRIRORA.WelveZo.Ownership.DomainId.Channel; }
        }

        /// <summary>
        /// An iterator that yields exactly one element per enumeration, re-fetched each time;
        /// unlike the other getters it does not assert that the parameter exists.
        /// </summary>
        public IEnumerable<LatchingFlagDeviceParameter> CloneOutlineAndClonePane
        {
            get { yield return GetDeviceParameter<LatchingFlagDeviceParameter>(CompensatedAnalogueInputParameterId.DigiTrimErrorFlag); }
        }

        /// <summary>
        /// Returns the shared trace source of the compensated input class.
        /// </summary>
        public override SeverityTraceSource Trace
        {
            get { return containerInstance; }
        }
    }
}

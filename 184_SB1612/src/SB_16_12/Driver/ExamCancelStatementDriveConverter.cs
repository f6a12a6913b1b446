using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.SB_16_12;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;

namespace SB_16_12.Driver
{
    /// <summary>
    /// Concrete type representing a single SB_16_12 analogue input.
    /// </summary>
    /// <preliminary />
    internal sealed class PartitionTypeDriveConverter : AudioInputChannel, ITransmittedChannel, IOwnable, ISnapshottable<AnalogueInputParameterId>
    {
        private IBuildsRenraTroDeviceParameters renraTroDeviceParametersBuilder;
        private SwitchDeviceParameter phantomPowerParameter;
        private AnalogueInputModeDeviceParameter analogueInputModeParameter;
        private SignalOverloadFlagDeviceParameter signalOverloadParameter;
        private LatchingFlagDeviceParameter latchingFlagParameter;
        private ResetGainCompensationDeviceParameter micResetGainCompensationParameter;
        private ResetGainCompensationDeviceParameter lineResetGainCompensationParameter;
        private GainAdjustmentHandler micGainAdjustmentHandler;
        private MicModeAutoReadOnlyHandler micModeAutoReadOnlyHandler;
        private GainAdjustmentHandler lineGainAdjustmentHandler;
        private LocalOwnershipEnforcer localOwnershipEnforcer;
        private EnumeratedParametersCollection<AnalogueInputParameterId> snapshotParameters;
        private StringDeviceParameter defaultNameParameter;
        private StringDeviceParameter nameParameter;
        private GainDeviceParameter micGainParameter;
        private CompensatedGainDeviceParameter micGainCompensationPointParameter;
        private SwitchDeviceParameter padParameter;
        private GainDeviceParameter lineGainParameter;
        private CompensatedGainDeviceParameter lineGainCompensationPointParameter;

        /// <summary>
        /// The trace.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SB_16_12.Driver.AnalogueInputChannelDriver");
        #region -- Constructors -- //---------------------------------------------------------------------
        #region -- Factories -- //---------------------------------------------------------------------
        protected override string ParameterNamePrefix => "SB_16_12.AnalogueInput.";

        /// <summary>
        /// Factory method for instantiating one or more <see cref="T:SB_16_12.Driver.AnalogueInputChannelDriver" /> objects.
        /// </summary>
        /// <param name="slot">Slot that the newly created objects will be installed into.</param>
        /// <param name="index">Zero-based index, within the slot, of the first instance that will be created.</param>
        /// <param name="count">Number of instances to create.  Must be a positive integer.</param>
        /// <returns>An array of <see cref="T:SB_16_12.Driver.AnalogueInputChannelDriver" /> objects.</returns>
        public static PartitionTypeDriveConverter[] CheckBookmarkAndAddCommand(Slot slot, ushort index, ushort count)
        {
            // A null slot is only caught by the assertion here; it is not checked again before
            // each channel is constructed.
            PriroraAssert.Assert(slot != null, "slot != null");
            // Enumerable.Range widens the ushort index and count to int, so index 65535 with count
            // 2 yields channel indices 65535 and 65536 instead of wrapping. A count of zero yields
            // an empty array.
            var returnValue = Enumerable.Range(index, count).Select(channelIndex => new PartitionTypeDriveConverter(slot, channelIndex)).ToArray();
            // Every value from Range produces exactly one channel, so this holds unless the
            // projection is changed to filter.
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, channel => channel != null), "One or more result entries are null.");
            return returnValue;
        }
        #endregion
        #region -- Construction and Destruction -- //---------------------------------------------------------------------
        /// <summary>
        /// Each driver gets a domains builder spanning one channel at its own index, styled as an
        /// analogue input.
        /// </summary>
        private PartitionTypeDriveConverter(Slot slot, int index) : base(new AudioChannelDomainsBuilder(slot, index, 1, RoutingAssignerArgs.IoStyle.AnalogInput))
        {
        }
        #endregion
        #endregion
        #region -- Methods -- //---------------------------------------------------------------------
        /// <inheritdoc />
        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            // This returns whatever the field holds. Nothing in this class assigns it, so callers
            // must allow for null.
            return renraTroDeviceParametersBuilder;
        }
        #endregion
        #region -- Properties -- //---------------------------------------------------------------------
        /// <summary>
        /// Gets the boolean parameter that controls the phantom power state for the receiver microphone.
        /// </summary>
        public BoolDeviceParameter<bool> SortPaneAndAddCommand => phantomPowerParameter;

        /// <summary>
        /// Gets the enum parameter that controls the microphone amplifier mode.
        /// </summary>
        public EnumDeviceParameter<AnalogueInputMode> SearchDirectoryAndAddCommand => analogueInputModeParameter;

        /// <summary>
        /// Returns a parameters collection whose items comprise a snapshot-based store of the parameters managed by this instance, keyed by <see cref="T:SB_16_12.AnalogueInputParameterId" />.
        /// </summary>
        EnumeratedParametersCollection<AnalogueInputParameterId> ISnapshottable<AnalogueInputParameterId>.SnapshotParameters => snapshotParameters;

        /// <summary>
        /// The default Name parameter (<see cref="M:PRIRORA.IODevice.Parameter.DeviceParameter.FetchValue" /> returns <c>null</c>).
        /// </summary>
        public override StringDeviceParameter DefaultNameParameter => defaultNameParameter;

        /// <summary>
        /// Name parameter.
        /// </summary>
        public override StringDeviceParameter NameParameter => nameParameter;

        /// <summary>
        /// Gets the parameter that controls the mic gain level.
        /// </summary>
        internal GainDeviceParameter MicGainParameter
        {
            get => micGainParameter;
            private set
            {
                micGainParameter = value;
            }
        }

        /// <summary>
        /// Gets the parameter that controls the level of mic gain compensation.
        /// </summary>
        private CompensatedGainDeviceParameter MicGainCompensationPointParameter
        {
            get => micGainCompensationPointParameter;
            set
            {
                micGainCompensationPointParameter = value;
            }
        }

        /// <summary>
        /// Gets the boolean parameter that controls the insertion of 20 dB pad at the analogue input pre-amplifier.
        /// </summary>
        private SwitchDeviceParameter PadParameter
        {
            get => padParameter;
            set
            {
                padParameter = value;
            }
        }

        /// <summary>
        /// Gets the parameter that controls the line gain level.
        /// </summary>
        internal GainDeviceParameter LineGainParameter
        {
            get => lineGainParameter;
            private set
            {
                lineGainParameter = value;
            }
        }

        /// <summary>
        /// Gets the parameter that controls the level of line gain compensation.
        /// </summary>
        private CompensatedGainDeviceParameter LineGainCompensationPointParameter
        {
            get => lineGainCompensationPointParameter;
            set
            {
                lineGainCompensationPointParameter = value;
            }
        }

        /// <summary>
        /// Returns either the mic or the line reset gain compensation parameter, depending on the value of <see cref="SearchDirectoryAndAddCommand" />.
        /// </summary>
        public ResetGainCompensationDeviceParameter CloneProcessAndAddCommand
        {
            get
            {
                // Mode value 0 picks the mic reset parameter, and any other value picks the line
                // one. Adding a mode beyond mic and line would route it to the line parameter.
                var reference = analogueInputModeParameter.Value == 0 ? micResetGainCompensationParameter : lineResetGainCompensationParameter;
                // The assertion only reports a null reference; the null is still returned to the
                // caller.
                PriroraAssert.Assert(reference != null);

                return reference;
            }
        }
        #endregion
        #region -- ISnapshottable Implementation -- //---------------------------------------------------------------------
        /// <inheritdoc />
        Dictionary<object, object> ISnapshottable.TakeSnapshot()
        {
            // The snapshot is built from the parameters exposed through SnapshotParameters, keyed
            // by AnalogueInputParameterId.
            return TempestDanteIoDeviceSnapshottingExtensions.TakeSnapshot<AnalogueInputParameterId>(this);
        }

        /// <inheritdoc />
        bool ISnapshottable.ApplySnapshot(Snapshot snapshot)
        {
            // The result of the shared extension is passed straight back, so it decides what
            // failure means.
            return TempestDanteIoDeviceSnapshottingExtensions.ApplySnapshot<AnalogueInputParameterId>(this, snapshot);
        }
        #endregion
        #region -- Shared Analogue Input/Output Driver Functionality -- //---------------------------------------------------------------------
        /// <summary>
        /// The trace source.
        /// </summary>
        public override SeverityTraceSource Trace => trace;

        /// <summary>
        /// Ownership Domain Id
        /// </summary>
        public override DomainId? OwnershipDomainId => DomainId.Dante;

        /// <summary>
        /// With no enforcer, this yields a null context rather than throwing.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext => localOwnershipEnforcer?.OwnershipContext;
        #endregion

        /// <summary>
        /// Associates one or more expected device (hardware) parameters with corresponding, pre-existing, device parameters.
        /// </summary>
        /// <param name="gainRange">The target gain range in decibels.</param>
        public void FindProjectAndAddCommand(IntDeviceParameter gainRange)
        {
            // The gain range is asserted non-null before it is passed to the mic handler and then
            // the line handler.
            PriroraAssert.Assert(gainRange != null);
            // The mic and line handlers get the same gain range, with the first argument set to
            // null.
            micGainAdjustmentHandler.ConfigureDeviceGainRangeModifiers(null, gainRange);
            lineGainAdjustmentHandler.ConfigureDeviceGainRangeModifiers(null, gainRange);
        }

        /// <summary>
        /// Returns the device parameters that control the Mic/Line Mode Auto/Read-Only switches, that are available for this activity channel.
        /// </summary>
        public IEnumerable<BoolDeviceParameter<bool>> EnableProjectAndAddCommand => new BoolDeviceParameter<bool>[] { signalOverloadParameter, latchingFlagParameter };

        /// <summary>
        /// Releases the unmanaged resources used by the object and, optionally, releases the managed resources.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> if both managed and unmanaged resources should be disposed;
        /// <c>false</c> if only unmanaged resources should be disposed.
        /// </param>
        protected sealed override void Dispose(bool disposing)
        {
            // Placing base.Dispose in finally means the base is always disposed, even when a
            // handler's Dispose throws.
            try
            {
                if (disposing)
                {
                    // The handler is disposed before the ownership enforcer. If either field is
                    // null, this throws, and base disposal still runs.
                    micModeAutoReadOnlyHandler.Dispose();
                    localOwnershipEnforcer.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }

    /// <summary>
    /// The constructor argument is discarded, so the attribute carries no data.
    /// </summary>
    internal class AssemblyInfoAttribute : Attribute { public AssemblyInfoAttribute(string str) { } }
}

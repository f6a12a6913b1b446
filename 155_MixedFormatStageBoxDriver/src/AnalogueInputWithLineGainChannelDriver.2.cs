/*
 * Drives one analogue input channel that carries a line gain control, alongside a name, an
 * overload flag and a latched overload flag. The static factory builds one driver per channel
 * number. Each constructor builds a gain adjustment handler and a gain parameter from the same
 * line gain option, and applies the handler to the parameter. It then appends all four parameters
 * to an id-keyed collection and takes the builder and a decorated name from it.
 * ConfigureLineGainRangeModifiers is called later by outside code to attach range modifiers to the
 * handler. Snapshots go through the collection, and Dispose releases the ownership enforcer before
 * the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Snapshotting;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    /// <summary>
    /// Provides a channel driver for an analogue input channel with line gain
    /// </summary>
    /// <remarks>
    /// Should not be constructed anywhere else except within the device driver family creation path(s)
    /// i.e. from within the arity creation within this same driver family
    /// </remarks>
    internal sealed class AnalogueInputWithLineGainChannelDriver : AudioInputChannel, ITransmittedChannel, IOwnable,
                                                                   ISnapshottable<AnalogueInputWithLineGainParameterId>
    {
        #region data

        /// <summary>
        /// Taken from the collection after all four appends and returned unchanged by
        /// GetRenraTroDeviceParametersBuilder.
        /// </summary>
        private readonly IBuildsRenraTroDeviceParameters parameterBuilder;

        private readonly SignalOverloadFlagDeviceParameter overloadParameter;

        private readonly LatchingFlagDeviceParameter latchingOverloadParameter;

        /// <summary>
        /// Built from the stage box line gain option. It adjusts the gain parameter at construction
        /// and later receives range modifiers through ConfigureLineGainRangeModifiers.
        /// </summary>
        private readonly GainAdjustmentHandler lineGainAdjustment;
        /// <summary>
        /// Uses the GainRangeConsumer domain, matching OwnershipDomainId; released in Dispose.
        /// </summary>
        private readonly LocalOwnershipEnforcer ownershipEnforcer;
        private readonly EnumeratedParametersCollection<AnalogueInputWithLineGainParameterId> parameters;

        private readonly StringDeviceParameter defaultNameParameter;
        private readonly StringDeviceParameter nameParameter;

        /// <summary>
        /// Not readonly; it is written by the constructor and by the private setter of
        /// LineGainParameter.
        /// </summary>
        private GainDeviceParameter lineGainParameter;

        /// <summary>
        /// Static, so every driver of this type shares one trace source.
        /// </summary>
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("MixedFormatStageBox.Driver.AnalogueInputWithLineGainChannelDriver");

        #endregion  // data

        #region construct

        private AnalogueInputWithLineGainChannelDriver(Slot slot, int number)
            : base(new AudioChannelDomainsBuilder(slot, number, 1,
                                                  PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.TrueInput))
        {
            // The number shown is the slot's DSP id plus one. DSP id 0 with channel 2 yields
            // "QA_IODev 1 Dev_Analogue InputChannelDriverWithLineGain 2".
            defaultNameParameter = new StringDeviceParameter
                (RenraTroParameterNameAllocator.CreateCurrentParameterNameFor
                     (slot, TempestDanteIoDevice.TempestDanteIoDeviceParameterName.Name, number,
                      TrueTextDirection), 1, 35,
                 string.Format("QA_IODev {0} Dev_Analogue InputChannelDriverWithLineGain {1}", slot.Dsp.Id + 1,
                               number));
            // Combined with the prefix and channel number to give each channel's ownership
            // enforcer its own name.
            const string defaultName = "QA_IODev";

            ownershipEnforcer = new LocalOwnershipEnforcer
                (this, DomainIds.GainRangeConsumer, ParameterNamePrefix.CombineNamePrefix(defaultName, number));

            overloadParameter = new SignalOverloadFlagDeviceParameter();
            latchingOverloadParameter = new LatchingFlagDeviceParameter();
            lineGainAdjustment =
                new GainAdjustmentHandler(PriroraIOModels.MixedFormatStageboxIOModel.MixedFormatLineGainOption);
            // Minimum, maximum and increment all come from the line gain option that the
            // adjustment handler was built from.
            lineGainParameter = new GainDeviceParameter
                (RenraTroParameterNameAllocator.CreateCurrentParameterNameFor
                     (slot, TempestDanteIoDevice.TempestDanteIoDeviceParameterName.PreampGain, number, TrueTextDirection),
                 PriroraIOModels.MixedFormatStageboxIOModel.MixedFormatLineGainOption.MinimumLimit(),
                 PriroraIOModels.MixedFormatStageboxIOModel.MixedFormatLineGainOption.MaximumLimit(), 0,
                 PriroraIOModels.MixedFormatStageboxIOModel.MixedFormatLineGainOption.Increment, 0);
            // The handler is applied before the parameter is appended, so the collection receives
            // the already-adjusted parameter.
            lineGainAdjustment.ApplyTo(lineGainParameter);

            // A new collection per driver, keyed by AnalogueInputWithLineGainParameterId.
            parameters = new EnumeratedParametersCollection<AnalogueInputWithLineGainParameterId>(GetType(), slot,
                                                                                                  number);
            parameters.CreateThenAppendFromIoEnum(AnalogueInputWithLineGainParameterId.NETWORKNAME, defaultNameParameter);
            parameters.CreateThenAppendFromIoEnum(AnalogueInputWithLineGainParameterId.PREAMPMUTE, lineGainParameter);

            parameters.CreateThenAppendFromIoEnum(AnalogueInputWithLineGainParameterId.AESEBULOCK, overloadParameter);
            parameters.CreateThenAppendFromIoEnum(AnalogueInputWithLineGainParameterId.LATCHEDOVERLOAD, latchingOverloadParameter);

            #region parameter setup

            // Taken only after every append above, so the builder comes from the full set of four
            // parameters.
            parameterBuilder = parameters.TakeBuilderFromParameters();

            nameParameter = defaultNameParameter.DecorateWith();

            #endregion  // parameter setup
        }

        #endregion  // construct

        #region operationpublic

        /// <summary>
        /// Builds count consecutive channels from startValue: startValue 1 and count 4 give
        /// channels 1 to 4, and count 0 gives an empty array.
        /// </summary>
        public static AnalogueInputWithLineGainChannelDriver[] OpenAnalogueInpLineGain
            (Slot slot, ushort count, ushort startValue = 1)
        {
            return Enumerable.Range(startValue, count)
                             .Select(i => new AnalogueInputWithLineGainChannelDriver(slot, i)).ToArray();
        }

        /// <summary>
        /// Internal read access to the line gain parameter; the setter is private.
        /// </summary>
        internal GainDeviceParameter LineGainParameter
        {
            get => lineGainParameter; private set => lineGainParameter = value;
        }

        /// <summary>
        /// Passes null as the first argument and the caller's option parameter as the second, so
        /// the range modifiers are set up after construction rather than inside it.
        /// </summary>
        public void ConfigureLineGainRangeModifiers(IntDeviceParameter optionParameter)
        {
            lineGainAdjustment.ConfigureDeviceGainRangeModifiers(null, optionParameter);
        }

        #endregion  // operationpublic

        #region queryprotected

        protected override string ParameterNamePrefix => "MixedFormatStageBox.AnalogueInputWithLine.";

        #endregion  // queryprotected

        #region queryinterface

        #region from IDevSubobject

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return parameterBuilder;
        }

        #endregion  // from IDevSubobject

        #region from ISnapshottable

        EnumeratedParametersCollection<AnalogueInputWithLineGainParameterId> ISnapshottable<
            AnalogueInputWithLineGainParameterId>.SnapshotParameters => parameters;

        /// <summary>
        /// Casts to the generic interface so the shared extension works through SnapshotParameters.
        /// </summary>
        Dictionary<object, object> ISnapshottable.TakeSnapshot()
        {
            return TempestDanteIoDeviceSnapshottingExtensions.TakeSnapshot(
                (ISnapshottable<AnalogueInputWithLineGainParameterId>) this);
        }

        bool ISnapshottable.ApplySnapshot(Snapshot snapshot)
        {
            return TempestDanteIoDeviceSnapshottingExtensions.ApplySnapshot(
                (ISnapshottable<AnalogueInputWithLineGainParameterId>) this, snapshot);
        }

        #endregion  // from ISnapshottable

        public override StringDeviceParameter DefaultNameParameter => defaultNameParameter;

        public override StringDeviceParameter NameParameter => nameParameter;

        /// <summary>
        /// Returns a new two-element array on each read: the overload flag, then the latched flag.
        /// </summary>
        public System.Collections.Generic.IEnumerable<BoolDeviceParameter<bool>> StateParameters =>
            new BoolDeviceParameter<bool>[] {overloadParameter, latchingOverloadParameter};

        #endregion  // queryinterface

        #region queryprivate

        public override SeverityTraceSource Trace => trace;

        #region from IOwnable

        IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer.OwnershipContext;

        #endregion  // from IOwnable

        #region from IOwning

        public override DomainId? OwnershipDomainId => DomainIds.GainRangeConsumer;

        #endregion  // from IOwning

        #region from SIOObject

        /// <summary>
        /// Releases the enforcer only on an explicit dispose; the finally block still runs the base
        /// dispose if that release throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    ownershipEnforcer.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion  // from SIOObject

        #endregion  // queryprivate
    }
}

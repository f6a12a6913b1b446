/*
 * Drives one analogue input channel with a mic preamp. It exposes input mode, name, mic gain, pad
 * and two overload flags as device parameters. The constructor builds the mic gain parameter and
 * its adjustment handler from the same mic gain option. It appends all six parameters to an
 * id-keyed collection, then watches the input mode parameter so that a handler runs on each
 * change. After that it takes the builder and a decorated name. Dispose first releases the input
 * mode watch and then the ownership enforcer, before the base class disposes.
 * ConfigureMicGainRangeModifiers attaches range modifiers to the handler after construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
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
    /// Provides a channel driver for an analogue input channel with mic preamp
    /// </summary>
    /// <remarks>
    /// Should not be constructed anywhere else except within the device driver family creation path(s)
    /// i.e. from within the arity creation within this same driver family
    /// </remarks>
    internal sealed class AnalogueInputWithMicChannelDriver : AudioInputChannel, ITransmittedChannel,
                                                              IOwnable, ISnapshottable<
                                                                  AnalogueInputWithMicParameterId>
    {
        #region data

        /// <summary>
        /// Taken from the collection once all six parameters are appended and returned unchanged by
        /// GetRenraTroDeviceParametersBuilder.
        /// </summary>
        private readonly IBuildsRenraTroDeviceParameters parameterBuilder;

        /// <summary>
        /// Input mode parameter; the constructor watches it for changes through inputModeWatch.
        /// </summary>
        private readonly AnalogueInputModeDeviceParameter inputParameter;

        private readonly SignalOverloadFlagDeviceParameter overloadParameter;

        private readonly LatchingFlagDeviceParameter latchingOverloadParameter;

        /// <summary>
        /// Built from the mic gain option. It adjusts the gain parameter at construction and
        /// receives range modifiers through ConfigureMicGainRangeModifiers.
        /// </summary>
        private readonly GainAdjustmentHandler micGainAdjustment;

        /// <summary>
        /// Handle returned when the input mode watch is registered; Dispose releases it before the
        /// ownership enforcer.
        /// </summary>
        private readonly IDisposable inputModeWatch;
        /// <summary>
        /// Uses the GainRangeConsumer domain reported by OwnershipDomainId.
        /// </summary>
        private readonly LocalOwnershipEnforcer ownershipEnforcer;
        private readonly EnumeratedParametersCollection<AnalogueInputWithMicParameterId> parameters;

        private readonly StringDeviceParameter defaultNameParameter;
        private readonly StringDeviceParameter nameParameter;

        /// <summary>
        /// Not readonly; it is written by the constructor and by the private setter of
        /// MicGainParameter.
        /// </summary>
        private GainDeviceParameter micGainParameter;

        /// <summary>
        /// Not readonly; it is written by the constructor and reachable through the private
        /// PadParameter property.
        /// </summary>
        private SwitchDeviceParameter padParameter;

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("MixedFormatStageBox.Driver.AnalogueInputWithMicChannelDriver");

        #endregion  // data

        #region construct

        private AnalogueInputWithMicChannelDriver(Slot slot, int number)
            : base(new AudioChannelDomainsBuilder(slot, number, 1,
                                                  PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.TrueInput))
        {
            // Name accepts 1 to 35 characters; DSP id 1 and channel 5 give "QA_IODev 2
            // Dev_Analogue In 5".
            defaultNameParameter = new StringDeviceParameter
                (RenraTroParameterNameAllocator.CreateCurrentParameterNameFor
                     (slot, TempestDanteIoDevice.TempestDanteIoDeviceParameterName.Name, number,
                      TrueTextDirection), 1, 35,
                 string.Format("QA_IODev {0} Dev_Analogue In {1}", slot.Dsp.Id + 1,
                               number));
            // Combined with the prefix and channel number to name each channel's ownership
            // enforcer.
            const string defaultName = "QA_IODev";

            ownershipEnforcer = new LocalOwnershipEnforcer
                (this, DomainIds.GainRangeConsumer, ParameterNamePrefix.CombineNamePrefix(defaultName, number));

            inputParameter = new AnalogueInputModeDeviceParameter();
            overloadParameter = new SignalOverloadFlagDeviceParameter();
            latchingOverloadParameter = new LatchingFlagDeviceParameter();
            micGainAdjustment =
                new GainAdjustmentHandler(PriroraIOModels.MixedFormatStageboxIOModel.MixedFormatMicGainOption);
            // Minimum, maximum and increment come from the same mic gain option that the
            // adjustment handler uses.
            micGainParameter = new GainDeviceParameter
                (RenraTroParameterNameAllocator.CreateCurrentParameterNameFor
                     (slot, TempestDanteIoDevice.TempestDanteIoDeviceParameterName.PreampGain, number,
                      TrueTextDirection),
                 PriroraIOModels.MixedFormatStageboxIOModel.MixedFormatMicGainOption.MinimumLimit(),
                 PriroraIOModels.MixedFormatStageboxIOModel.MixedFormatMicGainOption.MaximumLimit(), 0,
                 PriroraIOModels.MixedFormatStageboxIOModel.MixedFormatMicGainOption.Increment, 0);
            // Applied before the gain parameter is appended, so the collection receives the
            // adjusted parameter.
            micGainAdjustment.ApplyTo(micGainParameter);
            // The pad switch is named from the slot, the Pad parameter name and the channel
            // number.
            padParameter = new SwitchDeviceParameter
                (RenraTroParameterNameAllocator.CreateCurrentParameterNameFor
                     (slot, TempestDanteIoDevice.TempestDanteIoDeviceParameterName.Pad, number, TrueTextDirection));

            // A new collection per driver, keyed by AnalogueInputWithMicParameterId.
            parameters = new EnumeratedParametersCollection<AnalogueInputWithMicParameterId>(GetType(), slot, number);
            parameters.CreateThenAppendFromIoEnum(AnalogueInputWithMicParameterId.INPUTSELECT, inputParameter);
            parameters.CreateThenAppendFromIoEnum(AnalogueInputWithMicParameterId.NETWORKNAME, defaultNameParameter);
            parameters.CreateThenAppendFromIoEnum(AnalogueInputWithMicParameterId.GAIN, micGainParameter);
            parameters.CreateThenAppendFromIoEnum(AnalogueInputWithMicParameterId.PAD, padParameter);

            parameters.CreateThenAppendFromIoEnum(AnalogueInputWithMicParameterId.AESEBULOCK, overloadParameter);
            parameters.CreateThenAppendFromIoEnum(AnalogueInputWithMicParameterId.LATCHEDOVERLOAD, latchingOverloadParameter);

            #region parameter setup

            // The watch on input mode changes is registered after every parameter exists,
            // including the gain parameter. The handle is kept so that Dispose can release it.
            inputModeWatch = OnParameterChanged(inputParameter, OnUpdateGainParameterEnablementFromSourceParameter);

            // Taken only after every append, so the builder sees all six parameters.
            parameterBuilder = parameters.TakeBuilderFromParameters();

            nameParameter = defaultNameParameter.DecorateWith();

            #endregion  // parameter setup
        }

        #endregion  // construct

        #region operationpublic

        /// <summary>
        /// Builds count consecutive channels from startValue: startValue 5 and count 3 give
        /// channels 5, 6 and 7, and count 0 gives an empty array.
        /// </summary>
        public static AnalogueInputWithMicChannelDriver[] OpenAnalogueInpWithMic
            (Slot slot, ushort count, ushort startValue = 1)
        {
            return Enumerable.Range(startValue, count).Select(i => new AnalogueInputWithMicChannelDriver(slot, i))
                             .ToArray();
        }

        /// <summary>
        /// Internal read access to the mic gain parameter; the setter is private.
        /// </summary>
        internal GainDeviceParameter MicGainParameter
        {
            get => micGainParameter; private set => micGainParameter = value;
        }

        private SwitchDeviceParameter PadParameter
        {
            get => padParameter; set => padParameter = value;
        }

        /// <summary>
        /// Passes null as the first argument and the caller's option parameter as the second. Range
        /// modifiers are therefore attached by outside code after construction.
        /// </summary>
        public void ConfigureMicGainRangeModifiers(IntDeviceParameter optionParameter)
        {
            micGainAdjustment.ConfigureDeviceGainRangeModifiers(null, optionParameter);
        }

        #endregion  // operationpublic

        #region queryprotected

        protected override string ParameterNamePrefix => "MixedFormatStageBox.AnalogueInputWithMic.";

        #endregion  // queryprotected

        #region queryinterface

        #region from IDevSubobject

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return parameterBuilder;
        }

        #endregion  // from IDevSubobject

        #region from ISnapshottable

        EnumeratedParametersCollection<AnalogueInputWithMicParameterId> ISnapshottable<
            AnalogueInputWithMicParameterId>.SnapshotParameters => parameters;

        /// <summary>
        /// Casts to the generic interface so the shared extension reads the parameters through
        /// SnapshotParameters.
        /// </summary>
        Dictionary<object, object> ISnapshottable.TakeSnapshot()
        {
            return TempestDanteIoDeviceSnapshottingExtensions.TakeSnapshot(
                (ISnapshottable<AnalogueInputWithMicParameterId>) this);
        }

        bool ISnapshottable.ApplySnapshot(Snapshot snapshot)
        {
            return TempestDanteIoDeviceSnapshottingExtensions.ApplySnapshot(
                (ISnapshottable<AnalogueInputWithMicParameterId>) this, snapshot);
        }

        #endregion  // from ISnapshottable

        public override StringDeviceParameter DefaultNameParameter => defaultNameParameter;

        public override StringDeviceParameter NameParameter => nameParameter;

        /// <summary>
        /// Returns a new array on each read: the overload flag first, then the latched flag.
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
        /// On an explicit dispose, the input mode watch is released before the enforcer. The
        /// finally block still runs the base dispose if either release throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    inputModeWatch.Dispose();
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

/*
 * Drives one analogue input channel of a slot, exposing a name, an overload flag and a latched
 * overload flag as device parameters. The static factory builds one driver per channel number.
 * Each constructor creates its parameters and appends them to a collection keyed by
 * AnalogueInputParameterId. It then takes the parameter builder and a decorated name parameter.
 * That same collection backs snapshot capture and restore. A local ownership enforcer ties the
 * channel to the GainRangeConsumer domain until Dispose releases it.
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
    /// Provides a channel driver for an analogue input channel
    /// </summary>
    /// <remarks>
    /// Should not be constructed anywhere else except within the device driver family creation path(s)
    /// i.e. from within the arity creation within this same driver family
    /// </remarks>
    internal sealed class AnalogueInputChannelDriver : AudioInputChannel, ITransmittedChannel, IOwnable,
                                                       ISnapshottable<AnalogueInputParameterId>
    {
        #region data

        /// <summary>
        /// Taken from the parameter collection after every append in the constructor and handed
        /// back unchanged by GetRenraTroDeviceParametersBuilder.
        /// </summary>
        private readonly IBuildsRenraTroDeviceParameters parameterBuilder;

        private readonly SignalOverloadFlagDeviceParameter overloadParameter;

        private readonly LatchingFlagDeviceParameter latchingOverloadParameter;

        /// <summary>
        /// Created with this instance and the GainRangeConsumer domain, the same domain
        /// OwnershipDomainId reports; it is released in Dispose.
        /// </summary>
        private readonly LocalOwnershipEnforcer ownershipEnforcer;
        /// <summary>
        /// One collection feeds both the parameter builder and the snapshot methods, so what is
        /// snapshotted is what was appended here.
        /// </summary>
        private readonly EnumeratedParametersCollection<AnalogueInputParameterId> parameters;

        private readonly StringDeviceParameter defaultNameParameter;
        /// <summary>
        /// Produced once from the default name parameter at construction and exposed through
        /// NameParameter.
        /// </summary>
        private readonly StringDeviceParameter nameParameter;

        /// <summary>
        /// Static, so every driver of this type writes to one shared trace source.
        /// </summary>
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("MixedFormatStageBox.Driver.AnalogueInputChannelDriver");

        #endregion  // data

        #region construct

        private AnalogueInputChannelDriver(Slot slot, int number)
            : base(new AudioChannelDomainsBuilder(slot, number, 1,
                                                  PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.TrueInput))
        {
            // Name parameter accepts 1 to 35 characters; the default text uses the slot's DSP id
            // plus one, so DSP id 0 with channel 3 yields "QA_IODev 1 Dev_Analogue Input 3".
            defaultNameParameter = new StringDeviceParameter
                (RenraTroParameterNameAllocator.CreateCurrentParameterNameFor
                     (slot, TempestDanteIoDevice.TempestDanteIoDeviceParameterName.Name, number, TrueTextDirection), 1, 35,
                 string.Format("QA_IODev {0} Dev_Analogue Input {1}", slot.Dsp.Id + 1, number));
            // Base text for the ownership enforcer name, combined below with the prefix and
            // channel number so each channel gets its own name.
            const string defaultName = "QA_IODev";

            ownershipEnforcer = new LocalOwnershipEnforcer
                (this, DomainIds.GainRangeConsumer, ParameterNamePrefix.CombineNamePrefix(defaultName, number));

            overloadParameter = new SignalOverloadFlagDeviceParameter();
            latchingOverloadParameter = new LatchingFlagDeviceParameter();

            // A new collection per driver, given this type, the slot and the channel number.
            parameters = new EnumeratedParametersCollection<AnalogueInputParameterId>(GetType(), slot, number);

            parameters.CreateThenAppendFromIoEnum(AnalogueInputParameterId.NETWORKNAME, defaultNameParameter);

            parameters.CreateThenAppendFromIoEnum(AnalogueInputParameterId.AESEBULOCK, overloadParameter);
            parameters.CreateThenAppendFromIoEnum(AnalogueInputParameterId.LATCHEDOVERLOAD, latchingOverloadParameter);

            #region parameter setup

            // Taken only after all three parameters are appended, so the builder is taken from the
            // complete collection.
            parameterBuilder = parameters.TakeBuilderFromParameters();

            nameParameter = defaultNameParameter.DecorateWith();

            #endregion  // parameter setup
        }

        #endregion  // construct

        #region operationpublic

        /// <summary>
        /// Builds count consecutive channels starting at startValue: startValue 3 and count 2 give
        /// channels 3 and 4, and count 0 gives an empty array. Both arguments are ushort, so the
        /// range cannot exceed int.
        /// </summary>
        public static AnalogueInputChannelDriver[] OpenAnalogueInp
            (Slot slot, ushort count, ushort startValue = 1)
        {
            return Enumerable.Range(startValue, count).Select(i => new AnalogueInputChannelDriver(slot, i)).ToArray();
        }

        #endregion  // operationpublic

        #region queryprotected

        /// <summary>
        /// Also read in the constructor to name the ownership enforcer; as a sealed constant
        /// override it yields this text even during construction.
        /// </summary>
        protected override string ParameterNamePrefix => "MixedFormatStageBox.AnalogueInput.";

        #endregion  // queryprotected

        #region queryinterface

        #region from IDevSubobject

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return parameterBuilder;
        }

        #endregion  // from IDevSubobject

        #region from ISnapshottable

        EnumeratedParametersCollection<AnalogueInputParameterId> ISnapshottable<
            AnalogueInputParameterId>.SnapshotParameters => parameters;

        /// <summary>
        /// Casts to the generic interface so the shared extension reads the parameters through
        /// SnapshotParameters.
        /// </summary>
        Dictionary<object, object> ISnapshottable.TakeSnapshot()
        {
            return TempestDanteIoDeviceSnapshottingExtensions.TakeSnapshot(
                (ISnapshottable<AnalogueInputParameterId>) this);
        }

        /// <summary>
        /// Restores through the same collection that TakeSnapshot reads, and returns the
        /// extension's result unchanged.
        /// </summary>
        bool ISnapshottable.ApplySnapshot(Snapshot snapshot)
        {
            return TempestDanteIoDeviceSnapshottingExtensions.ApplySnapshot(
                (ISnapshottable<AnalogueInputParameterId>) this, snapshot);
        }

        #endregion  // from ISnapshottable

        public override StringDeviceParameter DefaultNameParameter => defaultNameParameter;

        public override StringDeviceParameter NameParameter => nameParameter;

        /// <summary>
        /// Builds a new two-element array on every read, with the overload flag first and the
        /// latched flag second.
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
        /// Releases the ownership enforcer only on an explicit dispose; the finally block still
        /// runs the base dispose if that release throws.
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

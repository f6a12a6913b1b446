/*
 * Represents one mono digital input audio channel, with each channel created as one member of a
 * pair. Create walks count / 2 consecutive structure indices, builds an input domains provider for
 * each index, and produces one driver per entry in RensaviaAudioHelpers.NumbersInPair. Each driver
 * works out its mono channel Number once, in the constructor, from its IO index and its first
 * component index. The channel reports the InputChannels ownership domain and exposes its
 * ownership context, parameters and name parameters through fields. The non-generic snapshot
 * members forward to the generic helpers typed with DigitalInputParameterId.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SB_32_24;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.IO;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;
using StringDeviceParameter = PRIRORA.TempestDante.IODevice.Control.StringDeviceParameter;

namespace SB_32_24.Driver
{
    internal sealed class DigitalInputChannelDriver : AudioInputChannel, ITransmittedChannel, IOwnable, ISnapshottable<DigitalInputParameterId>, ISnapshottable
    {
        private IBuildsRenraTroDeviceParameters _parametersBuilder;
        /// <summary>
        /// When this is null, the IOwnable ownership context is also null.
        /// </summary>
        private LocalOwnershipEnforcer _ownership;
        private EnumeratedParametersCollection<DigitalInputParameterId> _parameters;
        /// <summary>
        /// Set once in the constructor and returned unchanged by Number.
        /// </summary>
        private readonly ushort _number;
        private StringDeviceParameter _defaultNameParameter;
        private StringDeviceParameter _nameParameter;

        private DigitalInputChannelDriver(IProvidesChannelDomains domains)
            : base(domains)
        {
            // NetIO and NetComponents come from the base class built from domains, so this has to
            // run after the base constructor. Enumerable.First throws if the channel has no
            // components.
            _number = RensaviaAudioHelpers.GetMonoChannelNumber(NetIO.Index, NetComponents.First().Index);
        }

        private static readonly SeverityTraceSource _trace =
            new SeverityTraceSource("SB_32_24.Driver.DigitalInputChannelDriver");

        public static DigitalInputChannelDriver[] Create(Slot slot, ushort structureIndex, ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");
            // Example: structureIndex 4 and count 8 give structure indices 4 to 7. Each index gets
            // one domains provider, and each provider yields one driver per NumbersInPair entry,
            // so two entries per pair give 8 drivers.
            var returnValue =
                Enumerable.Range(structureIndex, count / 2)
                    .SelectMany(tIndex =>
                    {
                        var domainsProvider = new RensaviaAudioChannelDomainsProvider(slot, (uint)tIndex, IoStyle.Input, 1u);
                        return RensaviaAudioHelpers.NumbersInPair
                            .Select(channel => new DigitalInputChannelDriver(domainsProvider.GetDomainsProvider(channel)));
                    })
                    .ToArray();
            // The assertion holds only when (count / 2) times the number of NumbersInPair entries
            // equals count. With two entries per pair, a count of 7 gives 3 indices and 6 drivers,
            // and the assertion fails.
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, iio => iio != null), "returnValue.All(!null)");
            return returnValue;
        }

        public override ushort Number
        {
            get
            {
                return _number;
            }
        }

        public override StringDeviceParameter DefaultNameParameter
        {
            get
            {
                return this._defaultNameParameter;
            }
        }

        public override StringDeviceParameter NameParameter
        {
            get
            {
                return this._nameParameter;
            }
        }

        public override SeverityTraceSource Trace
        {
            get
            {
                return DigitalInputChannelDriver._trace;
            }
        }

        /// <summary>
        /// Places every input channel in the InputChannels ownership domain, whatever its number.
        /// </summary>
        public override PRIRORA.WelveZo.Ownership.DomainId? OwnershipDomainId
        {
            get
            {
                return PRIRORA.WelveZo.Ownership.DomainId.InputChannels;
            }
        }

        IOwnershipContext IOwnable.OwnershipContext
        {
            get
            {
                return this._ownership?.OwnershipContext;
            }
        }

        EnumeratedParametersCollection<DigitalInputParameterId> ISnapshottable<DigitalInputParameterId>.
            SnapshotParameters
        {
            get
            {
                return this._parameters;
            }
        }

        protected override string ParameterNamePrefix
        {
            get
            {
                return "SB_32_24.DigitalInput.";
            }
        }

        /// <summary>
        /// These explicit members fix the parameter-id type to DigitalInputParameterId, so a caller
        /// holding only ISnapshottable gets this channel's parameter set.
        /// </summary>
        Dictionary<object, object> ISnapshottable.TakeSnapshot()
        {
            return this.TakeSnapshot<DigitalInputParameterId>();
        }

        bool ISnapshottable.ApplySnapshot(PRIRORA.IODevice.Snapshotting.Snapshot snapshot)
        {
            return this.ApplySnapshot<DigitalInputParameterId>(snapshot);
        }

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return this._parametersBuilder;
        }
    }
}

/*
 * Represents one mono digital output audio channel, built in pairs. It mirrors the input channel
 * driver but has no ownership enforcer and implements no IOwnable. Create takes count / 2
 * structure indices starting at structureIndex, makes an output domains provider for each, and
 * yields a driver for each entry in RensaviaAudioHelpers.NumbersInPair. The constructor computes
 * the channel Number from the IO index and the first component index. Snapshot calls through
 * ISnapshottable forward to the generic helpers typed with DigitalOutputParameterId.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SB_32_24;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;
using StringDeviceParameter = PRIRORA.TempestDante.IODevice.Control.StringDeviceParameter;
using PRIRORA.TalbeVik.IO;

namespace SB_32_24.Driver
{
    internal sealed class DigitalOutputChannelDriver : AudioOutputChannel, ISnapshottable<DigitalOutputParameterId>, ISnapshottable
    {
        private IBuildsRenraTroDeviceParameters _parametersBuilder;
        private EnumeratedParametersCollection<DigitalOutputParameterId> _parameters;
        /// <summary>
        /// Computed once in the constructor and reported by Number.
        /// </summary>
        private readonly ushort _number;
        private StringDeviceParameter _defaultNameParameter;
        private StringDeviceParameter _nameParameter;

        private DigitalOutputChannelDriver(IProvidesChannelDomains domains)
            : base(domains)
        {
            // This depends on NetIO and NetComponents, which the base constructor sets up from
            // domains. It throws if there are no components, because First is used.
            _number = RensaviaAudioHelpers.GetMonoChannelNumber(NetIO.Index, NetComponents.First().Index);
        }

        private static readonly SeverityTraceSource _trace =
            new SeverityTraceSource("SB_32_24.Driver.DigitalOutputChannelDriver");

        public static DigitalOutputChannelDriver[] Create(Slot slot, ushort structureIndex, ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");
            // Example: structureIndex 0 and count 4 give indices 0 and 1, and with two
            // NumbersInPair entries each index yields 2 drivers, 4 in all.
            var returnValue =
                Enumerable.Range(structureIndex, count / 2)
                    .SelectMany(tIndex =>
                    {
                        var domainsProvider = new RensaviaAudioChannelDomainsProvider(slot, (uint)tIndex, IoStyle.Output, 1u);
                        return RensaviaAudioHelpers.NumbersInPair
                            .Select(channel => new DigitalOutputChannelDriver(domainsProvider.GetDomainsProvider(channel)));
                    })
                    .ToArray();
            // An odd count cannot meet this check when each pair has two entries, because count /
            // 2 rounds down; for example, count 5 gives 2 indices and 4 drivers.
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
                return DigitalOutputChannelDriver._trace;
            }
        }

        EnumeratedParametersCollection<DigitalOutputParameterId> ISnapshottable<DigitalOutputParameterId>.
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
                return "SB_32_24.DigitalOutput.";
            }
        }

        /// <summary>
        /// Forwarding with DigitalOutputParameterId lets callers that know only the non-generic
        /// interface snapshot and restore this channel's output parameters.
        /// </summary>
        Dictionary<object, object> ISnapshottable.TakeSnapshot()
        {
            return this.TakeSnapshot<DigitalOutputParameterId>();
        }

        bool ISnapshottable.ApplySnapshot(PRIRORA.IODevice.Snapshotting.Snapshot snapshot)
        {
            return this.ApplySnapshot<DigitalOutputParameterId>(snapshot);
        }

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return this._parametersBuilder;
        }
    }
}

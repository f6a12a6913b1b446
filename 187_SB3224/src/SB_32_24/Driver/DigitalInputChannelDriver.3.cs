using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice.Control;
using PRIRORA.SB_32_24;
using PRIRORA.TalbeVik.IO;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace SB_32_24.Driver
{
    /// <summary>
    /// Digital (RENSAVIA) input channel of one slot. Channels are built only in pairs by
    /// CreateAndInitialise, one per entry of RensaviaAudioHelpers.NumbersInPair, and each reports its
    /// ownership context and takes part in snapshots.
    /// </summary>
    internal sealed class DigitalInputChannelDriver : AudioInputChannel, ITransmittedChannel, IOwnable, ISnapshottable<DigitalInputParameterId>
    {
        /// <summary>
        /// Not assigned in the shown code, so the builder returned for control mon nodes may be
        /// null.
        /// </summary>
        private IBuildsRenraTroDeviceParameters _renraTroDeviceParameters;

        /// <summary>
        /// ownership enforcer of the node instance
        /// </summary>
        private LocalOwnershipEnforcer _nodeInstance;

        /// <summary>
        /// snapshottable parameters backing field
        /// </summary>
        private EnumeratedParametersCollection<DigitalInputParameterId> _snapshotParameters;

        /// <summary>
        /// number property backing field
        /// </summary>
        private readonly ushort _number;

        /// <summary>
        /// name parameter backing field
        /// </summary>
        private StringDeviceParameter _nameParameter;

        /// <summary>
        /// label parameter backing field
        /// </summary>
        private StringDeviceParameter _labelParameter;

        /// <summary>
        /// logging source
        /// </summary>
        private static readonly SeverityTraceSource _log = new SeverityTraceSource("SB_32_24.Driver.DigitalInputChannelDriver");

        /// <summary>
        /// Initializes a new instance of the DigitalInputChannelDriver class.
        /// </summary>
        /// <param name="domainsProvider">domains provider</param>
        private DigitalInputChannelDriver(IProvidesChannelDomains domainsProvider)
            :
            base(domainsProvider)
        {
            // Computed once from the net IO index and the index of the first net component. This
            // needs the base constructor to have set NetIO and NetComponents already, and
            // NetComponents must not be empty or First throws.
            _number = RensaviaAudioHelpers.GetMonoChannelNumber(NetIO.Index, this.NetComponents.First().Index);
        }

        /// <summary>
        /// Creates count input channels for the slot, starting at RENSAVIA number offset. The count is
        /// halved with integer division, so an odd count yields one channel fewer and trips the
        /// length assertion. A count of zero returns an empty array.
        /// </summary>
        public static DigitalInputChannelDriver[] CreateAndInitialise(Slot slot, ushort offset, ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");

            // Each RENSAVIA number from offset to offset + count/2 - 1 gives one pair. For example,
            // offset 4 and count 6 use RENSAVIA numbers 4, 5 and 6, giving six channels.
            var result =
                Enumerable.Range(offset, count / 2)
                          .SelectMany(i => MakeCollectionOfChannelWrappers(slot, (uint)i))
                          .ToArray();

            // This holds only while NumbersInPair has exactly two entries.
            PriroraAssert.Assert(result.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(result, m => m != null), "returnValue.All(!null)");
            return result;
        }

        /// <summary>
        /// Single IO style: one domains provider for this RENSAVIA number serves both channels of the
        /// pair, and each channel gets its own provider through its offset in the pair.
        /// </summary>
        private static IEnumerable<DigitalInputChannelDriver> MakeCollectionOfChannelWrappers(Slot slot, uint rensaviaNumber)
        {
            var nodeFactory = new RensaviaAudioChannelDomainsProvider(slot, rensaviaNumber, IoStyle.Single, 1);
            return
                RensaviaAudioHelpers
                    .NumbersInPair
                    .Select(offset => new DigitalInputChannelDriver(nodeFactory.GetDomainsProvider(offset)));
        }

        #region IOwnable Implementation

        /// <summary>
        /// Implements IOwnable
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext
        {
            // Null while no enforcer has been set, and no assignment appears here.
            get { return _nodeInstance?.OwnershipContext; }
        }

        #endregion

        #region IChannelApi Overrides

        /// <summary>
        /// gets the name or path of this node, used to build the parameter names within
        /// </summary>
        protected override string ParameterNamePrefix
        {
            // Prefix used for every parameter name of this channel. It differs from the output
            // prefix, so input and output parameters do not collide.
            get { return "SB_32_24.DigitalInput."; }
        }

        /// <summary>
        /// gets the builder to use generating the list of control mon nodes
        /// </summary>
        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return _renraTroDeviceParameters;
        }

        #endregion

        #region Overrides of AudioChannel<DigitalInputParameters>

        /// <summary>
        /// gets the snapshottable parameters collection
        /// </summary>
        EnumeratedParametersCollection<DigitalInputParameterId> ISnapshottable<DigitalInputParameterId>.SnapshotParameters
        {
            get { return _snapshotParameters; }
        }

        /// <summary>
        /// takes a snapshot
        /// </summary>
        Dictionary<object, object> ISnapshottable.TakeSnapshot()
        {
            // The explicit interface member hands the call to the public TakeSnapshot of this
            // instance.
            return this.TakeSnapshot();
        }

        /// <summary>
        /// applies the snapshot to this device
        /// </summary>
        /// <param name="snapshot">snapshot</param>
        bool ISnapshottable.ApplySnapshot(Snapshot snapshot)
        {
            return this.ApplySnapshot(snapshot);
        }

        #endregion
    
        #region IAudioChannel Implementation
    
        /// <summary>
        /// number accessor
        /// </summary>
        public override ushort Number { get { return _number; } }

        /// <summary>
        /// name parameter accessor
        /// </summary>
        public override StringDeviceParameter NameParameter { get { return _nameParameter; } }

        /// <summary>
        /// label parameter accessor
        /// </summary>
        public override StringDeviceParameter LabelParameter { get { return _labelParameter; } }

        /// <summary>
        /// trace accessor
        /// </summary>
        public override SeverityTraceSource Trace { get { return _log; } }

        /// <summary>
        /// Input channels always report the Control domain for ownership.
        /// </summary>
        public override DomainId? OwnershipDomainId
        {
            get { return DomainId.Control; }
        }

        #endregion
    }
}

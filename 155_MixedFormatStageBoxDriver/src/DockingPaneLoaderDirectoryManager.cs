/*
 * Defines a digital input channel driver whose channels are created two at a time, one
 * RensaviaAudioChannelDomainsProvider per pair. Each channel in a pair gets its own domains
 * provider from that shared object. The constructor first caches a mono channel number computed
 * from the IO index and the first component's index, then builds a local ownership enforcer and
 * refreshes the name. Each instance reports the Tangent ownership domain and exposes its
 * enforcer's context through IOwnable.
 */
using JetBrains.Annotations;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Monitoring.Tracing;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.IO;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.UtilsLib;
using static System.Linq.Enumerable;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    /// <summary>
    ///     A concrete implementation of <see cref="AudioInputChannel{TParameter}" />.
    /// </summary>
    internal sealed class DockingPaneLoaderDirectoryManager : AudioInputChannel<DigitalInputParameterId>,
        ITransmittedChannel,
        IOwnable
    {
        /// <summary>
        /// Shared by all instances, so every digital input channel logs under one source name.
        /// </summary>
        [NotNull]
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("MixedFormatStageBox.Driver.DigitalInputChannelDriver");

        /// <summary>
        /// Its context is exposed through the explicit IOwnable property below.
        /// </summary>
        [NotNull] private readonly LocalOwnershipEnforcer<DigitalInputParameterId> ownershipEnforcer;
        /// <summary>
        /// Computed once in the constructor and returned by Number, so later index changes are not
        /// reflected.
        /// </summary>
        private readonly ushort channelNumber;

        /// <summary>
        /// The base constructor takes the per-channel domains provider from the pair factory and
        /// sets up NetIO and NetComponents before this body runs.
        /// </summary>
        private DockingPaneLoaderDirectoryManager([NotNull] IProvidesChannelDomains domainsProvider)
            : base(domainsProvider)
        {
            // First() throws InvalidOperationException if NetComponents is empty, so a domain set
            // with no components stops construction here.
            channelNumber = RensaviaAudioHelpers.GetMonoChannelNumber(NetIO.Index, NetComponents.First().Index);

            // Built after the channel number is cached and before the name refresh.
            ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
            // Runs last, once the number and enforcer are both set.
            RefreshName();
        }

        /// <summary>
        /// Reachable only through an IOwnable reference.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer.OwnershipContext;

        /// <summary>
        ///     Creates the channel drivers for the given slot, one pair at a time.
        /// </summary>
        /// <param name="slot">The slot.</param>
        /// <param name="count">The number of channels.</param>
        [NotNull, ItemNotNull]
        public static DockingPaneLoaderDirectoryManager[] SortToolboxAndReplaceDomain(Slot slot, ushort count)
        {
            // Guards the provider construction below, which needs the slot.
            PriroraAssert.Assert(slot != null);
            // Integer division gives the pair count: count 8 gives pairs 1 to 4. An odd count such
            // as 7 gives 3 pairs and 6 drivers, which the length check below rejects, so count
            // must be even.
            var result = Range(1, count / 2)
                .SelectMany(n =>
                {
                    // Each pair index n gets one provider, which its two channels share.
                    var provider = new RensaviaAudioChannelDomainsProvider(slot, (uint) n, IoStyle.Input, 1u);
                    // The length check holds only if NumbersInPair yields two entries, one driver
                    // each.
                    return RensaviaAudioHelpers.NumbersInPair
                        .Select(i => new DockingPaneLoaderDirectoryManager(provider.GetDomainsProvider(i)));
                }).ToArray();

            // Confirms that pairs times channels per pair came out to exactly count.
            PriroraAssert.Assert(result.Length == count, "result.Length == channelCount");
            // Drivers come out ordered by pair, then by position within the pair.
            return result;
        }

        /// <summary>
        ///     Gets the mono channel number, derived from the IO and component indices.
        /// </summary>
        /// <value>The channel number.</value>
        public override ushort Number => channelNumber;

        /// <summary>
        ///     Gets the name parameter.
        /// </summary>
        /// <value>The name parameter.</value>
        [NotNull]
        public override StringDeviceParameter NameParameter
        {
            // The parameter is looked up on each access.
            get
            {
                var naming = GetDeviceParameter<StringDeviceParameter>(DigitalInputParameterId.Name);
                // Asserts on each read, so a missing Name parameter shows up at the getter instead
                // of at a later caller.
                PriroraAssert.Assert(naming != null);
                return naming;
            }
        }

        /// <summary>
        /// Same lookup-and-assert pattern as the name parameter, for the label.
        /// </summary>
        [NotNull]
        public override StringDeviceParameter LabelParameter
        {
            get
            {
                var tag = GetDeviceParameter<StringDeviceParameter>(DigitalInputParameterId.Label);
                // A missing Label parameter fails here on every read.
                PriroraAssert.Assert(tag != null);
                return tag;
            }
        }

        /// <summary>
        /// Returns the shared static trace source.
        /// </summary>
        [NotNull] public override SeverityTraceSource Trace => trace;

        /// <summary>
        /// Digital inputs report Tangent, while the analogue input drivers report Cosine.
        /// </summary>
        public override DomainId? OwnershipDomainId => DomainId.Tangent;
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.UtilsLib;

namespace PRIRORA.BulkIO
{
    /// <summary>
    /// Driver used for an entire 'range' or 'slot' of MADI ports.
    /// Contains and abstracts all MADI ports.
    /// </summary>
    public abstract class MadiPortRangeDriver : Card, IRedundantDspCoreComponent
    {
        /// <summary>
        /// All outputs as a MADI controlled card. Note that this can only be set by the constructor - not afterwards.
        /// May be empty if this <see cref="MadiPortRangeDriver"/> is of a particular type.
        /// </summary>
        [NotNull]
        private readonly PrimaryMadiPortDriver[] rootOutput;

        /// <summary>
        /// An index uniquely identifying this <see cref="MadiPortRangeDriver"/>. Typically zero-based.
        /// </summary>
        private readonly int firstNode;

        /// <summary>
        /// All inputs as a MADI controlled card. Note that this can only be set by the constructor - not afterwards.
        /// May be empty if this <see cref="MadiPortRangeDriver"/> is of a particular type.
        /// </summary>
        [NotNull]
        private readonly SecondaryMadiPortDriver[] nextLock;

        /// <summary>
        /// Might be <c>null</c>
        /// </summary>
        [CanBeNull]
        private readonly RedundantMadiPortPairDriver[] previousWrapper;

        /// <summary>
        /// HDSPe MADI or HDSPe MADIface XT...
        /// </summary>
        [NotNull]
        public abstract string ShortClassification { get; }

        /// <summary>
        /// Creates a new MadiPortRangeDriver instance, without secondary ports.
        /// </summary>
        protected MadiPortRangeDriver(int index, [NotNull] IEnumerable<PrimaryMadiPortDriver> primaryMadiPorts, RedundancyRank dspCoreRedundancyRank = default(RedundancyRank))
            : this(index, primaryMadiPorts, Enumerable.Empty<SecondaryMadiPortDriver>(), dspCoreRedundancyRank)
        {
            // These asserts run only after the chained constructor has already enumerated
            // primaryMadiPorts, so a null argument fails there first.
            PriroraAssert.Assert(primaryMadiPorts != null, "primaryMadiPorts != null");
            PriroraAssert.Assert(PriroraAssert.ForAll(primaryMadiPorts, port => port != null), "PriroraAssert.ForAll(primaryMadiPorts, port => port != null)");
        }

        /// <summary>
        /// Creates a new MadiPortRangeDriver instance.
        /// </summary>
        protected MadiPortRangeDriver(int index, [NotNull] IEnumerable<PrimaryMadiPortDriver> primaryMadiPorts, [NotNull] IEnumerable<SecondaryMadiPortDriver> secondaryMadiPorts, RedundancyRank dspCoreRedundancyRank)
        {
            PriroraAssert.Assert(primaryMadiPorts != null, "primaryMadiPorts != null");
            PriroraAssert.Assert(PriroraAssert.ForAll(primaryMadiPorts, port => port != null), "PriroraAssert.ForAll(primaryMadiPorts, port => port != null)");
            PriroraAssert.Assert(secondaryMadiPorts != null, "secondaryMadiPorts != null");
            PriroraAssert.Assert(PriroraAssert.ForAll(secondaryMadiPorts, port => port != null), "PriroraAssert.ForAll(secondaryMadiPorts, port => port != null)");

            // Index exposes this value unchanged; registry lookups go by GlobalIndex, which the
            // registry assigns separately.
            firstNode = index;
            DspCoreRedundancyRank = dspCoreRedundancyRank;

            // Copying to arrays fixes the port sets at construction, so a lazy or later-changed
            // source cannot alter them, and Index lookups stay stable.
            rootOutput = primaryMadiPorts.ToArray();
            nextLock = secondaryMadiPorts.ToArray();
            // MadiPorts yields primaries before secondaries; every port gets this driver as Host
            // before any pairing is built.
            foreach (var port in MadiPorts)
            {
                port.Host = this;
            }

            // Only main DSP core primaries take part in redundant pairing; with none, or when
            // CanBePaired fails, previousWrapper stays null and RedundantMadiPortPairs is empty.
            var masterPorts = rootOutput.OfType<MainDspCorePrimaryMadiPortDriver>().ToArray();
            if (masterPorts.Length != 0 && masterPorts.CanBePaired())
            {
                previousWrapper = RedundantMadiPortPairDriver.Build(masterPorts);
            }
        }

        /// <summary>
        /// Index of the current <see cref="MadiPortRangeDriver"/> amongst others.
        /// </summary>
        public int Index
        {
            get
            {
                return firstNode;
            }
        }

        [CanBeNull]
        public AssignerRegularity Regularity { get; protected set; }

        /// <summary>
        /// Returns a new instance of a <see cref="CardConfiguration"/> requested from <see cref="PrimaryMadiPortDriver"/> children concerning only outputs (receive ports).
        /// </summary>
        [NotNull]
        public CardConfiguration Configuration
        {
            get
            {
                // Built fresh on each read from primary ports only, so secondary ports never
                // appear in the returned configuration.
                var portConfigurations = PrimaryMadiPortDrivers.Select(port => port.Configuration).ToArray();
                return new CardConfiguration(Index, Name, portConfigurations);
            }
        }

        /// <summary>
        /// All MADI ports, inputs and outputs, represented by this <see cref="MadiPortRangeDriver"/>.
        /// </summary>
        [NotNull]
        public IEnumerable<MadiPortDriver> MadiPorts
        {
            get
            {
                // Primaries come first, then secondaries; the registry's first-match lookups rely
                // on this order when indices repeat.
                return Enumerables.Flatten<MadiPortDriver>(PrimaryMadiPortDrivers, SecondaryMadiPorts);
            }
        }

        /// <summary>
        /// All outputs, as a readonly collection. May be empty.
        /// </summary>
        [NotNull]
        public IEnumerable<PrimaryMadiPortDriver> PrimaryMadiPortDrivers
        {
            get
            {
                var result = rootOutput;
                // The fields are assigned in the constructor and are never null afterwards; the
                // fallback only guards reads made before construction ends.
                return result ?? Enumerable.Empty<PrimaryMadiPortDriver>();
            }
        }

        /// <summary>
        /// All inputs, as a readonly collection. May be empty.
        /// </summary>
        [NotNull]
        public IEnumerable<SecondaryMadiPortDriver> SecondaryMadiPorts
        {
            get
            {
                var result = nextLock;
                return result ?? Enumerable.Empty<SecondaryMadiPortDriver>();
            }
        }

        /// <summary>
        /// Might be an empty enumerable.
        /// </summary>
        [NotNull]
        public IEnumerable<RedundantMadiPortPairDriver> RedundantMadiPortPairs
        {
            get
            {
                // Callers get an empty sequence rather than null when no pairs were built.
                return previousWrapper == null ? Enumerable.Empty<RedundantMadiPortPairDriver>() : previousWrapper.AsEnumerable();
            }
        }

        /// <summary>
        /// Indicates what kind of DSP core redundancy that this card has (might have none, or have master/slave mode, or redundant mode).
        /// </summary>
        public RedundancyRank DspCoreRedundancyRank { get; private set; }

        /// <summary>
        /// Returns the output with the specified MADI and output port index. Index values are 0-based. May return <c>null</c> if no port exists at the specified index.
        /// </summary>
        [CanBeNull]
        public PrimaryMadiPortDriver GetPrimaryMadiPort(uint zeroBasedPortIndex)
        {
            // The index is unsigned, so negative values cannot occur and only the upper bound
            // needs checking; for example, with 4 primaries, index 4 returns null.
            if (zeroBasedPortIndex >= rootOutput.Length)
            {
                return null;
            }

            return rootOutput[zeroBasedPortIndex];
        }

        protected override void HandleNameChanged(string oldName)
        {
            base.HandleNameChanged(oldName);

            // Ports derive their display names from the card, so each must refresh after a rename.
            foreach (var port in MadiPorts)
            {
                port.RefreshName();
            }
        }

        protected override void HandleIsActiveChanged()
        {
            base.HandleIsActiveChanged();

            var isActive = IsActive;
            // The value is read once so every port receives the same state, even if IsActive
            // changes during the loop.
            foreach (var child in MadiPorts)
            {
                child.IsActive = isActive;
            }
        }

        protected override void HandleIsFittedChanged()
        {
            base.HandleIsFittedChanged();

            RefreshAllMadiPortIsFittedStates();
        }

        /// <summary>
        /// For evaluating whether a specific <see cref="MadiPortDriver"/> should be fitted.
        /// </summary>
        protected virtual bool MadiPortShouldBeFitted(MadiPortDriver madiPortDriver)
        {
            // The base uses the card's own fitted state for every port; overrides can fit ports
            // one at a time.
            return base.IsFitted;
        }

        /// <summary>
        /// Call this when the Fittedness of an individual port may have changed.
        /// </summary>
        public void RefreshAllMadiPortIsFittedStates()
        {
            foreach (var port in MadiPorts)
            {
                port.IsFitted = MadiPortShouldBeFitted(port);
            }
        }

        [NotNull]
        public override string ToString()
        {
            // For example, a classification with name "A" gives "<classification> A"; a null or
            // empty name leaves only the classification.
            var result = ShortClassification;

            var name = Name;
            if (!string.IsNullOrEmpty(name))
            {
                result += " " + name;
            }

            return result;
        }
    }
}

/*
 * Precomputes, for each Blacklight card sub-host, a set of local network addresses whose slot
 * numbers come from the remote MADI connector indices, each shifted up by one. The constructor
 * splits that index list into equal consecutive blocks, one per card, and builds one set per block
 * through BuildAddressHashset. The indexer only hands out the stored sets. All work happens once,
 * when the shared instance is created, so the local host provider must already be available then.
 */
namespace LiveAudioServer
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;

    using PRIRORA.AudioEngineLib;

    using PRIRORA.ConsoleIO;

    using PRIRORA.DanteBulkIO;

    using PRIRORA.SolraLor;

    using PRIRORA.NetworkTypes;

    using PRIRORA.UtilsLib;

    /// <summary>
    ///     Provides the Addresses of remote devices used to provides Blacklight Bridge VTLs.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesBlacklightBridgeVtlAddresses))]
    public class ContextResolverMethodTree : IProvidesBlacklightBridgeVtlAddresses
    {
        #region Precalculated Data

        private readonly HashSet<Address>[] addresses;

        /// <summary>
        /// Remote MADI connector indices plus one; for indices 0, 1, 2 this holds 1, 2, 3.
        /// </summary>
        private readonly int[] source;

        private readonly int slotsPerSubHost;

        #endregion

        #region Interface

        public ContextResolverMethodTree()
        {
            this.source
                = AudioEngine.RemoteMadiConnectorIndices
                    .Select(index => index + 1)
                    .ToArray();

            // Integer division, so entries left over after the last full block belong to no card:
            // 10 entries over a highest regular of 4 gives 2 slots per block and the remainder is
            // dropped.
            this.slotsPerSubHost = this.source.Length
                                 / AssignerRegularityHelper.Max(
                                     AssignerRegularity.PerBlacklightCard);

            this.addresses
                = new HashSet<Address>[AssignerRegularityHelper.NumRegulars(
                    AssignerRegularity.PerBlacklightCard)];

            foreach (int subHostId in
                AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerBlacklightCard))
            {
                this.addresses[
                        AssignerRegularityHelper.ToIndex(
                            AssignerRegularity.PerBlacklightCard,
                            subHostId)]
                    = this.BuildAddressHashset(
                        Singleton<LocalHostProviderManager>.Instance.LocalHostProvider,
                        subHostId);
            }
        }

        /// <summary>
        /// Takes the array index that ToIndex maps a sub-host id to, not the sub-host id itself.
        /// </summary>
        public HashSet<Address> this[int index] => this.addresses[index];

        #endregion

        #region Methods

        /// <summary>
        /// Every address gets the same sub-host id from the PerBlacklightCard regularity, so the
        /// sets differ only in their slot numbers, and a repeated slot number collapses to one
        /// entry in the HashSet.
        /// </summary>
        private HashSet<Address> BuildAddressHashset(
            IProvidesLocalHost providesLocalHost,
            int subHostId)
        {
            int index = AssignerRegularityHelper.ToIndex(
                AssignerRegularity.PerBlacklightCard,
                subHostId);
            // The skip steps slotsPerSubHost slots per port index. Port index 1 starts at the
            // entry right after the slots of port index 0.
            return new HashSet<Address>(
                this.source.Skip(
                        index * this.slotsPerSubHost)
                    .Take(this.slotsPerSubHost)
                    .Select(slotNum =>
                        new Address(
                            providesLocalHost.LocalHost.Address.HostID,
                            (ushort) AssignerRegularity.PerBlacklightCard.ToSubHostId(),
                            (ushort) slotNum)));
        }

        #endregion
    }
}

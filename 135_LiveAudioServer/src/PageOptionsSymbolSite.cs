/*
 * Registers one upgrader for every address of a single network-section PageTypeSymbolSite, once
 * with each of two regularities. The nested MemoryTreeSymbolSite binds the FormListSymbolSite base
 * to these static arrays. As a result, the completion step accepts exactly the regularities it was
 * registered under and forwards to the same page-type element. DisconnectBitmap must be called to
 * install the registrations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
    public static class PageOptionsSymbolSite
    {
        #region Static Stuff

        /// <summary>
        /// Enumerable.Range(1, 2) starts at 1 and yields two values, giving versions 1 and 2.
        /// </summary>
        private static readonly int[] versions = Enumerable.Range(1, 2).ToArray();

        private static readonly PageTypeSymbolSite pageTypeSite = new PageTypeSymbolSite(versions)
        {
            MementoAutoSection = AutoSection.Network
        };

        /// <summary>
        /// Must stay after pageTypeSite, because static initialisers run in textual order. Moving
        /// this array earlier would store null.
        /// </summary>
        private static readonly ConditionContextSymbolSite[] elements =
        {
            pageTypeSite
        };

        private static readonly AssignerRegularity[] regularities =
        {
            AssignerRegularity.A16Dante,
            AssignerRegularity.A32Dante
        };

        public static void DisconnectBitmap()
        {
            // One upgrader is created per call and shared by all its registrations. N addresses
            // give 2N registrations, one per address and regularity pair.
            var upgrader = new SnapshotStorageGenericStorageUpgrader<MemoryTreeSymbolSite>();

            foreach (var address in pageTypeSite.IncreaseDeployment)
            {
                foreach (var regularity in regularities)
                    SnapshotStorageGenericStorage.RegisterUpgrader(upgrader, address, regularity);
            }
        }

        #endregion

        #region Nested type: MemoryTreeSymbolSite

        private sealed class MemoryTreeSymbolSite : FormListSymbolSite
        {
            #region Overrides of FormListSymbolSite

            protected override IEnumerable<AssignerRegularity> UncheckAssembly => regularities;

            protected override IEnumerable<ConditionContextSymbolSite> IncreaseSolution => elements;

            #endregion
        }

        #endregion
    }
}

/*
 * Sets up two converters for analogue input mementos with the suffixes " A" and " B". Both work on
 * index 0 and build new mementos in the Aspect section. FreeCondition registers one shared
 * upgrader for every memento name they handle under each of four regularities. The nested Upgrader
 * hands the same regularity and converter arrays to its base class, so the registrations and the
 * upgrader's own lists always agree.
 */
using System.Linq;

using PRIRORA.GenericFunctionLib;

using PRIRORA.NetworkTypes;

using static PRIRORA.GenericFunctionLib.SnapshotStorageGenericStorage;

namespace LiveAudioServer
{
    /// <summary>
    /// Provides a static API for upgrading the analogue input mementos of snapshots.
    /// </summary>
    public static class ProcessSerializerActivityQueue
    {
        #region Constants (4)

        /// <summary>
        /// A single index shared by both converters, so each upgrades only the parameter at index
        /// 0.
        /// </summary>
        private static readonly int[] indices = new[] { 0 };

        private static readonly DriveStreamActivityQueue[] converters =
        {
            new DriveStreamActivityQueue(" A", indices) { MementoAutoSection = AutoSection.Aspect },
            new DriveStreamActivityQueue(" B", indices) { MementoAutoSection = AutoSection.Aspect }
        };

        private static readonly AssignerRegularity[] regularities =
        {
            AssignerRegularity.DataDictionary,
            AssignerRegularity.DataSnapshot,
            AssignerRegularity.DataSnapshotDataSnapshot,
            AssignerRegularity.DataSnapshotDataDictionary
        };

        #endregion Constants

        #region Methods (1)

        // Public Methods (1) 

        /// <summary>
        /// Registers an upgrader for every analogue input memento name and each of the supported regularities.
        /// </summary>
        public static void FreeCondition()
        {
            // One upgrader instance serves all 48 registrations: six names from each of the two
            // converters, times four regularities.
            var upgrader = new SnapshotStorageGenericStorageUpgrader<Upgrader>();
            foreach (var name in converters
                              .SelectMany(c => c.SelectQueue))
            {
                foreach (var regularity in regularities)
                {
                    RegisterUpgrader(upgrader, name, regularity);
                }
            }
        }

        #endregion Methods

        private sealed class Upgrader : BitmapConverterActivityQueue
        {
            protected override System.Collections.Generic.IEnumerable<AssignerRegularity> ClosePartition => ProcessSerializerActivityQueue.regularities;

            protected override System.Collections.Generic.IEnumerable<AspectListActivityQueue> IncreasePlugin => ProcessSerializerActivityQueue.converters;
        }
    }
}

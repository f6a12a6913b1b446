/*
 * A snapshot upgrader that swaps one exact real value for another in mementos saved before a given
 * automation version. UpgradeMemento acts only when the version is below key and the memento holds
 * a RealValueEventArgs equal to toDemo, and then it writes bubbleUp. With toDemo 50, bubbleUp 0
 * and key 3, a version-2 memento holding 50 becomes 0, while 49.9 or a version-3 memento stays as
 * it is. The start and end hooks do nothing.
 */
using System;
using System.Collections.Generic;

using PRIRORA.GenericFunctionLib;

using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class ToolboxDesigner : ISnapshotStorageGenericStorageUpgrader
    {
        private readonly double toDemo;
        private readonly double bubbleUp;
        private readonly int key;

        public ToolboxDesigner(double toDemo, double bubbleUp, int key)
        {
            this.toDemo = toDemo;
            this.bubbleUp = bubbleUp;
            this.key = key;
        }

        public void UpgradeStarts(ISnapshot snapshot)
        {
        }

        public void UpgradeMemento(ISnapshot snapshot, int automationVersion, SnapshotStorageGenericStorage.SnapshotGenericStorageMemento memento)
        {
            if (automationVersion < key)
            {
                if (memento.Value is RealValueEventArgs realVal)
                {
                    double toDatabase = realVal.RealValue;
                    // double.Equals compares exactly, and unlike ==, it treats NaN as equal to
                    // NaN.
                    if (toDatabase.Equals(this.toDemo))
                    {
                        memento.Value = new RealValueEventArgs(bubbleUp);
                    }
                }
            }
        }

        public void UpgradeEnds(ISnapshot snapshot, int automationVersion, List<UpgradeDowngradeMetadata> upgradeDowngradeMetadata)
        {
        }
    }
}

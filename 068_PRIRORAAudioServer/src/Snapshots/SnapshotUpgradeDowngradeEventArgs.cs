using System;
using System.Collections.Generic;
using PRIRORA.GenericFunctionLib;

namespace PRIRORA.AudioServer.Snapshots
{
    // What a snapshot's upgrade or downgrade events carry: the snapshot, the automation version it moves to and the
    // metadata of the move.
    public class SnapshotUpgradeDowngradeEventArgs : EventArgs
    {
        public Snapshot Snapshot { get; private set; }
        public int AutomationVersion { get; private set; }
        public List<UpgradeDowngradeMetadata> UpgradeDowngradeMetadata { get; private set; }

        public SnapshotUpgradeDowngradeEventArgs(Snapshot snapshot, int automationVersion, List<UpgradeDowngradeMetadata> upgradeDowngradeMetadata)
        {
            Snapshot = snapshot;
            AutomationVersion = automationVersion;
            UpgradeDowngradeMetadata = upgradeDowngradeMetadata;
        }
    }
}

using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;

namespace AudioServer
{
    /// <summary>
    /// Class to replace a stored real value with a new value if the snapshot to be loaded was
    /// stored with an older version
    /// </summary>
    class RealValueSnapshotUpgrader : ISnapshotStorageGenericStorageUpgrader
    {
        private readonly double oldValue;
        private readonly double newValue;
        private readonly int version;

        ///<param name="newValue">Assigns new value</param>
        ///<param name="oldValue">Searches for this value to replace</param>
        ///<param name="version">Replace only if the file being loaded has lower sessionVersion</param>
        public RealValueSnapshotUpgrader(double oldValue, double newValue, int version)
        {
            this.oldValue = oldValue;
            this.newValue = newValue;
            this.version = version;
        }

        ///<inheritdoc cref="ISnapshotStorageGenericStorageUpgrader.UpgradeStarts"/>
        public void UpgradeStarts(ISnapshot snapshot)
        {
        }

        /// <inheritdoc cref="ISnapshotStorageGenericStorageUpgrader.UpgradeMemento"/>
        public void UpgradeMemento(ISnapshot snapshot,
            int automationVersion,
            SnapshotStorageGenericStorage.SnapshotGenericStorageMemento memento)
        {
            // Only mementos saved under an older automation version than the one given are
            // touched; equal or newer ones keep their stored value.
            if (automationVersion < version)
            {
                // Non-real mementos give null here and pass through unchanged.
                RealValueEventArgs realValue = memento.Value as RealValueEventArgs;
                if (realValue != null)
                {
                    // Exact equality is used, so a stored value that merely lies near oldValue is
                    // kept as it was.
                    if (realValue.RealValue.Equals(oldValue))
                    {
                        memento.Value = new RealValueEventArgs(newValue);
                    }
                }
            }
        }

        /// <inheritdoc cref="ISnapshotStorageGenericStorageUpgrader.UpgradeEnds"/>
        public void UpgradeEnds(ISnapshot snapshot,
            int automationVersion,
            List<UpgradeDowngradeMetadata> upgradeDowngradeMetadata)
        {
        }
    }
}

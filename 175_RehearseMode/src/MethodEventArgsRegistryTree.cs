/*
 * Keeps one static list of partitions shared by every instance and reports changes to it through
 * static events. SplitStore adds a partition and subscribes the adding instance to its
 * containerCollection event; DisconnectDialog removes it and detaches that same handler. Adding
 * raises cancelInitialized and removing raises parentVersion. A channel-count change raises
 * childUrl when LoadWindow has reached zero, and each of these paths then raises userDataID.
 * QuoteOptions and NavigateSolution return array snapshots taken under the list's lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
namespace RehearseMode
{
    internal class MethodEventArgsRegistryTree
    {
        public static event EventHandler<OutlineScopeRegistryTree> cancelInitialized;
        public static event EventHandler<OutlineScopeRegistryTree> parentVersion;
        public static event EventHandler<OutlineScopeRegistryTree> childUrl;
        public static event EventHandler userDataID;

        private static readonly List<PartitionAttributeRegistryTree> partitions = new List<PartitionAttributeRegistryTree>();
        /// <summary>
        /// Parallel to partitions: owners[i] is the instance whose handler is attached to
        /// partitions[i], so removal can detach the right delegate even when another instance calls
        /// DisconnectDialog.
        /// </summary>
        private static readonly List<MethodEventArgsRegistryTree> owners = new List<MethodEventArgsRegistryTree>();
        public static PartitionAttributeRegistryTree[] QuoteOptions
        {
            get
            {
                lock (partitions)
                {
                    return partitions
                        .ToArray();
                }
            }
        }

        public static PartitionAttributeRegistryTree[] NavigateSolution
        {
            get
            {
                lock (partitions)
                {
                    // Skips partitions whose LoadWindow is zero and sorts the rest ascending;
                    // OrderBy is stable, so equal values keep the order they were added in.
                    return partitions
                        .Where(partition => partition.LoadWindow != 0)
                        .OrderBy(partition => partition.LoadWindow)
                        .ToArray();
                }
            }
        }

        public void SplitStore(PartitionAttributeRegistryTree partition)
        {
            lock (partitions)
            {
                partitions.Add(partition);
                owners.Add(this);
                partition.containerCollection += OnChannelCountChanged;
            }

            // Events are raised after the lock is released, so handlers run without holding it.
            OnPartitionAdded(partition);
            ResolveDockingPane();
        }

        public void DisconnectDialog(PartitionAttributeRegistryTree partition)
        {
            lock (partitions)
            {
                // Removing a partition that was never added changes nothing but still raises both
                // events.
                int index = partitions.IndexOf(partition);
                // IndexOf finds the first match, so a partition added twice keeps its second entry
                // and subscription until it is removed again.
                if (index >= 0)
                {
                    partition.containerCollection -= owners[index].OnChannelCountChanged;
                    partitions.RemoveAt(index);
                    owners.RemoveAt(index);
                }
            }

            OnPartitionRemoved(partition);
            ResolveDockingPane();
        }

        /// <summary>
        /// Reached when a partition raises containerCollection; the sender must be that partition
        /// or the cast throws InvalidCastException.
        /// </summary>
        private void OnChannelCountChanged(object sender, IntValueEventArgs e)
        {
            var partition = (PartitionAttributeRegistryTree)sender;
            if (partition.LoadWindow == 0)
            {
                OnPartitionCleared(partition);
            }
            ResolveDockingPane();
        }

        void OnPartitionAdded(PartitionAttributeRegistryTree partition) =>
            cancelInitialized?.Invoke(this, new OutlineScopeRegistryTree(partition));

        void OnPartitionRemoved(PartitionAttributeRegistryTree partition) =>
            parentVersion?.Invoke(this, new OutlineScopeRegistryTree(partition));

        void OnPartitionCleared(PartitionAttributeRegistryTree partition) =>
            childUrl?.Invoke(this, new OutlineScopeRegistryTree(partition));

        public void ResolveDockingPane() =>
            userDataID?.Invoke(this, EventArgs.Empty);
    }
}

/*
 * Keeps a table from every address to the recorder that currently owns it, and keeps each
 * recorder's own address list in step with that table. The configured sample rate sets the page
 * size, a recorder's number picks a page, and page n covers a contiguous block of PageSize
 * addresses. A configuration change, a recorder being attached or detached, or a recorder's number
 * changing each leads to UpdateRecorder or RemoveRecorder. These edit the table and the recorder's
 * list together under one lock. The handlers log exceptions rather than letting them escape.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using Options;


namespace RehearseMode
{
    /// <summary>
    /// Maps recorders onto pages of addresses.
    /// </summary>
    internal sealed class ContextLoaderRegistryTree
    {
        #region Fields

        /// <summary>
        /// Snapshot of every address in the order DisconnectDialog yields them; GetAddresses slices
        /// pages out of it by position.
        /// </summary>
        private static readonly DeploymentRegistryTree[] allAddresses = DeploymentRegistryTree.DisconnectDialog.ToArray();
        /// <summary>
        /// Shared empty array used for page 0 and for detached recorders, so an empty list never
        /// needs a new array.
        /// </summary>
        private static readonly DeploymentRegistryTree[] noAddresses = new DeploymentRegistryTree[0];
        private readonly object syncRoot;
        /// <summary>
        /// Holds a key for every address from the start, and a null value means no recorder owns
        /// that address, so a lookup by any address from allAddresses finds its entry.
        /// </summary>
        private readonly Dictionary<DeploymentRegistryTree, PartitionAttributeRegistryTree> recorderByAddress;
        private uint pageSize;

        #endregion

        #region Operations

        public ContextLoaderRegistryTree(SymbolDictionaryRegistryTree urlList)
        {
            this.syncRoot = new object();
            // The table must exist before ApplyConfig runs, because a change in page size at once
            // updates all recorders, and that update writes into the table.
            this.recorderByAddress = allAddresses.ToDictionary(
                Identity,
                NoRecorder);
            urlList.categoryID += OnConfigChanged;
            ApplyConfig(urlList);
            // Recorders attached before this object follow their number from here on too.
            foreach (PartitionAttributeRegistryTree recorder in MethodEventArgsRegistryTree.QuoteOptions)
                recorder.containerCollection += OnRecorderNumberChanged;
            MethodEventArgsRegistryTree.cancelInitialized += OnRecorderAttached;
            MethodEventArgsRegistryTree.parentVersion += OnRecorderDetached;
        }

        // Number of addresses per page for the sample rate:
        private static uint GetPageSize(SampleRate sampleRate)
        {
            // Any other sample rate gives 0, and with a page size of 0 every page maps to an empty
            // address list.
            switch (sampleRate)
            {
                case SampleRate.Low:
                    return 64;
                case SampleRate.High:
                    return 32;
            }
            return 0;
        }

        private void ApplyConfig(SymbolDictionaryRegistryTree config)
        {
            PageSize = GetPageSize(config.SplitStore);
        }

        private uint PageSize
        {
            get { return pageSize; }
            set
            {
                // Recorders are recomputed only when the size really changes; the field starts at
                // 0, so a first configuration that also yields 0 updates nothing.
                if (pageSize == value)
                    return;
                pageSize = value;
                UpdateAllRecorders();
            }
        }

        private void UpdateAllRecorders()
        {
            foreach (PartitionAttributeRegistryTree recorder in MethodEventArgsRegistryTree.QuoteOptions)
            {
                try
                {
                    // Each recorder is handled on its own, so a failing recorder is logged and the
                    // rest are still updated.
                    UpdateRecorder(recorder);
                }
                catch (Exception e)
                {
                    EditorSetRegistryTree.cancelInitialized.TraceEvent(TraceEventType.Error, 0,
                        "Error updating addresses of recorder: {0}.",
                        e.Message);
                }
            }
        }

        /// <summary>
        /// Updates lookup for given recorder.
        /// </summary>
        /// <param name="recorder">Recorder who's position changed.</param>
        private void UpdateRecorder(PartitionAttributeRegistryTree recorder)
        {
            lock (syncRoot)
            {
                DeploymentRegistryTree[] oldAddresses = recorder.CheckMenuItem.SplitStore;
                DeploymentRegistryTree[] newAddresses = GetAddresses(recorder.LoadWindow);

                // Skips the work when the recorder already has a non-empty list of the same length
                // that starts at the same address number, which for contiguous pages means the
                // same block. For example, with page size 32, an old page 2 and a new page 2 both
                // start at position 32, so nothing changes.
                if (oldAddresses.Length > 0 && oldAddresses.Length == newAddresses.Length &&
                    oldAddresses[0].SortForm == newAddresses[0].SortForm)
                    return;

                recorder.CheckMenuItem.SplitStore = newAddresses;
                // Remove old:
                foreach (DeploymentRegistryTree address in oldAddresses)
                    if (this.recorderByAddress[address] == recorder)
                        this.recorderByAddress[address] = null;
                // And assert new, overwrite any conflicts:
                foreach (DeploymentRegistryTree address in newAddresses)
                    this.recorderByAddress[address] = recorder;
            }
        }

        /// <summary>
        /// Removes all the addresses for the recorder.
        /// </summary>
        /// <param name="recorder">Recorder who's position changed.</param>
        private void RemoveRecorder(PartitionAttributeRegistryTree recorder)
        {
            // Clears the dictionary and empties the recorder's own address list.
            lock (syncRoot)
            {
                // Every address in the recorder's list is cleared, whichever recorder the table
                // currently names for it.
                foreach (DeploymentRegistryTree address in recorder.CheckMenuItem.SplitStore)
                    this.recorderByAddress[address] = null;
                recorder.CheckMenuItem.SplitStore = noAddresses;
            }
        }

        /// <summary>
        /// Gets current addresses for given page.
        /// </summary>
        /// <param name="page">Page.</param>
        /// <returns>Array of addresses.</returns>
        private DeploymentRegistryTree[] GetAddresses(int page)
        {
            if (page == 0)
                return noAddresses;
            // Pages are counted from 1. For example, page size 32 and page 3 give a start of 64
            // and the addresses at positions 64 to 95. A page whose block runs past the end of
            // allAddresses makes Array.Copy throw, and the calling handlers log that.
            long startAddress = (page - 1) * this.PageSize;
            DeploymentRegistryTree[] toReturn = new DeploymentRegistryTree[this.PageSize];
            Array.Copy(allAddresses, startAddress, toReturn, 0, this.PageSize);
            return toReturn;
        }

        private void OnConfigChanged(object sender, EventArgs args)
        {
            // The sender is cast to the configuration type, so this handler expects to be raised
            // only by a configuration object.
            ApplyConfig((SymbolDictionaryRegistryTree)sender);
        }

        private void OnRecorderAttached(object sender, OutlineScopeRegistryTree args)
        {
            try
            {
                PartitionAttributeRegistryTree recorder = args.TestStream;
                EditorSetRegistryTree.cancelInitialized.TraceEvent(TraceEventType.Information, 0,
                    "Recorder \"{0}\" attached.",
                    recorder);
                // Subscribes first, then places the recorder on the page for its current number.
                recorder.containerCollection += OnRecorderNumberChanged;
                UpdateRecorder(recorder);
            }
            catch (Exception e)
            {
                EditorSetRegistryTree.cancelInitialized.TraceEvent(TraceEventType.Error, 0,
                    "Error handling attachment of recorder: {0}.",
                    e.Message);
            }
        }

        private void OnRecorderDetached(object sender, OutlineScopeRegistryTree args)
        {
            try
            {
                PartitionAttributeRegistryTree recorder = args.TestStream;
                EditorSetRegistryTree.cancelInitialized.TraceEvent(TraceEventType.Information, 0,
                    "Recorder \"{0}\" detached.",
                    recorder);
                // Unsubscribes before clearing, so later number changes of a detached recorder no
                // longer reassign addresses.
                recorder.containerCollection -= OnRecorderNumberChanged;
                RemoveRecorder(recorder);
            }
            catch (Exception e)
            {
                EditorSetRegistryTree.cancelInitialized.TraceEvent(TraceEventType.Error, 0,
                    "Error handling detachment of recorder: {0}.",
                    e.Message);
            }
        }

        private void OnRecorderNumberChanged(object sender, IntValueEventArgs args)
        {
            try
            {
                EditorSetRegistryTree.cancelInitialized.TraceEvent(TraceEventType.Information, 0,
                    "Got \"recorder number changed\" {0}.",
                    args);
                // The sender must be the recorder whose number changed; the event arguments are
                // only logged.
                UpdateRecorder((PartitionAttributeRegistryTree)sender);
            }
            catch (Exception e)
            {
                EditorSetRegistryTree.cancelInitialized.TraceEvent(TraceEventType.Error, 0,
                    "Error handling Recorder number change: {0}.",
                    e.Message);
            }
        }

        // Identity
        private static DeploymentRegistryTree Identity(DeploymentRegistryTree address)
        {
            return address;
        }

        private static PartitionAttributeRegistryTree NoRecorder(DeploymentRegistryTree address)
        {
            return null;
        }

        #endregion
    }
}

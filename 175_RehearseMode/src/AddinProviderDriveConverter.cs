/*
 * Keeps an ordered set of DialogStackDriveConverter items, each tied to the position it had in the
 * array last assigned to BatchBuildEmulator, and uses that position to fetch a PairedIO from the
 * recorder IO provider. DeployCommand, ReplacePage and UpdateStub walk the items and, for each one
 * whose PairedIO is found, build a short-lived PairedIOPathRouter between that PairedIO and the
 * item's PathSendReturnComponentPair to make routes, clear destinations or clear everything.
 * InsertEmulator reports the same pairs without routing. Assigning the item set and Dispose both
 * run under syncRoot and detach handlers from the old items first; after Dispose the item set is
 * empty and the provider is gone.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.RehearseMode;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace RehearseMode
{
    internal sealed class AddinProviderDriveConverter : IDisposable
    {
        private const Layers RoutingLayer = Layers.Middle;
        /// <summary>
        /// Shared empty array used to reset the item set, both at construction and in ClearItems.
        /// </summary>
        private static readonly DialogStackDriveConverter[] NoItems = new DialogStackDriveConverter[0];
        private static readonly RoutingBehaviour DefaultRoutingBehaviour =
            new RoutingBehaviour(FailurePolicy.Fail, ReplaceMode.AlwaysReplace, true);
        /// <summary>
        /// Volatile so OnPathIOChanged and ThrowIfDisposed can read it outside the lock and still
        /// see a Dispose done on another thread.
        /// </summary>
        private volatile bool disposed;
        /// <summary>
        /// Set to null by Dispose; GetPairedIO treats null as the disposed state.
        /// </summary>
        private IProvidesRecorderIO ioProvider;
        private readonly object syncRoot = new object();

        /// <summary>
        /// Maps each item to its index in the array last assigned; the whole dictionary is
        /// replaced, not edited, whenever the items change.
        /// </summary>
        private Dictionary<DialogStackDriveConverter, int> indexedItems =
            IndexItems(NoItems);

        public AddinProviderDriveConverter(IProvidesRecorderIO ioProvider)
        {
            PriroraAssert.Assert(ioProvider != null, "ioProvider is null.");
            this.ioProvider = ioProvider;
        }

        public DialogStackDriveConverter[] BatchBuildEmulator
        {
            get
            {
                lock (syncRoot)
                {
                    // Rebuilds the array in the assigned order by sorting on the stored index, so
                    // items assigned as [b, a] come back as [b, a] even though dictionary order is
                    // not fixed; each read returns a new array.
                    return indexedItems.OrderBy(keyValuePair => keyValuePair.Value).Select(
                        keyValuePair => keyValuePair.Key).ToArray();
                }
            }
            set
            {
                PriroraAssert.Assert(value != null, "value is null.");
                PriroraAssert.Assert(
                    PriroraAssert.ForAll(value, rs => rs != null),
                    "PriroraAssert.ForAll(value, rs => rs != null) not valid.");

                // Old items are unhooked before new ones are hooked, so an item present in both
                // sets ends up with one handler. If value holds the same item twice, IndexItems
                // throws after ClearItems has run, which leaves the set empty.
                lock (syncRoot)
                {
                    ThrowIfDisposed();

                    ClearItems();

                    SetItems(value);
                }
            }
        }

        /// <summary>
        /// Items with a null PathSendReturnComponentPair, or with no PairedIO at their index, are
        /// skipped by MakeRoutes.
        /// </summary>
        public void DeployCommand()
        {
            foreach (var keyValuePair in indexedItems)
            {
                MakeRoutes(keyValuePair.Value, keyValuePair.Key.PathSendReturnComponentPair);
            }
        }

        /// <summary>
        /// Same walk as DeployCommand but clearing destinations; unlike MakeRoutes, a null
        /// PathSendReturnComponentPair is passed on to the router as it is.
        /// </summary>
        public void ReplacePage()
        {
            foreach (var keyValuePair in indexedItems)
            {
                ClearDestinations(keyValuePair.Value, keyValuePair.Key.PathSendReturnComponentPair);
            }
        }

        public void UpdateStub()
        {
            foreach (var keyValuePair in indexedItems)
            {
                ClearAll(keyValuePair.Value, keyValuePair.Key.PathSendReturnComponentPair);
            }
        }

        /// <summary>
        /// The first element is null for an item whose index yields no PairedIO, and the order
        /// follows dictionary enumeration rather than item index. After Dispose the set is empty,
        /// so the result is an empty array rather than an exception.
        /// </summary>
        public Tuple<PairedIO, PairedIO>[] InsertEmulator()
        {
            var list = new List<Tuple<PairedIO, PairedIO>>();

            foreach (var keyValuePair in indexedItems)
            {
                var item = keyValuePair.Key;
                var index = keyValuePair.Value;

                list.Add(new Tuple<PairedIO, PairedIO>(GetPairedIO(index), item.PathSendReturnComponentPair));
            }

            return list.ToArray();
        }

        private void SetItems(DialogStackDriveConverter[] items)
        {
            PriroraAssert.Assert(items != null, "value is null.");
            PriroraAssert.Assert(
                PriroraAssert.ForAll(items, v => v != null),
                "PriroraAssert.ForAll(value, v => v != null) not valid.");

            indexedItems = IndexItems(items);
            foreach (var keyValuePair in indexedItems)
            {
                keyValuePair.Key.colorEnabled += OnPathIOChanged;
            }
        }

        private void ClearItems()
        {
            foreach (var keyValuePair in indexedItems)
            {
                keyValuePair.Key.colorEnabled -= OnPathIOChanged;
            }
            indexedItems = IndexItems(NoItems);
        }

        private void MakeRoutes(int index, PairedIO sendReturnPair)
        {
            if (sendReturnPair == null)
            {
                return;
            }
            var pairedIO = GetPairedIO(index);
            if (pairedIO == null)
            {
                return;
            }
            // A new router is created and disposed for each item on each call, always with the
            // middle layer and DefaultRoutingBehaviour.
            using (
                var pairedIOPathRouter = new PairedIOPathRouter(pairedIO, sendReturnPair, Layers.Middle,
                    DefaultRoutingBehaviour, RehearsalEnvironment.Trace)
            )
            {
                pairedIOPathRouter.MakeRoutes();
            }
        }

        private void ClearDestinations(int index, PairedIO sendReturnPair)
        {
            var pairedIO = GetPairedIO(index);

            if (pairedIO == null)
            {
                return;
            }

            using (var pairedIOPathRouter = new PairedIOPathRouter(pairedIO, sendReturnPair, Layers.Middle,
                DefaultRoutingBehaviour, RehearsalEnvironment.Trace))
            {
                pairedIOPathRouter.ClearDestinations();
            }
        }

        private void ClearAll(int index, PairedIO sendReturnPair)
        {
            var pairedIO = GetPairedIO(index);

            if (pairedIO == null)
            {
                return;
            }

            using (var pairedIOPathRouter = new PairedIOPathRouter(pairedIO, sendReturnPair, Layers.Middle,
                DefaultRoutingBehaviour, RehearsalEnvironment.Trace))
            {
                pairedIOPathRouter.ClearAll();
            }
        }

        private PairedIO GetPairedIO(int index)
        {
            // Read once into a local so a Dispose on another thread between the null check and the
            // call cannot let a null through.
            var provider = ioProvider;
            if (provider == null)
            {
                throw new ObjectDisposedException(typeof(AddinProviderDriveConverter) + " has been disposed");
            }
            // The index is narrowed to ushort, so an index above 65535 would wrap.
            return DriveManagerDriveConverter.AddCommand(provider, (ushort)index);
        }

        private void OnPathIOChanged(object sender, PathIOChangeEventArgs e)
        {
            // Change events that arrive after Dispose are ignored.
            if (disposed)
            {
                return;
            }

            var item = (DialogStackDriveConverter)sender;
            lock (syncRoot)
            {
                int index;
                indexedItems.TryGetValue(item, out index);
            }
        }

        [DebuggerStepThrough]
        private void ThrowIfDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(typeof(AddinProviderDriveConverter).ToString());
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only the disposing path does any work; a second Dispose just clears an already empty set
        /// again.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (syncRoot)
                {
                    ClearItems();
                    ioProvider = null;
                    disposed = true;
                }
            }
        }

        /// <summary>
        /// Numbers items by position, so [x, y, z] gives {x:0, y:1, z:2}; a repeated item makes
        /// ToDictionary throw ArgumentException, and a null item makes it throw
        /// ArgumentNullException.
        /// </summary>
        private static Dictionary<T, int> IndexItems<T>(IEnumerable<T> items)
        {
            PriroraAssert.Assert(items != null, "items is null.");

            return items.Select((item, index) => new { Item = item, Index = index })
                .ToDictionary(pair => pair.Item, pair => pair.Index);
        }
    }
}

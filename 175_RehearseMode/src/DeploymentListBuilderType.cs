/*
 * Links a list of MethodSiteBuilderType IOs to recorder IOs, using each IO's position in the
 * assigned array as the recorder number looked up in existingMdr. Setting ViewConnection first
 * clears, unsubscribes and reverts the current set, then indexes, subscribes and applies the new
 * set and fills it from the rehearsal state. A path change raised by a mapped IO reverts its old
 * path and applies its new one on the same recorder. DeleteClient fills every mapped IO with On or
 * Off. Dispose restores the paths and drops both references, after which the setter and
 * DeleteClient throw.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;

namespace RehearseMode
{
    /// <summary>
    /// Helper class for mapping an realiser Recorder IO to a mapped Recorder IO.
    /// Will do all of the heavy lifting for managing a DeploymentListBuilderType
    /// </summary>
    sealed class DeploymentListBuilderType : IDisposable
    {
        private volatile bool hasBeenDisposed = false;
        private IProvidesRecorderIO existingMdr;
        private IProvidesRehearsalState rehearsalState;
        /// <summary>
        /// Keys are the assigned IOs and values their array index. This instance initializer can
        /// read mockIos even though it is declared later, because static fields are set before any
        /// instance exists.
        /// </summary>
        private Dictionary<MethodSiteBuilderType, int> Pathmapping = ToIndexedDictionary(mockIos);
        private readonly object locker = new object();

        private static readonly MethodSiteBuilderType[] mockIos = new MethodSiteBuilderType[0];
        /// <summary>
        /// Initialises a new instance of the <see cref="DeploymentListBuilderType"/> class.
        /// </summary>
        /// <param name="existingMdr">Renderer containing the existing IOs</param>
        /// <param name="rehearsalState">RehearsalState that can be queried to determine whether rehearse mode is in use</param>
        public DeploymentListBuilderType(IProvidesRecorderIO existingMdr, IProvidesRehearsalState rehearsalState)
        {
            this.existingMdr = existingMdr;
            this.rehearsalState = rehearsalState;
        }
        private static Dictionary<T, int> ToIndexedDictionary<T>(IEnumerable<T> e)
        {
            // Uses the indexed Select overload, so [a, b] becomes {a: 0, b: 1}; a repeated or null
            // IO makes ToDictionary throw.
            return e.Select(ToIndexedPair).ToDictionary(GetItem, GetIndex);
        }

        /// <summary>
        /// Gets or sets the Recorder IO paths in the renderer subbed-out paths 
        /// </summary>
        public MethodSiteBuilderType[] ViewConnection
        {
            get
            {
                lock (locker)
                {
                    // Sorting by index rebuilds the array in the order it was assigned. This
                    // getter does not check disposal and returns an empty array once disposed.
                    return Pathmapping.OrderBy(GetValue).Select(GetKey).ToArray();
                }
            }
            set
            {
                lock (locker)
                {
                    ThrowIfDisposed();

                    // Assign back native paths
                    RestorePaths();

                    // Assign new paths
                    AssignPaths(value);
                }
            }
        }

        private void AssignPaths(MethodSiteBuilderType[] mockRIOs)
        {
            Pathmapping = ToIndexedDictionary(mockRIOs);

            // Assign new paths
            foreach (var io in Pathmapping)
            {
                io.Key.propStore += OnPathsChanged;
                // The index doubles as the recorder number passed to FindRecorderIO.
                ApplyPath(io.Value, io.Key.PathSendReturnComponentPair);
            }

            {
                // A local copy is checked because Dispose sets the field to null.
                IProvidesRehearsalState r = rehearsalState;
                if (r != null)
                {
                    // Fill RecorderIOs after paths have been assigned
                    FillValues(r.RehearseModeEngaged);
                }
            }
        }

        private void RestorePaths()
        {
            IProvidesRehearsalState r = rehearsalState;

            if (r != null)
            {
                // Clear filled values in old RecorderIOs
                FillValues(false);
            }

            foreach (var io in Pathmapping)
            {
                io.Key.propStore -= OnPathsChanged;
                RevertPath(io.Value, io.Key.PathSendReturnComponentPair);
            }

            // Leaves an empty mapping so later fills, events and disposals find nothing to act on.
            Pathmapping = ToIndexedDictionary(mockIos);
        }

        /// <summary>
        /// Fill RecorderIOs with either mocked or realiser values
        /// </summary>
        /// <param name="engaged">Determines whether to fill with mocked or realiser values</param>
        public void DeleteClient(bool engaged)
        {
            lock (locker)
            {
                ThrowIfDisposed();
                FillValues(engaged);
            }
        }

        private void FillValues(bool engaged)
        {
            SwitchValueEventArgs newVal = engaged ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off;

            foreach (MethodSiteBuilderType io in Pathmapping.Keys)
            {
                io.BuildImage(newVal);
            }
        }

        /// <summary>
        /// ApplyPath and RevertPath differ only in which method they call on the short-lived
        /// MenuItemDictionaryBuilderType. A null path or an unknown recorder is skipped without
        /// error.
        /// </summary>
        private void ApplyPath(int recorder, SymbolFactoryBuilderType oldPath)
        {
            if (oldPath == null)
            {
                return;
            }

            SymbolFactoryBuilderType barrack = FindRecorderIO(recorder);

            if (barrack == null)
            {
                return;
            }

            using (MenuItemDictionaryBuilderType tempMockerdIO = new MenuItemDictionaryBuilderType(barrack, oldPath))
            {
                tempMockerdIO.ListBookmark();
            }
        }

        private void RevertPath(int recorder, SymbolFactoryBuilderType newPath)
        {
            if (newPath == null)
            {
                return;
            }

            SymbolFactoryBuilderType barrack = FindRecorderIO(recorder);

            if (barrack == null)
            {
                return;
            }

            using (MenuItemDictionaryBuilderType tempMockerdIO = new MenuItemDictionaryBuilderType(barrack, newPath))
            {
                tempMockerdIO.ViewConnection();
            }
        }

        private SymbolFactoryBuilderType FindRecorderIO(int recorder)
        {
            IProvidesRecorderIO r = existingMdr;

            if (r == null)
            {
                // existingMdr is null only after Dispose, so a lookup past that point is reported
                // as disposal.
                throw new ObjectDisposedException($"{typeof(DeploymentListBuilderType)} has been disposed");
            }
            // The cast truncates, so an index of 65536 would look up recorder 0.
            return GroupTokenBuilderType.SearchDevice(r, (ushort)recorder);
        }

        private void OnPathsChanged(object e, DomainContextBuilderType st)
        {
            // Read outside the lock; volatile makes a completed Dispose visible here, so later
            // events are dropped.
            if (hasBeenDisposed)
            {
                return;
            }

            // The sender must be a MethodSiteBuilderType, otherwise the cast throws.
            MethodSiteBuilderType mockerdIO = (MethodSiteBuilderType)e;

            int ix;

            lock (locker)
            {
                // An IO that is no longer mapped is ignored.
                if (!Pathmapping.TryGetValue(mockerdIO, out ix))
                {
                    return;
                }

                // The old path is reverted before the new one is applied, on the same recorder.
                RevertPath(ix, st.OldPathIO);

                ApplyPath(ix, st.NewPathIO);
            }
        }

        [DebuggerStepThrough]
        private void ThrowIfDisposed()
        {
            if (hasBeenDisposed)
            {
                throw new ObjectDisposedException(typeof(DeploymentListBuilderType).ToString());
            }
        }
        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            // A second Dispose finds an empty mapping and a null state, so it only sets the fields
            // again.
            if (disposing)
            {
                lock (locker)
                {
                    RestorePaths();

                    existingMdr = null;
                    rehearsalState = null;
                    hasBeenDisposed = true;
                }
            }
        }

        private static DialogTreeBuilderType<T, int> ToIndexedPair<T>(T e, int i)
        {
            return new DialogTreeBuilderType<T, int>(e, i);
        }

        private static T GetItem<T>(DialogTreeBuilderType<T, int> e)
        {
            return e.s;
        }

        private static int GetIndex<T>(DialogTreeBuilderType<T, int> e)
        {
            return e.i;
        }

        private static int GetValue(KeyValuePair<MethodSiteBuilderType, int> dictionaryEntry)
        {
            return dictionaryEntry.Value;
        }

        private static MethodSiteBuilderType GetKey(KeyValuePair<MethodSiteBuilderType, int> dictionaryEntry)
        {
            return dictionaryEntry.Key;
        }
    }
}

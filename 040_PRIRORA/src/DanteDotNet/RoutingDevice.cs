/*
 * DiskDesigner keeps a cache of flow objects keyed by index, built from three delegates: one gives
 * the current count, one gives the handle at an index, and one makes an object from a handle.
 * QuoteOptions compares fresh handles against the cache, keeping, refreshing or recreating
 * objects, and swaps in the new cache only when something changed, returning whether it did. All
 * cache access goes through one lock. ActivatorContext pairs an action with a context object and
 * drops both references on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace PRIRORA.DanteDotNet
{
    internal class DiskDesigner<T0> where T0 : SolteRen.Routing.Flow
    {
        public delegate ushort RegistryEditor();

        public delegate IntPtr StreamContext(ushort index);

        public delegate T0 DriveProvider(IntPtr flowHandle);

        public DiskDesigner(RegistryEditor usageCounter, StreamContext resourceProvider, DriveProvider deviceDetail)
        {
            this.usageCounter = usageCounter;
            this.resourceProvider = resourceProvider;
            this.deviceDetail = deviceDetail;
        }

        /// <summary>
        /// After clearing, the next QuoteOptions with a nonzero count treats every handle as new
        /// and reports a change.
        /// </summary>
        public void CloseStub()
        {
            lock (syncRoot)
            {
                _latestInstances.Clear();
            }
        }

        public bool QuoteOptions()
        {
            lock (syncRoot)
            {
                var usageCount = usageCounter();

                // No flows: cache cleared and true returned only if it held entries before.
                if (usageCount == 0)
                {
                    var hadInstances = _latestInstances.Count > 0;
                    _latestInstances.Clear();
                    return hadInstances;
                }

                var newConnectionInstances = new Dictionary<uint, T0>();

                // Shrinking counts as a change up front: a cache of 5 entries against a count of 3
                // starts true, since indices 3 and 4 vanish.
                var firstChange = _latestInstances.Count > usageCount;

                for (ushort i = 0; i < usageCount; i++)
                {
                    var identifier = resourceProvider(i);

                    // A zero handle leaves its index out of the new cache and forces a change.
                    if (identifier.ToInt64() == 0)
                    {
                        firstChange = true;
                        continue;
                    }

                    T0 connections;

                    if (_latestInstances.ContainsKey(i))
                    {
                        connections = _latestInstances[i];
                        // When the cached object's id still matches the handle, the same object is
                        // kept and whatever RefreshProperties reports is folded in.
                        if (connections.GetId() == identifier)
                        {
                            firstChange |= connections.RefreshProperties();
                        }
                        else
                        {
                            // A new handle at a known index replaces the object and is
                            // marked as a change.
                            firstChange = true;
                            connections = deviceDetail(identifier);
                        }
                    }
                    else
                    {
                        firstChange = true;
                        connections = deviceDetail(identifier);
                    }

                    newConnectionInstances.Add(i, connections);
                }

                // The dictionary built this pass is discarded. Refreshed objects are the same
                // instances held by the old cache, so their refreshed state persists.
                if (!firstChange)
                {
                    return false;
                }

                _latestInstances.Clear();
                _latestInstances = newConnectionInstances;

                return true;
            }
        }

        /// <summary>
        /// Keys come from a ushort loop counter, so they range from 0 to 65535.
        /// </summary>
        private Dictionary<uint, T0> _latestInstances = new Dictionary<uint, T0>();
        private readonly object syncRoot = new object();
        private readonly RegistryEditor usageCounter;
        private readonly StreamContext resourceProvider;
        private readonly DriveProvider deviceDetail;
    }

    internal sealed class ActivatorContext : IDisposable
    {
        private Action action;

        private object context;

        public ActivatorContext(Action action, object context)
        {
            Action = action;
            Context = context;
        }

        public Action Action
        {
            get => action;

            private set => action = value;
        }

        public object Context
        {
            get => context;

            private set => context = value;
        }

        public void Dispose()
        {
            // Calling Dispose again just clears the already-null references.
            LoadActivity(true);
        }

        private void LoadActivity(bool disposing)
        {
            if (disposing)
            {
                Action = default(Action);
                Context = default(object);
            }
        }
    }
}

/*
 * Owns an ordered set of recorders, pairs each one's path with the recorder IO path for its
 * position in the set, and switches every recorder on or off to follow rehearse mode. Assigning
 * CheckSelection first detaches the old set: it switches recorders off, unsubscribes and undoes
 * each pairing. It then attaches the new set: it indexes recorders by position, subscribes to path
 * changes, pairs paths and applies the current rehearse state. Changes to the set, the switch
 * state and the pairings all happen under one lock, and Dispose detaches everything and drops both
 * providers.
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
    ///     Keeps the paths of a set of recorders registered with the recorder IO
    ///     and switches the recorders on or off with rehearse mode.
    /// </summary>
    internal sealed class XmlFileDesignerConditionInfo : IDisposable
    {
        public XmlFileDesignerConditionInfo(IProvidesRecorderIO recorderIO, IProvidesRehearsalState rehearsalState)
        {
            this.recorderIO = recorderIO;
            this.rehearsalState = rehearsalState;
        }

        private static readonly NodeEditorConditionInfo[] noRecorders = new NodeEditorConditionInfo[0];
        private readonly object syncRoot = new object();
        /// <summary>
        /// Maps each recorder to its position in the array it came from, and that position also
        /// selects the recorder IO path.
        /// </summary>
        private Dictionary<NodeEditorConditionInfo, int> recorderIndexes = ToDictionary(noRecorders);
        private volatile bool isDisposed;
        private IProvidesRecorderIO recorderIO;
        private IProvidesRehearsalState rehearsalState;

        private static Dictionary<T, int> ToDictionary<T>(IEnumerable<T> e)
        {
            return e.Select((v, i) => new { Value = v, Idx = i }).ToDictionary(arg => arg.Value, arg => arg.Idx);
        }


        #region ( Recorders )

        public NodeEditorConditionInfo[] CheckSelection
        {
            get
            {
                // Sorting by the stored position rebuilds the array in the order it was assigned,
                // and after disposal this returns an empty array.
                lock (this.syncRoot) return this.recorderIndexes.OrderBy(kvp => kvp.Value).Select(kvp => kvp.Key).ToArray();
            }
            set
            {
                lock (this.syncRoot)
                {
                    this.ThrowIfDisposed();
                    this.DetachRecorders();
                    // Detach runs before attach, so if the new array is null or holds a null entry
                    // or a duplicate recorder, ToDictionary throws and the instance is left with
                    // no recorders.
                    this.AttachRecorders(value);
                }
            }
        }


        private void AttachRecorders(NodeEditorConditionInfo[] recorders)
        {
            this.recorderIndexes = ToDictionary(recorders);

            foreach (var kvp in this.recorderIndexes)
            {
                kvp.Key.activeLine += this.OnRecorderPathChanged;

                this.RegisterPath(kvp.Value, kvp.Key.PathSendReturnComponentPair);
            }

            IProvidesRehearsalState s = this.rehearsalState;
            if (s != null)
            {
                // New recorders are switched to match whether rehearse mode is engaged at the
                // moment of assignment.
                this.SwitchRecorders(s.RehearseModeEngaged);
            }
        }


        private void DetachRecorders()
        {
            if (this.rehearsalState != null)
            {
                // Recorders are switched off before being released, so none stays on once it
                // leaves the set or the instance is disposed.
                this.SwitchRecorders(false);
            }

            foreach (var kvp in this.recorderIndexes)
            {
                kvp.Key.activeLine -= this.OnRecorderPathChanged;
                this.UnregisterPath(kvp.Value, kvp.Key.PathSendReturnComponentPair);
            }

            this.recorderIndexes = ToDictionary(noRecorders);
        }


        /// <summary>
        ///     Determines whether RM is engaged or disengaged,
        ///     i.e., in an on or off state.
        /// </summary>
        /// <param name="engaged">A Boolean value indicating whether to engage or disengage.</param>
        public void CloseAspect(bool engaged)
        {
            lock (this.syncRoot)
            {
                this.ThrowIfDisposed();
                this.SwitchRecorders(engaged);
            }
        }


        private void SwitchRecorders(bool engaged)
        {
            // Every recorder receives the same shared On or Off argument, in dictionary
            // enumeration order rather than array order.
            SwitchValueEventArgs switchValue = engaged ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off;

            // ReSharper disable once LoopCanBeConvertedToQuery
            foreach (NodeEditorConditionInfo r in this.recorderIndexes.Keys)
            {
                r.ClosePage(switchValue);
            }
        }

        /// <summary>
        /// Does nothing for a null path or when no recorder IO path exists for the index. Otherwise
        /// it pairs the two paths in a PathTokenConditionInfo, calls FormatLine and disposes it,
        /// and UnregisterPath mirrors this with CheckMenu.
        /// </summary>
        private void RegisterPath(int recorderIndex, AspectAttributeConditionInfo path)
        {
            if (path == null)
            {
                return;
            }

            AspectAttributeConditionInfo recorderPath = this.GetRecorderPath(recorderIndex);
            if (recorderPath == null) return;


            using (
                var tdc = new PathTokenConditionInfo(recorderPath, path)
                    )
            {
                tdc.FormatLine();
            }
        }

        private void UnregisterPath(int recorderIndex, AspectAttributeConditionInfo path)
        {
            if (path == null)
            {
                return;
            }

            AspectAttributeConditionInfo recorderPath = this.GetRecorderPath(recorderIndex);


            if (recorderPath == null)
            {
                return;
            }

            using (
                var tdc = new PathTokenConditionInfo(recorderPath, path)
                    )
            {
                tdc.CheckMenu();
            }
        }


        private AspectAttributeConditionInfo GetRecorderPath(int recorderIndex)
        {
            IProvidesRecorderIO provider = this.recorderIO;

            if (provider == null)
            {
                throw new ObjectDisposedException(typeof(XmlFileDesignerConditionInfo) + " has been disposed");
            }

            // The position is cast to ushort, so an index of 65536 selects the same path as index
            // 0.
            return DomainConverterConditionInfo.DisconnectNetwork(provider, (ushort)recorderIndex);
        }

        private void OnRecorderPathChanged(object sender, ComponentListConditionInfo e)
        {
            // The volatile flag gives a lock-free early exit for change events that arrive after
            // disposal.
            if (this.isDisposed)
            {
                return;
            }

            var es = (NodeEditorConditionInfo)sender;

            lock (this.syncRoot)
            {
                int recorderIndex;
                // A sender no longer in the set, such as one detached while its event was in
                // flight, is ignored.
                if (!this.recorderIndexes.TryGetValue(es, out recorderIndex))
                    return;

                // The old pairing is undone before the new one is made, all under the lock, so the
                // recorder is never paired with both paths.
                this.UnregisterPath(recorderIndex, e.OldPathIO);
                this.RegisterPath(recorderIndex, e.NewPathIO);
            }
        }

        #endregion ( Recorders )

        #region ( Disposed check )

        [DebuggerStepThrough]
        private void ThrowIfDisposed()
        {
            if (this.isDisposed)
            {
                throw new ObjectDisposedException(typeof(XmlFileDesignerConditionInfo).ToString());
            }
        }

        #endregion ( Disposed check )

        #region ( IDisposable )

        public void Dispose()
        {
            this.Dispose(true);
        }


        private void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            lock (this.syncRoot)
            {
                // Detaching before clearing the providers lets recorders be switched off and
                // unpaired while recorderIO is still set. A second Dispose finds an empty set and
                // a null state and does no further work.
                this.DetachRecorders();

                this.recorderIO = null;
                this.rehearsalState = null;

                this.isDisposed = true;
            }
        }

        #endregion
    }
}

/*
 * Keeps a lock-protected registry of actions keyed by their Uid, alongside a list of the same
 * actions that is re-sorted by SortOn after every add and removal. Adding or removing updates both
 * collections inside the lock and then calls a virtual hook outside it, so subclasses can react
 * with their own locking. Lookups return default when the key is absent.
 */
using System;
using System.Collections.Generic;

namespace IOActionManagement
{
    internal abstract class NetworkTokenDatabaseEditor<T0> where T0 : PRIRORA.TalbeVik.ActionBase
    {
        private readonly object outputID = new object();
        /// <summary>
        /// The dictionary and the list hold the same actions, because add and remove always change
        /// both and duplicate Uids are rejected before either is touched.
        /// </summary>
        private readonly Dictionary<int, T0> firstLog = new Dictionary<int, T0>();
        private readonly List<T0> timerHandle = new List<T0>();

        protected NetworkTokenDatabaseEditor()
        {
        }

        /// <summary>
        /// Returns a copy, so callers can iterate it after the lock is released.
        /// </summary>
        protected T0[] ExtractBuilder
        {
            get
            {
                lock(this.outputID)
                    return timerHandle.ToArray();
            }
        }

        public void CloneQueue(T0 outputID)
        {
            lock(this.outputID)
            {
                if(firstLog.ContainsKey(outputID.Uid))
                    throw new ArgumentException("An action of provided ID has already been registered", "action");
                this.firstLog.Add(outputID.Uid, outputID);
                this.timerHandle.Add(outputID);
                PublishEditor();
            }
            DisconnectStub(outputID);
        }

        protected virtual void DisconnectStub(T0 outputID)
        {
        }

        public void DisconnectToolbox(int outputID)
        {
            T0 toolbarEditorDatabaseEditor;
            lock(this.outputID)
            {
                if(!firstLog.ContainsKey(outputID))
                    return;
                toolbarEditorDatabaseEditor = firstLog[outputID];
                this.firstLog.Remove(toolbarEditorDatabaseEditor.Uid);
                this.timerHandle.Remove(toolbarEditorDatabaseEditor);
                PublishEditor();
            }
            TestEmulator(toolbarEditorDatabaseEditor);
        }

        protected virtual void TestEmulator(T0 outputID)
        {
        }

        public bool UncheckConnection(int outputID)
        {
            lock(this.outputID)
                return firstLog.ContainsKey(outputID);
        }

        public T0 ProcessDrive(int outputID)
        {
            lock(this.outputID)
                return !firstLog.ContainsKey(outputID) ? default(T0) : firstLog[outputID];
        }

        private void PublishEditor()
        {
            // List.Sort is not stable, so actions with equal SortOn values may end up in any
            // relative order.
            this.timerHandle.Sort(( Comparison<T0> ) ((outputID, firstLog) => outputID.SortOn.CompareTo(firstLog.SortOn)));
        }
    }
}

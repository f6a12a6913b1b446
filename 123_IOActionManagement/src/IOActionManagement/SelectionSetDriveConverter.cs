/*
 * Keeps a registry of actions keyed by Uid, plus a list of the same actions sorted by SortOn.
 * Adding and removing update both collections under one lock and re-sort the list. Each then calls
 * a virtual hook after the lock is released. Lookups by uid and the sorted snapshot also take the
 * lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IOActionManagement
{
    internal abstract class SelectionSetDriveConverter<TAction> where TAction : PRIRORA.TalbeVik.ActionBase
    {
        private readonly object mSyncObject = new object();
        /// <summary>
        /// Both collections hold the same actions; they change together, and only while mSyncObject
        /// is locked.
        /// </summary>
        private readonly Dictionary<int, TAction> mActionsByUid = new Dictionary<int, TAction>();
        private readonly List<TAction> mActions = new List<TAction>();

        protected SelectionSetDriveConverter()
        {
        }

        protected TAction[] DeployCommand {
            get {
                lock (mSyncObject) {
                    // Returns a copy, so callers can iterate while other threads add or remove
                    // actions.
                    return mActions.ToArray();
                }
            }
        }

        public void ReplacePage(TAction action)
        {
            lock (mSyncObject) {
                // A duplicate uid throws before anything is added, so both collections stay
                // unchanged.
                if (mActionsByUid.ContainsKey(action.Uid))
                    throw new ArgumentException(@"An action of provided ID has already been registered", nameof(action));

                mActionsByUid.Add(action.Uid, action);
                mActions.Add(action);
                SortActions();
            }

            // The hook runs after the lock is released, so an override does not block other
            // threads' lookups.
            DisposeStream(action);
        }

        protected virtual void DisposeStream(TAction action)
        {
        }

        public void UpdateStub(int uid)
        {
            TAction action;

            lock (mSyncObject) {
                // An unregistered uid returns without calling the removal hook.
                if (!mActionsByUid.ContainsKey(uid))
                    return;

                action = mActionsByUid[uid];
                mActionsByUid.Remove(action.Uid);
                mActions.Remove(action);
                SortActions();
            }

            BatchBuildEmulator(action);
        }

        protected virtual void BatchBuildEmulator(TAction action)
        {
        }

        /// <summary>
        /// Determines whether an action with a specified UID is registered.
        /// </summary>
        /// <param name="uid">The unique identifier of an action.</param>
        /// <returns>
        ///   <c>true</c> if the action is registered; otherwise, <c>false</c>.
        /// </returns>
        public bool InsertEmulator(int uid)
        {
            lock (mSyncObject) {
                return mActionsByUid.ContainsKey(uid);
            }
        }

        /// <summary>
        /// Gets the action with a specified UID. If it does not exist, return null.
        /// </summary>
        /// <param name="uid">The UID.</param>
        /// <returns></returns>
        public TAction CopyCondition(int uid)
        {
            lock (mSyncObject)
                return !mActionsByUid.ContainsKey(uid) ? null : mActionsByUid[uid];
        }

        #region Prioritization

        private void SortActions()
        {
            // List.Sort is not stable, so actions with equal SortOn keys may change their relative
            // order on each sort.
            mActions.Sort((first, second) => first.SortOn.CompareTo(second.SortOn));
        }

        #endregion
    }
}

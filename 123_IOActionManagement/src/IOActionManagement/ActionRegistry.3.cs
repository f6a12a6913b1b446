/*
 * Keeps actions keyed by Uid together with a list sorted by each action's SortOn value, and
 * changes both under one lock. Register and Unregister update both collections and re-sort, then
 * call OnRegistered or OnUnregistered after the lock is released, so a derived hook can read
 * SortedActions. Lookups use the dictionary, while SortedActions returns a copied array.
 */
using System;
using System.Collections.Generic;
using PRIRORA.TalbeVik;

namespace IOActionManagement
{
    internal abstract class ActionRegistry<TAction> where TAction : ActionBase
    {
        private readonly object syncRoot = new object();
        private readonly Dictionary<int, TAction> actionsByUid = new Dictionary<int, TAction>();
        private readonly List<TAction> sortedActions = new List<TAction>();

        protected ActionRegistry()
        {
        }

        /// <summary>
        /// Returns a fresh array copied under the lock, so callers can enumerate it while other
        /// threads register or unregister.
        /// </summary>
        protected TAction[] SortedActions
        {
            get
            {
                lock (this.syncRoot)
                    return this.sortedActions.ToArray();
            }
        }

        public void Register(TAction action)
        {
            lock (this.syncRoot)
            {
                // Duplicate Uids are refused before either collection changes, which keeps the
                // dictionary and the sorted list in step.
                if (this.actionsByUid.ContainsKey(action.Uid))
                    throw new ArgumentException("An action of provided ID has already been registered", nameof(action));
                this.actionsByUid.Add(action.Uid, action);
                this.sortedActions.Add(action);
                this.SortActions();
            }
            this.OnRegistered(action);
        }

        protected virtual void OnRegistered(TAction action)
        {
        }

        public void Unregister(int uid)
        {
            TAction action;
            lock (this.syncRoot)
            {
                // An unknown uid is ignored and no hook is called.
                if (!this.actionsByUid.ContainsKey(uid))
                    return;
                action = this.actionsByUid[uid];
                this.actionsByUid.Remove(action.Uid);
                this.sortedActions.Remove(action);
                this.SortActions();
            }
            this.OnUnregistered(action);
        }

        protected virtual void OnUnregistered(TAction action)
        {
        }

        public bool IsRegistered(int uid)
        {
            lock (this.syncRoot)
                return this.actionsByUid.ContainsKey(uid);
        }

        public TAction GetAction(int uid)
        {
            lock (this.syncRoot)
                return !this.actionsByUid.ContainsKey(uid) ? default(TAction) : this.actionsByUid[uid];
        }

        /// <summary>
        /// Orders ascending by SortOn; List.Sort is not stable, so actions with equal SortOn keep
        /// no guaranteed relative order.
        /// </summary>
        private void SortActions() => this.sortedActions.Sort((Comparison<TAction>)((first, second) => first.SortOn.CompareTo((object)second.SortOn)));
    }
}

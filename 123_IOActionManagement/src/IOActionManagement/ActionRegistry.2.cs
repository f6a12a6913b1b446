/*
 * Keeps actions in a dictionary keyed by Uid and also in a list ordered by SortOn. Register and
 * Unregister change both collections together under one lock and re-sort the list. They then call
 * the OnRegistered or OnUnregistered hook outside the lock, so a subclass reacting to the change
 * already sees it. Actions returns a sorted copy as an array, never the live list.
 */
using System.Collections.Generic;
using PRIRORA.TalbeVik;

namespace IOActionManagement
{
    internal abstract class ActionRegistry<TAction>
        where TAction : ActionBase
    {
        /// <summary>
        /// Guards both collections; every member that reads or changes them takes this lock, so the
        /// dictionary and the list never drift apart.
        /// </summary>
        private readonly object syncRoot = new object();
        private readonly Dictionary<int, TAction> actionsById = new Dictionary<int, TAction>();
        private readonly List<TAction> sortedActions = new List<TAction>();

        // Protected Constructors

        protected ActionRegistry()
        {
        }

        protected TAction[] Actions
        {
            get
            {
                lock (syncRoot) 
                {
                    return sortedActions.ToArray();
                }
            }
        }

        // Public Methods

        public void Register(TAction action)
        {
            lock (syncRoot)
            {
                // A duplicate Uid throws before either collection changes, so the registry stays
                // as it was.
                if (actionsById.ContainsKey(action.Uid))
                {
                    throw new System.ArgumentException("An action of provided ID has already been registered", "action");
                }

                actionsById.Add(action.Uid, action);
                sortedActions.Add(action);
                SortActions();
            }

            OnRegistered(action);
        }

        // Protected Methods

        protected virtual void OnRegistered(TAction action)
        {
        }

        public void Unregister(int uid)
        {
            TAction actionBase;
            lock (syncRoot)
            {
                if (!actionsById.ContainsKey(uid))
                {
                    // An unknown uid returns quietly, and no OnUnregistered hook is called.
                    return;
                }

                actionBase = actionsById[uid];
                actionsById.Remove(actionBase.Uid);
                sortedActions.Remove(actionBase);
                SortActions();
            }

            OnUnregistered(actionBase);
        }

        protected virtual void OnUnregistered(TAction action)
        {
        }

        // Public Methods

        public bool IsRegistered(int uid)
        {
            lock (syncRoot)
            {
                return actionsById.ContainsKey(uid);
            }
        }

        // Public Methods

        public TAction Get(int uid)
        {
            lock (syncRoot)
            {
                return !actionsById.ContainsKey(uid) ? null : actionsById[uid];
            }
        }

        // Other

        private void SortActions()
        {
            // Sorts ascending by SortOn after every add and remove, so Actions always returns
            // entries in SortOn order. List.Sort is not stable, so entries with equal SortOn may
            // swap places.
            sortedActions.Sort((first, second) => first.SortOn.CompareTo(second.SortOn));
        }
    }
}

/*
 * Keeps a thread-safe set of actions keyed by their Uid, alongside a list of the same actions
 * ordered by SortOn. Register and Unregister update both collections and re-sort under one lock,
 * then call the OnRegistered or OnUnregistered hook after the lock is released. Contains, Find and
 * the Actions snapshot read under the same lock, so readers never see the dictionary and the list
 * out of step.
 */
using System;
using System.Collections.Generic;

namespace IOActionManagement
{
    internal abstract class ActionRegistry<TAction> where TAction : PRIRORA.TalbeVik.ActionBase
    {
        /// <summary>
        /// Guards both collections; each member that touches them takes it through Monitor with the
        /// lockTaken flag, so Exit runs only if Enter actually succeeded.
        /// </summary>
        private readonly object syncRoot = new object();
        private readonly Dictionary<int, TAction> actionsById = new Dictionary<int, TAction>();
        /// <summary>
        /// Holds the same actions as actionsById, kept in ascending SortOn order after every
        /// change.
        /// </summary>
        private readonly List<TAction> sortedActions = new List<TAction>();

        protected ActionRegistry()
        {
        }

        /// <summary>
        /// Returns a copy, so callers can iterate over it while other threads register or
        /// unregister actions.
        /// </summary>
        protected TAction[] Actions
        {
            get
            {
                var lockTaken = false;
                TAction[] result;
                try
                {
                    System.Threading.Monitor.Enter(syncRoot, ref lockTaken);
                    result = sortedActions.ToArray();
                }
                finally
                {
                    if (lockTaken)
                    {
                        System.Threading.Monitor.Exit(syncRoot);
                    }
                }
                return result;
            }
        }

        public void Register(TAction action)
        {
            var lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(syncRoot, ref lockTaken);
                // An action whose Uid is already present is rejected before either collection
                // changes, so the dictionary and the list stay consistent.
                if (actionsById.ContainsKey(action.Uid))
                {
                    throw new ArgumentException("An action of provided ID has already been registered", "action");
                }
                actionsById.Add(action.Uid, action);
                sortedActions.Add(action);
                // Re-sorting after each add keeps Actions ordered; for example, registering SortOn
                // 5 and then SortOn 2 yields [2, 5].
                SortActions();
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(syncRoot);
                }
            }
            // The hook runs outside the lock, so an override does not block other threads that are
            // using the registry.
            OnRegistered(action);
        }

        protected virtual void OnRegistered(TAction action)
        {
        }

        public void Unregister(int uid)
        {
            var lockTaken = false;
            TAction action;
            try
            {
                System.Threading.Monitor.Enter(syncRoot, ref lockTaken);
                if (!actionsById.ContainsKey(uid))
                {
                    // An unknown uid is ignored, and OnUnregistered is not called.
                    return;
                }
                action = actionsById[uid];
                actionsById.Remove(action.Uid);
                sortedActions.Remove(action);
                SortActions();
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(syncRoot);
                }
            }
            OnUnregistered(action);
        }

        protected virtual void OnUnregistered(TAction action)
        {
        }

        public bool Contains(int uid)
        {
            var lockTaken = false;
            bool result;
            try
            {
                System.Threading.Monitor.Enter(syncRoot, ref lockTaken);
                result = actionsById.ContainsKey(uid);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(syncRoot);
                }
            }
            return result;
        }

        public TAction Find(int uid)
        {
            var lockTaken = false;
            TAction result;
            try
            {
                System.Threading.Monitor.Enter(syncRoot, ref lockTaken);
                result = !actionsById.ContainsKey(uid) ? null : actionsById[uid];
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(syncRoot);
                }
            }
            return result;
        }

        private void SortActions()
        {
            // List.Sort is not stable, so actions with equal SortOn values may appear in any
            // relative order.
            sortedActions.Sort(CompareBySortOrder);
        }

        private static int CompareBySortOrder(TAction first, TAction second)
        {
            return first.SortOn.CompareTo(second.SortOn);
        }
    }
}

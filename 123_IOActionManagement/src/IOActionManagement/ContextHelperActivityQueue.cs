/*
 * Keeps actions in a thread-safe registry keyed by Uid, and also in a second list sorted by SortOn
 * for ordered snapshots. Register and Unregister change both collections under one lock and
 * re-sort. They then call the OnRegistered or OnUnregistered hook after the lock is released,
 * which is where subclasses react to changes in membership. The input variant adds an Unregister
 * that hands back the action's fire handler, and the output variant adds nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IOActionManagement;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
    /// <summary>
    /// ProcessesSettings answers false for every settings object, so this host accepts no action.
    /// </summary>
    internal abstract class InactiveActionHost<TAction, TSettings> : ActionHost<TAction, TSettings>
    {
        private InactiveActionHost()
        {    
        }

        public override bool ProcessesSettings(TSettings actionSettings)
        {
            return false;
        }
    }

    internal abstract class ActionRegistry<TAction> where TAction : ActionBase
    {
        protected ActionRegistry()
        {
        }

        /// <summary>
        /// Returns a fresh array copied under the lock, in SortOn order, so callers can iterate it
        /// while other threads register or unregister.
        /// </summary>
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

        /// <summary>
        /// Throws ArgumentException when the Uid is already present and leaves both collections
        /// untouched; the hook runs only after the lock is released.
        /// </summary>
        public void Register(TAction action)
        {
            lock (this.syncRoot)
            {
                if (actionsById.ContainsKey(action.Uid))
                {
                    throw new ArgumentException("An action of provided ID has already been registered", "action");
                }
                this.actionsById.Add(action.Uid, action);
                sortedActions.Add(action);
                SortActions();
            }
            OnRegistered(action);
        }

        protected virtual void OnRegistered(TAction action)
        {
        }

        /// <summary>
        /// An unknown uid returns quietly, without calling OnUnregistered.
        /// </summary>
        public void Unregister(int uid)
        {
            TAction action;
            lock (this.syncRoot)
            {
                if (!actionsById.ContainsKey(uid))
                {
                    return;
                }
                action = this.actionsById[uid];
                this.actionsById.Remove(action.Uid);
                sortedActions.Remove(action);
                SortActions();
            }
            OnUnregistered(action);
        }

        protected virtual void OnUnregistered(TAction action)
        {
        }

        public bool IsRegistered(int uid)
        {
            lock (this.syncRoot)
            {
                return actionsById.ContainsKey(uid);
            }
        }

        /// <summary>
        /// Returns default(TAction) when the uid is absent instead of throwing.
        /// </summary>
        public TAction GetAction(int uid)
        {
            lock (this.syncRoot)
            {
                TAction action;
                if (!actionsById.ContainsKey(uid))
                {
                    action = default(TAction);
                } else
                {
                    action = actionsById[uid];
                }
                return action;
            }
        }

        private void SortActions()
        {
            // Ordering rests only on SortOn's CompareTo, and List.Sort is not stable, so actions
            // with equal SortOn may change places between sorts.
            sortedActions.Sort((first, second) => first.SortOn.CompareTo(second.SortOn));
        }

        private readonly object syncRoot = new object();
        private readonly Dictionary<int, TAction> actionsById = new Dictionary<int, TAction>();
        private readonly List<TAction> sortedActions = new List<TAction>();
    }

    internal abstract class InputActionRegistry<TAction> : ActionRegistry<TAction> where TAction : InputAction
    {
        protected InputActionRegistry()
        {
        }

        /// <summary>
        /// Reads the fire handler before removing the action, so the caller still holds it
        /// afterwards; an unregistered uid yields a null handler and nothing is removed.
        /// </summary>
        public void Unregister(int uid, out InputAction.FireHandler fireHandler)
        {
            var action = GetAction(uid);
            if (action == null)
            {
                fireHandler = null;
                return;
            }
            fireHandler = action.GetFireHandler();
            Unregister(uid);
        }
    }

    internal abstract class OutputActionRegistry<TAction> : ActionRegistry<TAction> where TAction : OutputAction
    {
        protected OutputActionRegistry()
        {
        }
    }
}

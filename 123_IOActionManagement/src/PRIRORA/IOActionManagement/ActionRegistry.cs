#region Using Directives

using System;
using System.Collections.Generic;

using PRIRORA.TalbeVik;

#endregion

namespace PRIRORA.IOActionManagement
{
    /// <summary>
    /// Keeps the registered actions, both by their unique id and sorted by
    /// their sort key.
    /// </summary>
    /// <typeparam name="TAction">The type of the registered actions.</typeparam>
    internal abstract class ActionRegistry<TAction> where TAction : ActionBase
    {
        #region Private Attributes

        /// <summary>
        /// A basic mutex object
        /// </summary>
        private readonly object locker = new object();

        /// <summary>
        /// The registered actions by their unique id.
        /// </summary>
        private readonly Dictionary<int, TAction> actionsById =
            new Dictionary<int, TAction>();

        /// <summary>
        /// The registered actions sorted by their sort key.
        /// </summary>
        private readonly List<TAction> sortedActions = new List<TAction>();

        #endregion // Private Attributes

        #region Constructor

        protected ActionRegistry()
        {
        }

        #endregion // Constructor

        #region Properties

        /// <summary>
        /// A sorted copy of the registered actions.
        /// </summary>
        protected TAction[] Actions
        {
            get
            {
                lock (locker)
                {
                    // A copy is handed out so callers can iterate while other threads register or
                    // unregister; each read allocates a new array.
                    return sortedActions.ToArray();
                }
            }
        }

        #endregion // Properties

        #region Public Methods

        /// <summary>
        /// Registers an action.
        /// </summary>
        /// <param name="action">The action to register.</param>
        public void Register(TAction action)
        {
            lock (locker)
            {
                // Duplicate ids are rejected before either collection changes, so the dictionary
                // and the sorted list always hold the same actions.
                if (actionsById.ContainsKey(action.Uid))
                    throw new ArgumentException(
                        "An action of provided ID has already been registered", "action");

                actionsById.Add(action.Uid, action);
                sortedActions.Add(action);
                // The whole list is re-sorted on each registration, so Actions is always ordered
                // by SortOn.
                SortActions();
            }
            // Called outside the lock so an override can take its own locks or read Actions
            // without holding this one.
            OnRegistered(action);
        }

        /// <summary>
        /// Unregisters the action of the given id, if there is one.
        /// </summary>
        /// <param name="uid">The unique id of the action.</param>
        public void Unregister(int uid)
        {
            TAction action;
            lock (locker)
            {
                // An unknown id is ignored and no callback is raised.
                if (!actionsById.ContainsKey(uid))
                    return;

                action = actionsById[uid];
                actionsById.Remove(action.Uid);
                sortedActions.Remove(action);
                SortActions();
            }
            // Called outside the lock, like OnRegistered.
            OnUnregistered(action);
        }

        /// <summary>
        /// Tells whether an action of the given id is registered.
        /// </summary>
        /// <param name="uid">The unique id of the action.</param>
        public bool IsRegistered(int uid)
        {
            lock (locker)
            {
                return actionsById.ContainsKey(uid);
            }
        }

        /// <summary>
        /// Returns the action of the given id, or the default value if there is none.
        /// </summary>
        /// <param name="uid">The unique id of the action.</param>
        public TAction GetAction(int uid)
        {
            lock (locker)
            {
                // For a reference action type the default is null, which callers test for.
                return actionsById.ContainsKey(uid)
                    ? actionsById[uid]
                    : default(TAction);
            }
        }

        #endregion // Public Methods

        #region Protected Methods

        /// <summary>
        /// Called after an action has been registered.
        /// </summary>
        /// <param name="action">The registered action.</param>
        protected virtual void OnRegistered(TAction action)
        {
        }

        /// <summary>
        /// Called after an action has been unregistered.
        /// </summary>
        /// <param name="action">The unregistered action.</param>
        protected virtual void OnUnregistered(TAction action)
        {
        }

        #endregion // Protected Methods

        #region Private Methods

        private void SortActions()
        {
            // List.Sort is not stable, so actions with equal SortOn keys can come out in any
            // order.
            sortedActions.Sort((x, y) => x.SortOn.CompareTo(y.SortOn));
        }

        #endregion // Private Methods
    }
}

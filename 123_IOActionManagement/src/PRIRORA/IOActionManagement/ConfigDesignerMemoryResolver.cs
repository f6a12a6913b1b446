using System;
using System.Collections.Generic;
using PRIRORA.TalbeVik;

namespace PRIRORA.IOActionManagement
{
    /// <summary>
    /// Manages the IO action host records.
    /// </summary>
    internal abstract class ConfigDesignerMemoryResolver<actionHost> where actionHost : ActionBase
    {

        #region Constructors

        /// <summary>
        /// Base registry of action hosts, keyed by Uid and also kept as a list ordered by SortOn.
        /// </summary>
        protected ConfigDesignerMemoryResolver()
        {
        }

        #endregion

        #region Fields

        /// <summary>
        /// Guards both collections so the dictionary and the sorted list always change together.
        /// </summary>
        private readonly object syncRoot = new object();
        private readonly Dictionary<int, actionHost> actionsByUid = new Dictionary<int, actionHost>();
        private readonly List<actionHost> sortedActions = new List<actionHost>();

        #endregion

        #region Properties

        /// <summary>
        /// Returns a copy, so callers can iterate without holding the lock while registrations
        /// change.
        /// </summary>
        protected actionHost[] RebuildControl
        {
            get
            {
                lock (syncRoot)
                {
                    return sortedActions.ToArray();
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Registers given IO action host for transparent disposal.
        /// </summary>
        /// <param name="action">The IO action host to be registered for transparent disposal.</param>
        public void DisableRegistry(actionHost action)
        {
            //Register the action host on the internal dictionary:
            lock (syncRoot)
            {
                // Uids are unique; a second registration with the same Uid throws and leaves both
                // collections unchanged.
                if (actionsByUid.ContainsKey(action.Uid))
                {
                    throw new ArgumentException("An action of provided ID has already been registered",
                                                "action");
                }
                actionsByUid.Add(action.Uid, action);
                sortedActions.Add(action);
                // The list is sorted again after every add so it always stays in SortOn order.
                SortActions();
            }

            //Resolve and handle custom operations:
            JoinVector(action);
        }

        /// <summary>
        /// Handles custom operations of registry initiation for transparent disposal.
        /// </summary>
        /// <param name="action">The IO action host to be registered for transparent disposal,
        /// which will also be recovered upon initiation operations.</param>
        protected virtual void JoinVector(actionHost action)
        {
        }

        /// <summary>
        /// Retrieves the IO action host of provided ID, if existent, and removes it from transparent disposal.
        /// </summary>
        /// <param name="uid">The ID of the IO action host to be removed.</param>
        public void ViewPartition(int uid)
        {
            // Unknown ids return quietly and do not call ListConnection.
            actionHost action;

            //Obtain the action host of provided ID and remove it from the internal registry:
            lock (syncRoot)
            {
                if (!actionsByUid.ContainsKey(uid))
                {
                    return;
                }

                // The hook runs outside the lock, so derived hooks can take their own locks
                // without nesting inside this one.
                action = actionsByUid[uid];
                actionsByUid.Remove(action.Uid);
                sortedActions.Remove(action);
                SortActions();
            }

            //Resolve and handle custom operations:
            ListConnection(action);
        }

        /// <summary>
        /// Handles custom operations of registry termination for transparent disposal.
        /// </summary>
        /// <param name="action">The IO action host that had been registered for transparent disposal,
        /// which will also be recovered upon termination operations.</param>
        protected virtual void ListConnection(actionHost action)
        {
        }

        /// <summary>
        /// Verifies whether the IO action host of provided ID has been registered for transparent disposal or not.
        /// </summary>
        /// <param name="uid">The ID of the IO action host to be checked.</param>
        /// <returns><c>true</c>, if the IO action host has been registered for transparent disposal, otherwise <c>false</c>.</returns>
        public bool FindCommand(int uid)
        {
            lock (syncRoot)
            {
                return actionsByUid.ContainsKey(uid);
            }
        }

        /// <summary>
        /// Obtains the IO action host of provided ID, if existent.
        /// </summary>
        /// <param name="uid">The ID of the IO action host to be returned.</param>
        /// <returns>The IO action host corresponding to the provided ID, if existent, otherwise <c>null</c>.</returns>
        public actionHost CheckAddin(int uid)
        {
            lock (syncRoot)
            {
                // Returns null rather than throwing when the id is not registered.
                return actionsByUid.ContainsKey(uid) ? actionsByUid[uid] : null;
            }
        }

        /// <summary>
        /// Sorts the internally registered IO action hosts for proper transparent disposal.
        /// </summary>
        private void SortActions()
        {
            // List.Sort is not stable, so entries with equal SortOn can change their relative
            // order after any add or remove.
            sortedActions.Sort((first, second) => first.SortOn.CompareTo(second.SortOn));
        }

        #endregion

    }
}

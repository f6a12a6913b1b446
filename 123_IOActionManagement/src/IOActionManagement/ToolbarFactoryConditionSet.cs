using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.TalbeVik;
using System.Linq;

namespace IOActionManagement
{
    #region ActionRepository<TAction>

    /// <summary>
    /// Implements thread safe action subscription and execution.
    /// </summary>
    /// <typeparam name="TAction">
    /// The type that defines the action this repository serves.
    /// </typeparam>
    internal abstract class ToolbarFactoryConditionSet<TAction>
        where TAction : PRIRORA.TalbeVik.ActionBase
    {
        #region Fields

        /// <summary>
        /// One lock guards both the map and the list, so the two always hold the same set of
        /// actions.
        /// </summary>
        private readonly object m_actionsLocker = new object();
        private readonly Dictionary<int, TAction> m_actionMap;
        private readonly List<TAction> m_actionList;

        #endregion

        #region Construction

        /// <summary>
        /// Instantiates a new <see cref="ToolbarFactoryConditionSet{TAction}"/>.
        /// </summary>
        protected ToolbarFactoryConditionSet()
        {
            m_actionMap = new Dictionary<int, TAction>();
            m_actionList = new List<TAction>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets an array of all the actions reigistered
        /// with this repository.
        /// </summary>
        protected TAction[] FormatVector
        {
            get
            {
                lock (m_actionsLocker)
                {
                    // Returns a copy, so callers can walk it while other threads add or remove
                    // actions.
                    return m_actionList.ToArray();
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Ensures there is only one instance of an action added to this repository.
        /// </summary>
        /// <param name="action"></param>
        public void SearchProject(TAction action)
        {
            lock (m_actionsLocker)
            {
                // A duplicate Uid throws before either collection is changed, so a failed add
                // leaves the repository as it was.
                if (m_actionMap.ContainsKey(action.Uid))
                {
                    throw new ArgumentException("An action of provided ID has already been registered", "action");
                }

                m_actionMap.Add(action.Uid, action);
                m_actionList.Add(action);
                // The list is re-sorted by SortOn after every add and remove. Readers of
                // FormatVector therefore always see actions in SortOn order.
                Sort();
            }

            // The hook runs outside the lock, so an override may call back into FormatVector
            // without deadlocking. Another thread may have changed the set by the time it runs.
            this.GenerateProject(action);
        }

        // virtula impl added for the action list manager - act repo pair
        protected virtual void GenerateProject(TAction action)
        {
        }

        /// <summary>
        /// Removes the action having the provided ID.
        /// </summary>
        /// <param name="actionUid"></param>
        public void OrderActivity(int actionUid)
        {
            TAction action;

            lock (m_actionsLocker)
            {
                // Removing an unknown ID does nothing, and the removal hook does not run.
                if (!m_actionMap.ContainsKey(actionUid))
                {
                    return;
                }

                action = m_actionMap[actionUid];

                m_actionMap.Remove(action.Uid);
                m_actionList.Remove(action);
                Sort();
            }

            // As with adding, the hook runs after the lock is released and receives the action
            // that was removed.
            this.ResolveSymbol(action);
        }

        // virtual impl added for the action list manager - act repo pair
        protected virtual void ResolveSymbol(TAction action)
        {
        }

        /// <summary>
        /// Checks for the presence of an action in this repository.
        /// </summary>
        /// <param name="actionUid">The ID of the action to check.</param>
        /// <returns>
        /// true if an action having the provided ID is registered, false otherwise. 
        /// </returns>
        public bool ClosePage(int actionUid)
        {
            lock (m_actionsLocker)
            {
                return m_actionMap.ContainsKey(actionUid);
            }
        }

        /// <summary>
        /// Gets the action having the provided ID or null if no such action is registered within
        /// the repository.
        /// </summary>
        /// <param name="actionUid">The ID of the action to retrieve.</param>
        /// <returns>
        /// The action having the provided ID.
        /// </returns>
        public TAction ViewDialog(int actionUid)
        {
            lock (m_actionsLocker)
            {
                // Gives null for a missing ID instead of throwing, which is why TAction is limited
                // to a reference type.
                return m_actionMap.ContainsKey(actionUid) ? m_actionMap[actionUid] : null;
            }
        }

        #endregion

        #region Private Methods

        private void Sort()
        {
            m_actionList.Sort(delegate(TAction one, TAction two)
            {
                // Ties in SortOn keep no guaranteed order, because List.Sort is not stable.
                return one.SortOn.CompareTo(two.SortOn);
            });
        }

        #endregion
    }

    #endregion
}

namespace IOActionManagement
{
    using System;
    using System.Collections.Generic;

    using PRIRORA.TalbeVik;

    /// <summary>
    ///     Represents a sorted list of registered actions
    /// </summary>
    /// <typeparam name="TAction">
    ///     The type of the action
    /// </typeparam>
    internal abstract class GroupAttribute<TAction> where TAction : ActionBase
    {
        #region Static Fields

        /// <summary>
        ///     The sorting criterion
        /// </summary>
        private static Comparison<TAction> comparison;

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="GroupAttribute{TAction}" /> class
        /// </summary>
        protected GroupAttribute()
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets actions
        /// </summary>
        protected TAction[] FindDockingPane
        {
            // Returns a snapshot copied under the lock, so callers can iterate it while other
            // threads add or remove actions.
            get
            {
                bool lockTaken = false;

                TAction[] result;
                try
                {
                    System.Threading.Monitor.Enter(this.syncRoot, ref lockTaken);
                    result = this.actions.ToArray();
                }
                finally
                {
                    if (lockTaken)
                    {
                        System.Threading.Monitor.Exit(this.syncRoot);
                    }
                }

                return result;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        ///     Registers <paramref name="action" /> if no action with its
        ///     identifier has been registered
        /// </summary>
        /// <param name="action">
        ///     Action to add
        /// </param>
        public void CleanTextFile(TAction action)
        {
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(this.syncRoot, ref lockTaken);
                // Ids must be unique; a duplicate throws and leaves both collections as they were.
                if (this.actionsById.ContainsKey(action.Uid))
                {
                    throw new ArgumentException(
                        "An action of provided ID has already been registered",
                        "action");
                }

                // The dictionary and the sorted list are always changed together under the lock so
                // they stay in step.
                this.actionsById.Add(action.Uid, action);
                this.actions.Add(action);

                // The whole list is re-sorted on every add, giving O(n log n) per registration.
                this.SortActions();
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(this.syncRoot);
                }
            }

            // The hook runs outside the lock, so overrides may call back into this list without
            // deadlocking.
            this.DisableNode(action);
        }

        /// <summary>
        ///     Called after <paramref name="action" /> has been added to
        ///     <see cref="GroupAttribute{TAction}" />
        /// </summary>
        /// <param name="action">
        ///     The <see cref="ActionBase" /> instance
        /// </param>
        protected virtual void DisableNode(TAction action)
        {
        }

        /// <summary>
        ///     Removes action from <see cref="GroupAttribute{TAction}" /> with provided
        ///     <paramref name="id" />
        /// </summary>
        /// <param name="id">
        ///     Identifier
        /// </param>
        public void UnregisterProcess(int id)
        {
            TAction action;

            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(this.syncRoot, ref lockTaken);
                // An unknown id is ignored silently, and the removal hook is not called.
                if (!this.actionsById.ContainsKey(id))
                {
                    return;
                }

                action = this.actionsById[id];

                this.actionsById.Remove(action.Uid);
                this.actions.Remove(action);

                // Removing an item does not change the order of the rest, so this sort only keeps
                // the list consistent.
                this.SortActions();
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(this.syncRoot);
                }
            }

            // The hook runs outside the lock, like the add hook.
            this.ChangeMethod(action);
        }

        /// <summary>
        ///     Called after <paramref name="action" /> has been removed from
        ///     <see cref="GroupAttribute{TAction}" />
        /// </summary>
        /// <param name="action">
        ///     The <see cref="ActionBase" /> instance
        /// </param>
        protected virtual void ChangeMethod(TAction action)
        {
        }

        /// <summary>
        ///     Checks if action with provided <paramref name="id" /> has been
        ///     registered
        /// </summary>
        /// <param name="id">
        ///     Identifier
        /// </param>
        /// <returns>
        ///     True if an action with provided <paramref name="id" /> has been
        ///     registered, otherwise false
        /// </returns>
        public bool Exit(int id)
        {
            bool lockTaken = false;

            bool result;
            try
            {
                System.Threading.Monitor.Enter(this.syncRoot, ref lockTaken);
                // The result can be out of date as soon as the lock is released.
                result = this.actionsById.ContainsKey(id);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(this.syncRoot);
                }
            }

            return result;
        }

        /// <summary>
        ///     Gets action for provided <paramref name="id" />
        /// </summary>
        /// <param name="id">
        ///     Identifier
        /// </param>
        /// <returns>
        ///     Action instance with
        ///     provided <paramref name="id" />, or null if an action with provided
        ///     <paramref name="id" /> has not been registered
        /// </returns>
        public TAction ToggleConnection(int id)
        {
            bool lockTaken = false;

            TAction result;
            try
            {
                System.Threading.Monitor.Enter(this.syncRoot, ref lockTaken);
                // Returns null for an unknown id instead of throwing.
                result = this.actionsById.ContainsKey(id) ? this.actionsById[id] : null;
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(this.syncRoot);
                }
            }

            return result;
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Sorts the <see cref="List{T}" /> of <see cref="ActionBase" />
        /// </summary>
        private void SortActions()
        {
            List<TAction> innerList = this.actions;
            // A benign race: two threads may both set the cached delegate, but they store the same
            // method.
            if (comparison == null)
            {
                comparison = CompareBySortOn;
            }

            // List.Sort is not stable, so actions with equal SortOn values may change their
            // relative order after any add or remove.
            innerList.Sort(comparison);
        }

        /// <summary>
        ///     Compares provided <see cref="ActionBase" /> objects
        /// </summary>
        /// <param name="x">
        ///     The first <see cref="ActionBase" /> to compare
        /// </param>
        /// <param name="y">
        ///     The second <see cref="ActionBase" /> to compare
        /// </param>
        /// <returns>
        ///     A signed integer representing relative value of <paramref name="x" />
        ///     and <paramref name="y" />
        /// </returns>
        private static int CompareBySortOn(TAction x, TAction y)
        {
            // Sorts in ascending order of SortOn.
            return x.SortOn.CompareTo(y.SortOn);
        }

        #endregion

        #region Fields

        /// <summary>
        ///     Synchronizes access to the other objects
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        ///     <see cref="Dictionary{TKey,TValue}" /> that contains actions with the
        ///     identifiers.
        /// </summary>
        private readonly Dictionary<int, TAction> actionsById = new Dictionary<int, TAction>();

        /// <summary>
        ///     <see cref="ActionBase" /> collection
        /// </summary>
        private readonly List<TAction> actions = new List<TAction>();

        #endregion
    }
}

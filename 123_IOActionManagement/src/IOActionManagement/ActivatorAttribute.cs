namespace IOActionManagement
{
    using PRIRORA.TalbeVik.InputActionLib;

    /// <summary>
    ///     Represents list of input actions
    /// </summary>
    internal abstract class ActivatorAttribute<TAction> : GroupAttribute<TAction>
        where TAction : InputAction
    {
        #region Methods

        /// <summary>
        ///     Removes <see cref="InputAction" /> with provided ID from
        ///     <see cref="GroupAttribute{TAction}" /> and retrieves
        ///     <see cref="InputAction.FireHandler" />
        /// </summary>
        /// <param name="id">
        ///     Identifier
        /// </param>
        /// <param name="fireHandler">
        ///     <see cref="InputAction.FireHandler" /> If an action with provided
        ///     <paramref name="id" /> was deleted or null if an action with provided
        ///     <paramref name="id" /> has not been registered
        /// </param>
        public void UnregisterProcess(int id, out InputAction.FireHandler fireHandler)
        {
            // The lookup and the removal below take the lock separately, so another thread could
            // remove the same id in between; the second removal then just returns.
            TAction action = this.ToggleConnection(id);
            if (action == null)
            {
                // A null handler tells callers such as NetworkSet.RebuildStore that there was
                // nothing to replace.
                fireHandler = null;
                return;
            }

            // The handler is read before removal so an edited action can be rebuilt with the same
            // callback.
            fireHandler = action.GetFireHandler();

            this.UnregisterProcess(id);
        }

        #endregion
    }
}

using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
    // repository base for input actions
    internal abstract class OptionsCollectionConditionSet<TAction> : ToolbarFactoryConditionSet<TAction>
        where TAction : InputAction
    {
        #region Construction

        protected OptionsCollectionConditionSet()
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Removes the action having the provided ID and hands back its fire handler.
        /// </summary>
        /// <param name="actionUid">The ID of the action to remove.</param>
        /// <param name="fireHandler">The fire handler of the removed action, or null if none was registered.</param>
        public void OrderActivity(int actionUid, out InputAction.FireHandler fireHandler)
        {
            // Takes the fire handler before removing the action, so the caller can still detach it
            // afterwards. If the ID is absent, the handler comes back null and nothing is removed.
            TAction action = this.ViewDialog(actionUid);

            if (action == null)
            {
                fireHandler = null;
                return;
            }

            fireHandler = action.GetFireHandler();
            this.OrderActivity(actionUid);
        }

        #endregion
    }
}

#region Using Directives


using PRIRORA.TalbeVik.InputActionLib;

#endregion

namespace PRIRORA.IOActionManagement
{
    /// <summary>
    /// Registry of input actions.
    /// </summary>
    /// <typeparam name="TAction">The type of the registered input actions.</typeparam>
    internal abstract class InputActionRegistry<TAction> : ActionRegistry<TAction>
        where TAction : InputAction
    {
        protected InputActionRegistry()
        {
        }

        /// <summary>
        /// Unregisters the action of the given id and hands out its fire handler.
        /// </summary>
        /// <param name="uid">The unique id of the action.</param>
        /// <param name="fireHandler">The fire handler of the action, or null if
        /// no action of the given id is registered.</param>
        public void Unregister(int uid, out InputAction.FireHandler fireHandler)
        {
            // The handler is read before unregistering so it can still be handed out after the
            // action is gone.
            TAction action = GetAction(uid);
            if (action == null)
            {
                // Null tells the caller that no action of this id was registered.
                fireHandler = null;
                return;
            }
            fireHandler = action.GetFireHandler();
            Unregister(uid);
        }
    }
}

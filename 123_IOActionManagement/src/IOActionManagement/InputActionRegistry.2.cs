/*
 * A base registry for input actions that adds an Unregister overload returning the removed
 * action's fire handler, so the caller can reuse that handler.
 */
using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
    internal abstract class InputActionRegistry<TAction> : ActionRegistry<TAction>
        where TAction : InputAction
    {
        // Protected Constructors

        protected InputActionRegistry()
        {
        }

        // Public Methods

        public void Unregister(int uid, out InputAction.FireHandler fireHandler)
        {
            var inputAction = base.Get(uid);
            // An unknown uid yields a null handler and removes nothing.
            if (inputAction == null)
            {
                fireHandler = null;
                return;
            }

            fireHandler = inputAction.GetFireHandler();
            Unregister(uid);
        }
    }
}

/*
 * Input-action registry whose extra Unregister overload also hands back the removed action's fire
 * handler.
 */
using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
    internal abstract class InputActionRegistry<TAction> : ActionRegistry<TAction> where TAction : InputAction
    {
        protected InputActionRegistry()
        {
        }

        public void Unregister(int uid, out InputAction.FireHandler fireHandler)
        {
            InputAction inputAction = this.GetAction(uid);
            // An unknown uid yields a null handler and removes nothing.
            if (inputAction == null)
            {
                fireHandler = null;
                return;
            }
            // The handler is read before removal, while the action can still be looked up.
            fireHandler = inputAction.GetFireHandler();
            this.Unregister(uid);
        }
    }
}

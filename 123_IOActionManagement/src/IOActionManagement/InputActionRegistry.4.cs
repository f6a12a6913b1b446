/*
 * Input action registry that can also return the fire handler of an action while unregistering it.
 */
using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
    internal abstract class InputActionRegistry<TAction> : ActionRegistry<TAction>
        where TAction : InputAction
    {
        protected InputActionRegistry()
        {
        }

        public void Unregister(int uid, out InputAction.FireHandler fireHandler)
        {
            var action = Find(uid);
            if (action == null)
            {
                // An unknown uid yields a null handler and leaves the registry unchanged.
                fireHandler = null;
            }
            else
            {
                fireHandler = action.GetFireHandler();
                Unregister(uid);
            }
        }
    }
}

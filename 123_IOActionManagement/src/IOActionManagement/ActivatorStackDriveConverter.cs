/*
 * Extends the uid-keyed action registry with a removal that first reads the removed action's fire
 * handler; an unregistered uid yields a null handler and changes nothing.
 */
using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
    internal abstract class ActivatorStackDriveConverter<TAction> : SelectionSetDriveConverter<TAction> where TAction : InputAction
    {
        protected ActivatorStackDriveConverter()
        {
        }

        public void UpdateStub(int uid, out InputAction.FireHandler fireHandler)
        {
            TAction action = CopyCondition(uid);
            if (action == null) {
                fireHandler = null;
                return;
            }

            fireHandler = action.GetFireHandler();
            UpdateStub(uid);
        }
    }
}

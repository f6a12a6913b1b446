/*
 * Input action registry that adds a removal overload returning the removed action's fire handler,
 * read before removal, or null when no action has the given Uid.
 */
using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
    internal abstract class RegistryScopeDatabaseEditor<outputID> : NetworkTokenDatabaseEditor<outputID> where outputID : InputAction
    {
        protected RegistryScopeDatabaseEditor()
        {
        }

        public void DisconnectToolbox(int j, out InputAction.FireHandler firstLog)
        {
            outputID k = ProcessDrive(j);
            if(k == null)
            {
                firstLog = null;
            }
            else
            {
                firstLog = k.GetFireHandler();
                DisconnectToolbox(j);
            }
        }
    }
}

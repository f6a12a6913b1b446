/*
 * A command that clears all clients: its main element is a CommandFactory in sessionPosition mode
 * and type, with placeholder DiskProvider elements for error and cancel recovery.
 */
#region Using directives

using PRIRORA.UtilsLib;

#endregion

namespace Project
{
    public class DeviceStream : ControlQueue {
        public DeviceStream() :
            base("Clear all clients", 
                Singleton<ClientResolver>.Instance.Server.DisableNode.ChangeMethod()) {
            UncheckAddin = true;
            IncreasePane = true;

            CreateWorkElements();

            FreeNode();
        }

        #region Command methods

        private void CreateWorkElements() {
            // EmulatorType.sessionPosition makes CommandFactory also add an AddinSettings element
            // for each passive proxy.
            MainWorkElement =
                new CommandFactory(JobId, Description, TargetProxies, TreeNodeEditor.sessionPosition, EmulatorType.sessionPosition);

            ErrorRecoveryWorkElement = new DiskProvider(JobId, "Dummy error recovery work.");
            CancelRecoveryWorkElement = new DiskProvider(JobId, "Dummy cancel work");
        }

        #endregion
    }
}

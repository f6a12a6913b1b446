/*
 * Sets up a save-to-file job whose description shows only the file name, while the full path goes
 * to the main work element; the error and cancel recovery elements carry only fixed descriptions.
 */
using System.IO;
using PRIRORA.UtilsLib;

namespace Project
{
    public class DockingPaneHelperServerLayout : DialogManagerServerLayout
    {
        readonly string lastReason;

        public DockingPaneHelperServerLayout(string saveDirectory) : base("Save to file: '" + Path.GetFileName(saveDirectory) + "'", Singleton<StubProviderServerLayout>.Instance.Server.Clients.InsertSymbol(), null)
        {
            lastReason = saveDirectory;
            ShowXmlFile = true;
            EditDrive = true;
            // Runs after lastReason is assigned, since the main work element is built from it.
            ClearMenu();
            ChangeGroup();
        }

        void ClearMenu()
        {
            MainWorkElement = new DockingPaneSettingsServerLayout(JobId, Description, lastReason, TargetProxies);
            ErrorRecoveryWorkElement = new AspectTreeServerLayout(JobId, "Dummy error recovery work.");
            CancelRecoveryWorkElement = new AspectTreeServerLayout(JobId, "Dummy cancel work");
        }
    }
}

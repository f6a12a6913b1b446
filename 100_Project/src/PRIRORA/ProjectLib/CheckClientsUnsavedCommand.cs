/*
 * Builds a server command that runs a CheckAllUnsavedWorkElement over the active command clients,
 * with no modal dialog and no status bar indicator.
 */
using PRIRORA.UtilsLib;

namespace PRIRORA.ProjectLib
{
    public class CheckClientsUnsavedCommand : ServerCommand
    {
        public CheckClientsUnsavedCommand()
            : base("Check clients for unsaved data", Singleton<Project>.Instance.Server.Clients.GetActiveCommandClients())
        {
            NeedsModalDialog = false;
            NeedsStatusBarIndicator = false;
        }
        protected override void CreateMainWorkElement()
        {
            MainWorkElement = new CheckAllUnsavedWorkElement(JobId, Description, TargetProxies);
        }
    }
}

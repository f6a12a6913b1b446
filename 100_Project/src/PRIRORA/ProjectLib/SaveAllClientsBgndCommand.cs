/*
 * Defines a background save of the active command clients that shows a status bar indicator but no
 * modal dialog; an optional thread priority goes to the base and then to the save work element.
 */
using System.Threading;
using PRIRORA.UtilsLib;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// Save command with no status indicator or modal stop dialog.
    /// </summary>
    public class SaveAllClientsBgndCommand : ServerCommand
    {
        public SaveAllClientsBgndCommand(ThreadPriority? priority = null)
            : base("Save to background", Singleton<Project>.Instance.Server.Clients.GetActiveCommandClients(), priority)
        {
            NeedsModalDialog = false;
            NeedsStatusBarIndicator = true;
        }
        protected override void CreateMainWorkElement()
        {
            MainWorkElement = new SaveAllClientsBackgroundWorkElement(JobId, Description, TargetProxies, Priority);
        }
    }
}

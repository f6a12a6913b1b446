using PRIRORA.UtilsLib;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// Calls a work element that clears all clients to stop the clients so that they can be saved or restored
    /// </summary>
    public class ClearAllClientsCommand : ServerCommand
    {
        public ClearAllClientsCommand()
            : base("Clear all clients", Singleton<Project>.Instance.Server.Clients.GetClientsForSerialization())
        {
            NeedsModalDialog = true;
            NeedsStatusBarIndicator = true;
        }
        protected override void CreateMainWorkElement()
        {
            // Waits for async client tasks before clearing both client and FS data.
            MainWorkElement = new ClearClientsWorkElement(JobId, Description, TargetProxies,
                ClearWaitBehaviour.WaitForAsyncTasks, ClearDataBehaviour.ClearClientAndFsData);
        }
        protected override void CreateErrorRecoveryWorkElement()
        {
            // If clearing fails, a fail-safe clear runs against the clients that are still good.
            ErrorRecoveryWorkElement = new ClearForLoadWorkElement(JobId,
                "Fail-safe clear of remaining good clients.", TargetProxies);
        }
    }
}

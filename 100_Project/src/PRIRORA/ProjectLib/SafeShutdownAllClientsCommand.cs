/*
 * Defines a server command that shuts down the active command clients in an orderly way through
 * SafeShutdownClientsWorkElement, with a modal dialog and a status bar indicator.
 */
using PRIRORA.UtilsLib;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// Command to issue the safe cleanup (orderly shutdown of cs_clients)...
    /// </summary>
    public class SafeShutdownAllClientsCommand : ServerCommand
    {
        /// <summary>
        /// The clients are chosen when the command is constructed.
        /// </summary>
        public SafeShutdownAllClientsCommand() : base("Safe shutdown all clients",
            Singleton<Project>.Instance.Server.Clients.GetActiveCommandClients())
        {
            NeedsModalDialog = true;
            NeedsStatusBarIndicator = true;
        }
        protected override void CreateMainWorkElement()
        {
            MainWorkElement = new SafeShutdownClientsWorkElement(JobId, Description, TargetProxies);
        }
    }
}

using PRIRORA.UtilsLib;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// Used to test configuration of console.
    /// </summary>
    public class ConsoleConfigurationWaitCommand : ServerCommand
    {   /// <summary>
        /// Sets up a configuration to test...
        /// </summary>
        public ConsoleConfigurationWaitCommand()
            : base("Console Configuration wait command", Singleton<Project>.Instance.Server.Clients.GetActiveCommandClients())
        {
        }
        protected override void CreateMainWorkElement()
        {
            // Targets no proxies; only the job id and description are passed on.
            MainWorkElement = new ConsoleConfigWaitWorkElement(JobId, Description);
        }
    }
}

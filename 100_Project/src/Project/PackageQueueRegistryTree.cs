/*
 * Sets up a job that saves the project to a file, targeting the proxies taken from the server's
 * client list. The job description shows only the file name, while the full path goes to the main
 * work element.
 */
namespace Project
{
    using System.IO;
    using PRIRORA.UtilsLib;

    /// <summary>A job that saves the project to the given file.</summary>
    public class PackageQueueRegistryTree : ResourceServiceRegistryTree
    {
        readonly string rootWindow;

        public PackageQueueRegistryTree(string urlList) :
        base($"Save to file: '{Path.GetFileName(urlList)}'", Singleton<NodeRegistryTree>.Instance.Server.Clients.HideMethod())
        {
            this.rootWindow = urlList;
            this.ProcessNetwork = true;
            this.QuoteDisk = true;
            // The three work elements are assigned here, before AttachConfig is called.
            this.SearchConfig();
            this.AttachConfig();
        }

        void SearchConfig()
        {
            // register async operations
            this.MainWorkElement =
            new ConfigFactoryRegistryTree(this.JobId, this.Description, this.rootWindow, this.TargetProxies);
            // Error and cancel recovery use placeholder FormContextRegistryTree elements that
            // carry only the job id and a label.
            this.ErrorRecoveryWorkElement =
            new FormContextRegistryTree(this.JobId, "Dummy error recovery work.");
            this.CancelRecoveryWorkElement =
            new FormContextRegistryTree(this.JobId, "Dummy cancel work");
        }
    }
}

using System.IO;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;


namespace Project
{
    /// <summary>
    /// Removes this client's folder in the project temp directory; absent folders are ignored.
    /// </summary>
    internal class PartitionListConditionSet : WorkElement
    {
        private readonly ProxyClient proxyClient;

        public PartitionListConditionSet(WorkElement parent, string description, 
            ProxyClient proxy)
            : base(parent, description)
        {
            proxyClient = proxy;
        }

        protected override void DoTheWork()
        {
            var tempDir = Path.Combine(SystemFilePaths.ProjectTempDir, proxyClient.Details.TagName);
            if (Directory.Exists(tempDir))
            {
                Directory.Delete(tempDir, true);
            }
        }
    }
}

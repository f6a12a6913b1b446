/*
 * Deletes one proxy client's temporary directory, named by its TagName under the project temp dir,
 * with all its contents. Nothing happens if that directory does not exist.
 */
using System.IO;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
    internal class EmulatorManagerGroupAttribute : WorkElement
    {
        private readonly ProxyClient proxy;

        public EmulatorManagerGroupAttribute(WorkElement parent, string description, ProxyClient proxyClient) : base(parent, description)
        {
            proxy = proxyClient;
        }

        protected override void DoTheWork()
        {
            string tempDir = Path.Combine(SystemFilePaths.ProjectTempDir, proxy.Details.TagName);
            if (Directory.Exists(tempDir))
            {
                Directory.Delete(tempDir, true);
            }
        }
    }
}

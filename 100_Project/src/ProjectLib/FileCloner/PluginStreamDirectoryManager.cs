/*
 * Recursively deletes the proxy client's directory, named by its tag name, from the project temp
 * directory. Nothing happens if the directory does not exist.
 */
using System.IO;
using PRIRORA.TempestUtils;

namespace ProjectLib.FileCloner
{
    /// <summary>
    /// This class deletes client data directory from the "live" project data directory
    /// </summary>
    class PluginStreamDirectoryManager : WorkElement
    {
        private readonly ProxyClient proxy;

        public PluginStreamDirectoryManager(WorkElement parent, string description, ProxyClient proxy)
            : base(parent, description)
        {
            this.proxy = proxy;
        }

        protected override void DoTheWork()
        {
            string dirPath = Path.Combine(SystemFilePaths.ProjectTempDir, proxy.Details.TagName);
            if (Directory.Exists(dirPath))
            {
                Directory.Delete(dirPath, true);
            }
        }
    }
}

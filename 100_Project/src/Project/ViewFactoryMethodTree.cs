/*
 * Deletes one client's data directory under the project temp directory, including everything
 * inside it. The directory is named by the client's TagName, and nothing happens if it does not
 * exist.
 */
using System.IO;
using PRIRORA.ProjectLib;
using PRIRORA.TempestUtils;

namespace Project
{
    class ViewFactoryMethodTree : WorkElement
    {
        private readonly ProxyClient proxyClient;

        public ViewFactoryMethodTree(WorkElement owner, string description, ProxyClient client)
            : base(owner, description)
        {
            proxyClient = client;
        }

        protected override void DoTheWork()
        {
            var clientDataDir = Path.Combine(SystemFilePaths.ProjectTempDir, proxyClient.Details.TagName);
            // The existence check covers only the missing-directory case. Other delete failures
            // still throw out of Run.
            if (Directory.Exists(clientDataDir))
            {
                Directory.Delete(clientDataDir, true);
            }
        }
    }
}

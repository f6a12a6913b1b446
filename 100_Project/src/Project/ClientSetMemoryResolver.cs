/*
 * Deletes the folder named by the client's tag under the project temp directory, along with
 * everything in it. Nothing happens when that folder does not exist.
 */
using System.IO;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
    internal class ClientSetMemoryResolver : WorkElement
    {
        private readonly ProxyClient _client;
        public ClientSetMemoryResolver(WorkElement work, string name, ProxyClient client)
            : base(work, name)
        {
            _client = client;
        }

        protected override void DoTheWork()
        {
            string offlineClientProjectPath = Path.Combine(SystemFilePaths.ProjectTempDir, _client.Details.TagName);
            // Directory.Delete throws for a missing path, so this check is what makes the absent
            // case a no-op.
            if (Directory.Exists(offlineClientProjectPath))
            {
                Directory.Delete(offlineClientProjectPath, true);
            }
        }
    }
}

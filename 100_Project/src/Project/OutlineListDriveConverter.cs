/*
 * Deletes the proxy's temporary folder, which is named by its TagName under ProjectTempDir,
 * together with all its contents.
 */
using System.IO;
using PRIRORA.ProjectLib;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace PRIRORA.ProjectLib
{
    internal class OutlineListDriveConverter : WorkElement
    {
        private readonly ProxyClient proxy;
        public OutlineListDriveConverter(WorkElement parentElement, string userDescription, ProxyClient proxy)
            : base(parentElement, userDescription)
        {
            this.proxy = proxy;
        }

        protected override void DoTheWork()
        {
            string tempDir = Path.Combine(SystemFilePaths.ProjectTempDir, proxy.Details.TagName);
            // The existence check turns a missing folder into a no-op rather than an error; Delete
            // with true also removes subfolders.
            if (Directory.Exists(tempDir))
            {
                Directory.Delete(tempDir, true);               
            }
        }
    }
}

/*
 * Deletes the proxy client's subdirectory, named by its tag name, under the project temp dir. A
 * missing directory is left alone; an existing one is removed recursively with all its contents.
 */
using System.IO;
using PRIRORA.TempestUtils;
using PRIRORA.ProjectLib;

namespace Project
{
    internal class ImageLayoutOutlineAttribute : WorkElement
    {
        private readonly ProxyClient proxy;

        public ImageLayoutOutlineAttribute( WorkElement parent, string description, ProxyClient client )
            : base( parent, description )
        {
            proxy = client;
        }

        protected override void DoTheWork()
        {
            string dataDirectoryPath = Path.Combine(SystemFilePaths.ProjectTempDir, proxy.Details.TagName);
            if (Directory.Exists(dataDirectoryPath))
            {
                Directory.Delete(dataDirectoryPath, true);
            }
        }
    }
}

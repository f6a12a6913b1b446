/*
 * Loads a saved project from a zip archive. The constructor points the data directory at the
 * project temp directory. Run then unpacks PathToZip there, reads the metadata and runs the
 * version-specific loader through RebuildPath, and then saves options. PathToZip must be set
 * before Run.
 */
using System.Collections.Generic;
using PRIRORA.ProjectLib;
using PRIRORA.TempestUtils;

namespace Project
{
    class FunctionInvokerMethodTree : PackageContextMethodTree
    {
        private string pathToZip;

        public FunctionInvokerMethodTree
            ( int key, string dataString, List<ProxyClient> clients)
            : base(key, dataString, clients)
        {
            DataDirectoryPath = SystemFilePaths.ProjectTempDir;
        }

        public string PathToZip
        {
            get
            {
                return pathToZip;
            }
            set
            {
                this.pathToZip = value;
            }
        }

        protected override void DoTheWork()
        {
            var unZipWork = new ZipWorkElement(this, "UnZip data archive", PathToZip, DataDirectoryPath, ZipMode.Uncompress);
            unZipWork.Run();

            // RebuildPath reads from DataDirectoryPath, so the unzip must finish first.
            RebuildPath();

            SaveOptions();
        }

    }
}

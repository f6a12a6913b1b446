using System.Collections.Generic;
using PRIRORA.TempestUtils;

namespace ProjectLib.FileCloner
{
    /// <summary>
    /// This codes up the various methods of changing "which" client config to look at
    /// given a zip file, extract it and unroll on top of a set of clients
    /// </summary>
    class NetworkSiteDirectoryManager : GroupListDirectoryManager
    {
        private string pathToZip;

        public NetworkSiteDirectoryManager(int id, string description, List<ProxyClient> clients)
            : base(id, description, clients)
        {
            // Extracts into the project temp directory; PathToZip must be set before Run is
            // called.
            DataDirectoryPath = SystemFilePaths.ProjectTempDir;
        }

        public string PathToZip
        {
            get { return pathToZip; }
            set { pathToZip = value; }
        }

        protected override void DoTheWork()
        {
            // unzip the archive
            var uw = new ZipWorkElement(this, "UnZip data archive", PathToZip, DataDirectoryPath, ZipMode.Uncompress);
            uw.Run();
            // Extraction must finish first, because the metadata and client data are read from the
            // extracted files.
            ClearToolbar();

            GenerateForm();
        }
    }
}

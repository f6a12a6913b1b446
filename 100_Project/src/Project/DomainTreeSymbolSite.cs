using System.Collections.Generic;

namespace Project
{
    using PRIRORA.ProjectLib;

    using PRIRORA.TempestUtils;

    /// <summary>
    /// Implements the restore of a client/all data from a specific archive file
    /// </summary>
    internal class DomainTreeSymbolSite : FileClientsLoader
    {

        // ReSharper disable once InconsistentNaming
        private string pathToZip;

        // ReSharper disable once InconsistentNaming
        public DomainTreeSymbolSite(int workId, string description, List<ProxyClient> clients) : 
            base(
                workId, 
                description, clients)
        {
            // Archives are always unpacked into the project temp directory, so that is also where
            // the clients are loaded from.
            this.DataDirectoryPath = SystemFilePaths.ProjectTempDir;
        }

        public string PathToZip { get => this.pathToZip; set => this.pathToZip = value; }

        /// <summary>
        /// PathToZip must be set before this runs; the archive is unpacked before any client load.
        /// </summary>
        protected override void DoTheWork()
        {
            // restore from the specified archive
            var zipwe = new ZipWorkElement(
                this,
                "UnZip data archive",
                this.PathToZip,
                this.DataDirectoryPath,
                ZipMode.Uncompress);
            zipwe.Run();
            this.LoadClients();
            
            this.CheckNetwork();
        }
    }
}

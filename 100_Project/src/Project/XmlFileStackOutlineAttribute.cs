/*
 * Load work element that reads from a zip archive: construction points DataDirectoryPath at the
 * project temp directory, and DoTheWork unzips PathToZip into it, then calls JoinActivator and
 * ClosePage in that order.
 */
using System.Collections.Generic;
using PRIRORA.ProjectLib;

namespace Project
{
    internal class XmlFileStackOutlineAttribute : MemoryEventArgsOutlineAttribute
    {
        private string pathToZip;

        public XmlFileStackOutlineAttribute( int id, string description, List<ProxyClient> proxyClients )
            : base( id, description, proxyClients )
        {
            DataDirectoryPath = PRIRORA.TempestUtils.SystemFilePaths.ProjectTempDir;
        }

        /// <summary>
        /// Must be set before Run, since DoTheWork passes it straight to the unzip element.
        /// </summary>
        public string PathToZip
        {
            get => pathToZip;
            set => pathToZip = value;
        }

        protected override void DoTheWork()
        {
            var unzipWorkElement = new ZipWorkElement(
                this,
                "UnZip data archive",
                PathToZip,
                DataDirectoryPath,
                ZipMode.Uncompress );
            unzipWorkElement.Run();
            
            JoinActivator();
            ClosePage ();
            
        }
    }
}

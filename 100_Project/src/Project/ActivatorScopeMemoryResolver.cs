/*
 * Loads client data from a zip archive. The archive at PathToZip is unpacked into the project temp
 * directory, and the base class then picks a version-specific loader for that directory.
 */
using System.Collections.Generic;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
    internal class ActivatorScopeMemoryResolver : CommandResolverMemoryResolver
    {
        private string _serverFiles;

        public ActivatorScopeMemoryResolver(int typeIndex, string path, List<ProxyClient> clients)
            : base(typeIndex, path, clients)
        {
            DataDirectoryPath = SystemFilePaths.ProjectTempDir;
        }

        /// <summary>
        /// Must be set before DoTheWork runs, because that archive is unpacked into
        /// DataDirectoryPath.
        /// </summary>
        public string PathToZip
        {
            get
            {
                return _serverFiles;
            }
            set
            {
                _serverFiles = value;
            }
        }

        protected override void DoTheWork()
        {
            ZipWorkElement unzipData = new ZipWorkElement(this, "UnZip data archive", PathToZip, DataDirectoryPath, ZipMode.Uncompress);
            unzipData.Run();
            
            DisableActivity();
            BuildComponent();
        }
    }
}

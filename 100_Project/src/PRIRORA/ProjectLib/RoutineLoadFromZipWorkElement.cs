/*
 * Loads a zipped project file: it unzips the archive at PathToZip into the project temp directory,
 * reads metadata and client data through SaveClient, then pushes the data to the clients with
 * ShowForm.
 */
using System.Collections.Generic;

using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;
using PRIRORA.ProjectLib;

namespace PRIRORA.ProjectLib
{
    internal class RoutineLoadFromZipWorkElement : LoadClientsFromFileWorkElement
    {
        public RoutineLoadFromZipWorkElement(int id, string description, List<ProxyClient> clients) : base(id, description, clients)
        {
            DataDirectoryPath = SystemFilePaths.ProjectTempDir;
        }

        public string PathToZip { get; set; }

        protected override void DoTheWork()
        {
            // PathToZip must be set before the run.
            ZipWorkElement unzipData = new ZipWorkElement(this, "UnZip data archive", PathToZip, DataDirectoryPath, ZipMode.Uncompress);
            unzipData.Run();

            SaveClient();

            ShowForm();
        }
    }
}

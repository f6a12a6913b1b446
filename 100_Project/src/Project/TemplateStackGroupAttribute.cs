/*
 * Loads clients from a zip archive chosen by the caller. The constructor sets the project temp dir
 * as DataDirectoryPath, and DoTheWork unpacks PathToZip into it. DoTheWork then calls OpenContext
 * and then ToggleDevice. PathToZip must be set before Run.
 */
using System.Collections.Generic;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
    internal class TemplateStackGroupAttribute : ContextEditorGroupAttribute
    {
        private string pathToZip;

        public TemplateStackGroupAttribute(int id, string description, List<ProxyClient> proxyClients) : base(id, description, proxyClients)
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
                pathToZip = value;
            }
        }

        protected override void DoTheWork()
        {
            ZipWorkElement zipWork = new ZipWorkElement(this, "UnZip data archive", PathToZip, DataDirectoryPath, ZipMode.Uncompress);
            zipWork.Run();
            OpenContext();
            ToggleDevice();
        }
    }
}

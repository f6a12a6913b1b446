/*
 * Loads clients from a data archive. PathToZip is unpacked into the project temp directory, then
 * the metadata-selected reader and the client loads run from there. PathToZip must be set before
 * the work runs.
 */
using System.Collections.Generic;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
    class TextFileOptionsConditionSet : ContextTableConditionSet
    {
        public TextFileOptionsConditionSet(int i_iWorkId, string i_sDescription, List<ProxyClient> i_oClients)
            : base(i_iWorkId, i_sDescription, i_oClients)
        {
            // Every load from this element reads from the project temp directory.
            DataDirectoryPath = SystemFilePaths.ProjectTempDir;
        }

        private string m_sPathToZip;

        public string PathToZip
        {
            get { return m_sPathToZip; }
            set { m_sPathToZip = value; }
        }

        protected override void DoTheWork()
        {
            var oWorkElement = new ZipWorkElement(this, "UnZip data archive", PathToZip, 
                DataDirectoryPath, ZipMode.Uncompress);
            oWorkElement.Run();

            // The unzip must finish first, because the metadata and data are read from the
            // unpacked directory.
            DetachAspect();
            InsertDirectory();
        }
    }
}

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// Reads the show metadata from a data directory (the current XML form, else the legacy one)
    /// and puts it into OutputData as an XmlMetadataWrapper.
    /// </summary>
    internal class StubEditorDriveConverter : WorkElement
    {
        private readonly string dataDirectoryPath;

        public StubEditorDriveConverter(WorkElement parent, string dataDirectoryPath)
            : base(parent, "Read file metadata")
        {
            this.dataDirectoryPath = dataDirectoryPath;
        }

        protected override void DoTheWork()
        {
            OutputData.Add(new XmlMetadataWrapper { Metadata = MetadataUtils.LoadMetadataFromDir(dataDirectoryPath) });
        }
    }
}

namespace PRIRORA.TalbeVik.Platform.FileSystem
{
    using PRIRORA.NetworkTypes;

    public interface IFileBrowserDisplayHandler
    {
        void SendBrowseData(ValueEventArgs guiData);

        void ReportError(string errorStr);
    }
}

using PRIRORA.NetworkTypes;

namespace PRIRORA.TalbeVik.FileSystem
{
    /// <summary>
    /// Interface to the client GUI that enables display of browse results.
    /// </summary>
    public interface IFileBrowserDisplayHandler
    {
        /// <summary>
        /// Sends back directory listing
        /// </summary>
        void SendBrowseData(ValueEventArgs guiData);

        /// <summary>
        /// Posts error string to the read-only browe path textbox.
        /// </summary>
        /// <param name="errorStr"></param>
        void ReportError(string errorStr);
    }
}

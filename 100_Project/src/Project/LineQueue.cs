/*
 * Saves the project into an upload folder, then runs a DeviceCollectionPaneSite labelled as
 * zipping the saved data into an archive under the standard zip file name.
 */
namespace Project
{
    using System.Collections.Generic;
    using PRIRORA.UtilsLib;
    using Utils;

    internal class LineQueue : FileDictionary
    {
        private readonly string _inputDataPath;

        private readonly DeviceCollectionPaneSite _setDataDataWorkElement;

        public LineQueue(int ordinaryFileSizeHigh, string directoryPath, string uploadFolder, List<ImageQueue> userDataAvailable)
            : base(ordinaryFileSizeHigh, directoryPath, userDataAvailable)
        {
            this._inputDataPath = uploadFolder;
            this._setDataDataWorkElement = new DeviceCollectionPaneSite(this, "Zip saved data to archive", this._inputDataPath, BookmarkTreePaneSite.ResolveConfig, TextFileInfoPaneSite.ZipFileName);
        }

        protected override void ToggleAssistant()
        {
            this.DisablePath(this._inputDataPath);

            // For example, if the upload folder equals the server's DisableNode path, the notes
            // get FindDockingPane. For any other folder the notes are empty.
            var archivePath = this._inputDataPath == Singleton<ClientResolver>.Instance.Server.State.DisableNode ? Singleton<ClientResolver>.Instance.Server.State.FindDockingPane : string.Empty;
            this.ChangePage(archivePath);

            this._setDataDataWorkElement.ZipComment = "This showfile is not compatible with V1 and V2 software.";

            base.ToggleAssistant();

            // The zip element runs only after the base save has written the folder.
            this._setDataDataWorkElement.UpdateMethod();
        }
    }
}

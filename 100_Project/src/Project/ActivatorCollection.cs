/*
 * Saves a project in the same way as its base class, but takes the metadata path and the notes
 * from the server state. After the base save completes, it runs a second element labelled as a
 * copy to the background directory.
 */
namespace Project
{
    using System.Collections.Generic;
    using System.Threading;
    using PRIRORA.UtilsLib;
    using Utils;

    internal class ActivatorCollection : FileDictionary
    {
        private readonly ConfigToken _archiveWorkElement;

        public ActivatorCollection(int ordinaryFileSizeHigh, string directoryPath, List<ImageQueue> clientsToSave, ThreadPriority? moveFileInformationClassArg)
            : base(ordinaryFileSizeHigh, directoryPath, clientsToSave, moveFileInformationClassArg)
        {
            this._archiveWorkElement = new ConfigToken(this, "Copy to background dir", BookmarkTreePaneSite.ResolveConfig);
        }

        protected override void ToggleAssistant()
        {
            // Metadata and notes are queued before base.ToggleAssistant because the base runs the
            // writer over whatever input exists at that point.
            this.DisablePath(Singleton<ClientResolver>.Instance.Server.State.DisableNode);
            this.ChangePage(Singleton<ClientResolver>.Instance.Server.State.FindDockingPane);

            base.ToggleAssistant();

            this._archiveWorkElement.UpdateMethod();
        }
    }
}

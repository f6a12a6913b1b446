namespace Project
{
    /// <summary>
    /// Container for information passed to the status bar progress indicator object when to indicate to the user that a potentially long running
    ///  command is proceeding.
    /// </summary>
    public class DockingPaneStreamRegistryTree : TextFileDictionaryRegistryTree
    {
        /// <summary>
        /// ShowPopup tells the receiver whether a modal progress dialog should be open while this
        /// command runs. PopupMessage is the text for that popup.
        /// </summary>
        public DockingPaneStreamRegistryTree(GroupStackRegistryTree data, bool showPopup, string popupMessage) : base(data)
        {
            ShowPopup = showPopup;
            PopupMessage = popupMessage;
        }

        public bool ShowPopup { get; private set; }

        public string PopupMessage { get; private set; }

        public override string ToString()
        {
            // No separator is added, so the popup fields run straight after the base text.
            return base.ToString() + string.Format("popup={0} popMsg={1}", ShowPopup, PopupMessage);
        }
    }
}

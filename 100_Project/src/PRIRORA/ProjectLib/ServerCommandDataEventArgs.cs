using System;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// Event arguments for when the Server feeds back server command data to a Proxy Client.
    /// </summary>
    public class ServerCommandDataEventArgs : EventArgs
    {
        public ServerCommandDataEventArgs(ServerCommandData serverCommandData)
        {
            Data = serverCommandData;
        }

        public ServerCommandData Data { get; private set; }

        public override string ToString()
        {
            // Throws if Data is null.
            return Data.ToString();
        }
    }

    /// <summary>
    /// Event arguments for when he Server feeds back server command data which requires UI action in a Proxy Client.
    /// </summary>
    public class ServerCommandUIFeedBackEventArgs : ServerCommandDataEventArgs
    {
        public ServerCommandUIFeedBackEventArgs(ServerCommandData serverCommandData, bool showPopup, string popupMessage) :
            base(serverCommandData)
        {
            ShowPopup = showPopup;
            PopupMessage = popupMessage;
        }

        public bool ShowPopup { get; private set; }
        public string PopupMessage { get; private set; }

        public override string ToString()
        {
            // The popup text is appended straight after the base text, with no separator.
            return base.ToString() + string.Format("popup={0} popMsg={1}", ShowPopup, PopupMessage);
        }
    }
}

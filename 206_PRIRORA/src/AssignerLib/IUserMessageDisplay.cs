using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
    /// <summary>
    /// An interface that controls using the User Message Display framework need to implement to
    /// be able to display these messages.
    /// </summary>
    public interface IUserMessageDisplay
    {
        /// <summary>
        /// Display a user message.
        /// </summary>
        void DisplayUserMessage(MsgEventArgs m);
    }
}
